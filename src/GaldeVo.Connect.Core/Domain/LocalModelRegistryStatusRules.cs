/*
 * Status and entry predicates shared by the registry selection and trust evidence code. The entry
 * checks combine the entry's own flags with its stored snapshot evidence.
 */
namespace GaldeVo.Connect.Core.Domain;

public static class LocalModelRegistryStatusRules
{
    public static bool HasVerifiedStoredSnapshot(this LocalModelRegistryStatus status)
    {
        return status is
            LocalModelRegistryStatus.VerifiedStored or
            LocalModelRegistryStatus.Active;
    }

    /// <summary>
    /// Adds RepairNeeded to the verified statuses, so Active, VerifiedStored and RepairNeeded
    /// return true.
    /// </summary>
    public static bool RequiresStoredSnapshotHealth(this LocalModelRegistryStatus status)
    {
        return HasVerifiedStoredSnapshot(status) ||
            status == LocalModelRegistryStatus.RepairNeeded;
    }

    /// <summary>
    /// Requires ActivationAllowed, ContentAddressed and ImmutableSnapshot all to be true. It also
    /// requires complete evidence, valid SHA-256 values, safe relative paths and no runtime
    /// pre-authorization. The evidence is rebuilt from the entry on every call.
    /// </summary>
    public static bool HasActivationSafeSnapshotFlags(this LocalModelRegistryEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        var storedSnapshotEvidence = LocalModelStoredSnapshotPolicyEvidence.FromEntry(entry);

        return entry.ActivationAllowed &&
            entry.ContentAddressed &&
            entry.ImmutableSnapshot &&
            storedSnapshotEvidence.IsComplete &&
            storedSnapshotEvidence.HasValidSha256Values &&
            storedSnapshotEvidence.HasSafeRelativePaths &&
            !entry.RuntimeExecutionAllowed;
    }

    public static bool CanBeSelectedActive(this LocalModelRegistryEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        return entry.Status == LocalModelRegistryStatus.Active && entry.HasActivationSafeSnapshotFlags();
    }

    public static bool IsSelectedActive(this LocalModelRegistryEntry entry, string? activeEntryId)
    {
        ArgumentNullException.ThrowIfNull(entry);
        return entry.CanBeSelectedActive() && IsSelectedEntry(entry.EntryId, activeEntryId);
    }

    /// <summary>
    /// Checks only the record's IsActive flag and Active status, with no snapshot evidence.
    /// </summary>
    public static bool IsSelectedActive(this LocalModelRegistryDatabaseRecord record)
    {
        ArgumentNullException.ThrowIfNull(record);

        return record.IsActive && record.Status == LocalModelRegistryStatus.Active;
    }

    /// <summary>
    /// A null or whitespace id never selects, even when the entry's own id is also blank.
    /// </summary>
    private static bool IsSelectedEntry(string entryId, string? activeEntryId)
    {
        return !string.IsNullOrWhiteSpace(activeEntryId) &&
            string.Equals(entryId, activeEntryId, StringComparison.OrdinalIgnoreCase);
    }
}
