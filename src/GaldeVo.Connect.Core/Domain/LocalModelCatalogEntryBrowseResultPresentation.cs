/*
 * Orders catalog entries for browse results and picks which entry to select after a browse.
 * Entries ready for local download come first. Readiness is read from each entry's selection
 * summary, or from a fallback summary when none is stored. The selection prefers refreshed
 * entries, ready ones first, then the previously selected id, then the first entry in the given
 * order.
 */
namespace GaldeVo.Connect.Core.Domain;

public static class LocalModelCatalogEntryBrowseResultPresentation
{
    public static IReadOnlyList<LocalModelCatalogEntry> OrderForBrowseResults(
        IEnumerable<LocalModelCatalogEntry> entries)
    {
        ArgumentNullException.ThrowIfNull(entries);

        // Readiness sets the group, with ready entries first. Display name, then entry id, compare
        // ignoring case. The original index breaks any remaining tie, so equal entries keep their
        // input order. Example: a ready "b" and a not-ready "a" come out as b, a.
        return entries
            .Select((entry, index) => new { Entry = entry, Index = index })
            .OrderBy(item => IsReadyForLocalDownload(item.Entry) ? 0 : 1)
            .ThenBy(item => item.Entry.DisplayName, StringComparer.OrdinalIgnoreCase)
            .ThenBy(item => item.Entry.EntryId, StringComparer.OrdinalIgnoreCase)
            .ThenBy(item => item.Index)
            .Select(item => item.Entry)
            .ToArray();
    }

    public static LocalModelCatalogEntry? SelectAfterBrowse(
        IEnumerable<LocalModelCatalogEntry> orderedEntries,
        IReadOnlyCollection<string> refreshedEntryIds,
        string previousSelectedEntryId = "")
    {
        ArgumentNullException.ThrowIfNull(orderedEntries);

        // Materialized once because up to four searches below walk the same sequence.
        var ordered = orderedEntries.ToArray();
        // A null id collection is treated as empty, and ids match ignoring case.
        var refreshedIds = new HashSet<string>(
            refreshedEntryIds ?? Array.Empty<string>(),
            StringComparer.OrdinalIgnoreCase);
        if (refreshedIds.Count > 0)
        {
            var refreshedReady = ordered.FirstOrDefault(entry =>
                refreshedIds.Contains(entry.EntryId) && IsReadyForLocalDownload(entry));
            if (refreshedReady is not null)
            {
                return refreshedReady;
            }

            var refreshedAny = ordered.FirstOrDefault(entry => refreshedIds.Contains(entry.EntryId));
            if (refreshedAny is not null)
            {
                return refreshedAny;
            }
        }

        if (!string.IsNullOrWhiteSpace(previousSelectedEntryId))
        {
            var previous = ordered.FirstOrDefault(entry =>
                string.Equals(entry.EntryId, previousSelectedEntryId, StringComparison.OrdinalIgnoreCase));
            if (previous is not null)
            {
                return previous;
            }
        }

        return ordered.FirstOrDefault();
    }

    public static bool IsReadyForLocalDownload(LocalModelCatalogEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        return LocalModelCatalogEntrySelectionDisplayProjection.CreateSelectionSummary(entry).ReadyForLocalDownload;
    }
}
