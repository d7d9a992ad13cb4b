/*
 * Summarises a lifecycle result for display: the number of affected entries and the number of
 * content paths deleted and retained by garbage collection. These counts are copied into
 * properties and also rendered into one status sentence along with the action and whether runtime
 * execution is allowed.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelLifecycleResultDisplayProjection
{
    [Display(Name = "Action")]
    public LocalModelLifecycleAction Action { get; init; }

    [Display(Name = "Affected Count")]
    public int AffectedCount { get; init; }

    [Display(Name = "Deleted Content Snapshot Count")]
    public int DeletedContentSnapshotCount { get; init; }

    [Display(Name = "Retained Content Snapshot Count")]
    public int RetainedContentSnapshotCount { get; init; }

    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    public static LocalModelLifecycleResultDisplayProjection Create(
        LocalModelLifecycleResult result)
    {
        ArgumentNullException.ThrowIfNull(result);

        // Null lists count as zero. For example, 2 affected ids, no deleted paths and 1 retained
        // path give "{Action}: 2 affected, 0 content snapshot(s) deleted, 1 content snapshot(s)
        // retained; runtime allowed: False." when runtime execution is not allowed.
        var affectedCount = result.AffectedEntryIds?.Count ?? 0;
        var deletedContentSnapshotCount = result.GarbageCollectedContentPaths?.Count ?? 0;
        var retainedContentSnapshotCount = result.GarbageCollectionRetainedContentPaths?.Count ?? 0;

        return new LocalModelLifecycleResultDisplayProjection
        {
            Action = result.Action,
            AffectedCount = affectedCount,
            DeletedContentSnapshotCount = deletedContentSnapshotCount,
            RetainedContentSnapshotCount = retainedContentSnapshotCount,
            StatusText =
                $"{result.Action}: {affectedCount.ToString(CultureInfo.InvariantCulture)} affected, " +
                $"{deletedContentSnapshotCount.ToString(CultureInfo.InvariantCulture)} content snapshot(s) deleted, " +
                $"{retainedContentSnapshotCount.ToString(CultureInfo.InvariantCulture)} content snapshot(s) retained; " +
                $"runtime allowed: {result.RuntimeExecutionAllowed}."
        };
    }
}
