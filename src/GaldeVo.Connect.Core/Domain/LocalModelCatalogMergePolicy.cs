/*
 * Merges two model catalogs into a new copy of the existing one, keyed by entry ID without regard
 * to case. When both catalogs hold the same ID, the incoming entry replaces the existing one. The
 * result is stamped with the given time.
 */
namespace GaldeVo.Connect.Core.Domain;

public static class LocalModelCatalogMergePolicy
{
    public static LocalModelCatalogDocument Merge(
        LocalModelCatalogDocument existingCatalog,
        LocalModelCatalogDocument incomingCatalog,
        DateTimeOffset updatedUtc)
    {
        ArgumentNullException.ThrowIfNull(existingCatalog);
        ArgumentNullException.ThrowIfNull(incomingCatalog);

        var entriesById = new Dictionary<string, LocalModelCatalogEntry>(StringComparer.OrdinalIgnoreCase);
        // Existing entries are enumerated first, so a later incoming entry with the ID "abc" or
        // "ABC" overwrites the stored one. Entries with a blank ID are dropped.
        foreach (var entry in existingCatalog.Entries.Concat(incomingCatalog.Entries))
        {
            if (!string.IsNullOrWhiteSpace(entry.EntryId))
            {
                entriesById[entry.EntryId] = entry;
            }
        }

        // The `with` copy keeps every other field of the existing catalog. Entries are sorted by
        // display name, then by ID.
        return existingCatalog with
        {
            UpdatedUtc = updatedUtc,
            Entries = entriesById.Values
                .OrderBy(entry => entry.DisplayName, StringComparer.OrdinalIgnoreCase)
                .ThenBy(entry => entry.EntryId, StringComparer.OrdinalIgnoreCase)
                .ToArray()
        };
    }
}
