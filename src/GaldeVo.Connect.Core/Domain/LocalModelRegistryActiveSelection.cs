/*
 * Chooses the single selected model entry from a registry list and rewrites the status of every
 * other Active row. Create reads the input once and picks the selected id. It then builds findings
 * from the rows as supplied, before NormalizeEntryStatus produces the returned copies, so the
 * findings describe the registry before any change. Selection tests come from
 * LocalModelRegistryStatusRules, and stored snapshot checks come from
 * LocalModelStoredSnapshotPolicyEvidence.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelRegistryActiveSelection(
    string ActiveEntryId,
    IReadOnlyList<LocalModelRegistryEntry> Entries,
    IReadOnlyList<string> Findings)
{
    /// <summary>
    /// Prefix placed on every finding this type produces, so these messages can be told apart from
    /// other findings.
    /// </summary>
    private const string RequiredFor = "Required For Active Model Runtime Selection";

    public static LocalModelRegistryActiveSelection Create(
        IEnumerable<LocalModelRegistryEntry> entries,
        string? activeEntryId)
    {
        ArgumentNullException.ThrowIfNull(entries);

        // Materialized once so the input sequence is not enumerated again by each later query.
        var inputEntries = entries.ToList();
        var activeRows = inputEntries
            .Where(entry => entry.Status == LocalModelRegistryStatus.Active)
            .ToList();
        // Takes the first row that is Active and activation-safe and whose id matches
        // activeEntryId, ignoring case. A null, blank or unmatched id yields an empty string, not
        // null. Example: rows A and B, both Active and safe, with activeEntryId "a" select "A".
        var selectedActiveEntryId = inputEntries
            .Where(LocalModelRegistryStatusRules.CanBeSelectedActive)
            .Select(entry => entry.EntryId)
            .FirstOrDefault(entryId =>
                string.Equals(entryId, activeEntryId, StringComparison.OrdinalIgnoreCase))
            ?? string.Empty;

        var findings = CreateFindings(
            inputEntries,
            activeRows,
            selectedActiveEntryId,
            activeEntryId);
        // Rows are changed through 'with' copies, so the caller's entries keep their original
        // status.
        var normalizedEntries = inputEntries
            .Select(entry => NormalizeEntryStatus(entry, selectedActiveEntryId))
            .ToList();

        return new LocalModelRegistryActiveSelection(
            selectedActiveEntryId,
            normalizedEntries,
            findings);
    }

    private static IReadOnlyList<string> CreateFindings(
        IReadOnlyCollection<LocalModelRegistryEntry> entries,
        IReadOnlyCollection<LocalModelRegistryEntry> activeRows,
        string selectedActiveEntryId,
        string? activeEntryId)
    {
        var findings = new List<string>();
        if (entries.Count == 0)
        {
            findings.Add($"{RequiredFor}: registry contains no model entries.");
        }

        // One of these three selection messages is always added, so the list is never empty. An
        // empty registry gets the no-entries message as well as one of these.
        if (string.IsNullOrWhiteSpace(activeEntryId))
        {
            findings.Add($"{RequiredFor}: registry active entry id is empty.");
        }
        else if (string.IsNullOrWhiteSpace(selectedActiveEntryId))
        {
            findings.Add(
                $"{RequiredFor}: registry active entry id did not identify an activation-safe Active row.");
        }
        else
        {
            findings.Add(
                $"{RequiredFor}: registry active entry id identified exactly one activation-safe Active row.");
        }

        if (activeRows.Count > 1)
        {
            findings.Add(
                $"{RequiredFor}: registry contained multiple Active rows; only the exact selected row can remain Active.");
        }

        // In the A and B example, B is Active, safe and not selected, so this message is added and
        // B later becomes VerifiedStored.
        if (activeRows.Count(entry =>
                !string.Equals(entry.EntryId, selectedActiveEntryId, StringComparison.OrdinalIgnoreCase) &&
                entry.HasActivationSafeSnapshotFlags()) > 0)
        {
            findings.Add(
                $"{RequiredFor}: unselected activation-safe Active rows were normalized to VerifiedStored.");
        }

        if (activeRows.Count(entry => !HasValidStoredSnapshotPolicyEvidence(entry)) > 0)
        {
            findings.Add(
                $"{RequiredFor}: Active rows with invalid or incomplete stored snapshot policy evidence were normalized to RepairNeeded with runtime authority removed.");
            // Every Active row is passed here, including rows whose evidence is valid, with that
            // row's id added to the message prefix.
            foreach (var activeRow in activeRows)
            {
                LocalModelStoredSnapshotPolicyEvidence
                    .FromEntry(activeRow)
                    .AddStoredSnapshotIntegrityFindings(
                        findings,
                        $"{RequiredFor}: Active row {activeRow.EntryId}");
            }
        }

        if (activeRows.Count(entry => !entry.HasActivationSafeSnapshotFlags()) > 0)
        {
            findings.Add(
                $"{RequiredFor}: unsafe Active rows were normalized to RepairNeeded with runtime authority removed.");
        }

        return findings;
    }

    private static LocalModelRegistryEntry NormalizeEntryStatus(
        LocalModelRegistryEntry entry,
        string selectedActiveEntryId)
    {
        // Rows that are not Active are returned unchanged, whatever their flags.
        if (entry.Status != LocalModelRegistryStatus.Active)
        {
            return entry;
        }

        if (string.Equals(entry.EntryId, selectedActiveEntryId, StringComparison.OrdinalIgnoreCase) &&
            LocalModelRegistryStatusRules.CanBeSelectedActive(entry))
        {
            return entry;
        }

        // Unsafe rows drop to RepairNeeded and lose both permissions. Safe but unselected rows
        // only drop to VerifiedStored and keep their flags.
        if (!entry.HasActivationSafeSnapshotFlags())
        {
            return entry with
            {
                Status = LocalModelRegistryStatus.RepairNeeded,
                ActivationAllowed = false,
                RuntimeExecutionAllowed = false
            };
        }

        return entry with { Status = LocalModelRegistryStatus.VerifiedStored };
    }

    /// <summary>
    /// These are three of the checks inside HasActivationSafeSnapshotFlags, so an Active row that
    /// fails here is also unsafe and becomes RepairNeeded.
    /// </summary>
    private static bool HasValidStoredSnapshotPolicyEvidence(LocalModelRegistryEntry entry)
    {
        var evidence = LocalModelStoredSnapshotPolicyEvidence.FromEntry(entry);
        return evidence.IsComplete &&
            evidence.HasValidSha256Values &&
            evidence.HasSafeRelativePaths;
    }
}
