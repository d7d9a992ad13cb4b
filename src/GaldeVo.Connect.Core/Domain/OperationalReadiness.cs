/*
 * Describes readiness checks and rolls them up into one snapshot. Each item carries its own
 * status, and Create counts those statuses into an overall verdict for the snapshot. Both records
 * are immutable once built. A snapshot is blocking if any item blocks, a warning if any item warns
 * or needs manual validation, and passing otherwise.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record OperationalReadinessItem
{
    [Display(Name = "Readiness Key")]
    public string ReadinessKey { get; init; } = string.Empty;

    [Display(Name = "Title")]
    public string Title { get; init; } = string.Empty;

    [Display(Name = "Category")]
    public string Category { get; init; } = string.Empty;

    [Display(Name = "Status")]
    public OperationalReadinessStatus Status { get; init; }

    [Display(Name = "Summary")]
    public string Summary { get; init; } = string.Empty;

    [Display(Name = "Evidence")]
    public string Evidence { get; init; } = string.Empty;

    [Display(Name = "Remediation")]
    public string Remediation { get; init; } = string.Empty;

    [Display(Name = "Observed Utc")]
    public DateTimeOffset ObservedUtc { get; init; }

    /// <summary>
    /// Derived from Status, so only a Blocking item reports true; Warning and
    /// ManualValidationRequired items never block.
    /// </summary>
    [Display(Name = "Blocks Commit")]
    public bool BlocksCommit => Status == OperationalReadinessStatus.Blocking;
}

public sealed record OperationalReadinessSnapshot
{
    [Display(Name = "Snapshot")]
    public string SnapshotId { get; init; } = string.Empty;

    [Display(Name = "Generated Utc")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Overall Status")]
    public OperationalReadinessStatus OverallStatus { get; init; }

    [Display(Name = "Passing Count")]
    public int PassingCount { get; init; }

    [Display(Name = "Warning Count")]
    public int WarningCount { get; init; }

    [Display(Name = "Manual Validation Count")]
    public int ManualValidationCount { get; init; }

    [Display(Name = "Blocking Count")]
    public int BlockingCount { get; init; }

    [Display(Name = "Items")]
    public IReadOnlyList<OperationalReadinessItem> Items { get; init; } = [];

    /// <summary>
    /// Builds the only snapshot whose counts and overall status are computed from its items; the
    /// caller's list becomes Items as given. A null list throws from the LINQ Count call.
    /// </summary>
    public static OperationalReadinessSnapshot Create(
        DateTimeOffset generatedUtc,
        IReadOnlyList<OperationalReadinessItem> items)
    {
        // Only a zero offset is accepted, so a local time with any offset throws even if it names
        // the same instant.
        if (generatedUtc.Offset != TimeSpan.Zero)
            throw new ArgumentException("Operational readiness timestamps must use UTC.", nameof(generatedUtc));

        var blocking = items.Count(item => item.Status == OperationalReadinessStatus.Blocking);
        var warning = items.Count(item => item.Status == OperationalReadinessStatus.Warning);
        var manual = items.Count(item => item.Status == OperationalReadinessStatus.ManualValidationRequired);
        // DisabledByPolicy items count as passing, so turning a check off by policy never lowers
        // the overall status.
        var passing = items.Count(item => item.Status is OperationalReadinessStatus.Passing or OperationalReadinessStatus.DisabledByPolicy);

        // Blocking outranks warning. For example, items Blocking, Warning, Passing give Blocking;
        // Warning and ManualValidationRequired give Warning; an empty list gives zero counts and
        // Passing.
        var overall =
            blocking > 0 ? OperationalReadinessStatus.Blocking :
            warning > 0 || manual > 0 ? OperationalReadinessStatus.Warning :
            OperationalReadinessStatus.Passing;

        return new OperationalReadinessSnapshot
        {
            SnapshotId = $"readiness-{Guid.NewGuid():N}",
            GeneratedUtc = generatedUtc,
            OverallStatus = overall,
            PassingCount = passing,
            WarningCount = warning,
            ManualValidationCount = manual,
            BlockingCount = blocking,
            Items = items
        };
    }
}
