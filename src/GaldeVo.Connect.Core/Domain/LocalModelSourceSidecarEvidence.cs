/*
 * Compares incoming license and inventory sidecar SHA-256 values with the ones stored on a
 * registry entry. CompareWith returns a match record that holds both sides of each hash, a match
 * flag for each, and a completeness flag passed in by the caller. That record decides whether the
 * stored snapshot can be resolved, and it builds blocking findings for a conflict.
 */
using System;
using System.Collections.Generic;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelSourceSidecarEvidence(
    string LicenseSha256,
    string InventorySha256)
{
    public LocalModelSourceSidecarMatchEvidence CompareWith(
        LocalModelRegistryEntry entry,
        bool storedSnapshotEvidenceComplete)
    {
        ArgumentNullException.ThrowIfNull(entry);
        return new LocalModelSourceSidecarMatchEvidence(
            LicenseSha256,
            entry.StoredLicenseSidecarSha256,
            string.Equals(LicenseSha256, entry.StoredLicenseSidecarSha256, StringComparison.OrdinalIgnoreCase),
            InventorySha256,
            entry.StoredInventorySidecarSha256,
            string.Equals(InventorySha256, entry.StoredInventorySidecarSha256, StringComparison.OrdinalIgnoreCase),
            storedSnapshotEvidenceComplete);
    }
}

/// <summary>
/// Comparison between incoming licensed-snapshot sidecar evidence and the
/// existing immutable local model registry snapshot.
/// </summary>
public sealed record LocalModelSourceSidecarMatchEvidence(
    string IncomingLicenseSha256,
    string StoredLicenseSha256,
    bool LicenseMatches,
    string IncomingInventorySha256,
    string StoredInventorySha256,
    bool InventoryMatches,
    bool StoredSnapshotEvidenceComplete)
{
    public bool MatchesStoredSnapshot => LicenseMatches && InventoryMatches;

    /// <summary>
    /// A mismatch can still resolve if the stored snapshot's evidence is complete.
    /// </summary>
    public bool CanResolveStoredSnapshot =>
        MatchesStoredSnapshot || StoredSnapshotEvidenceComplete;

    public IReadOnlyList<string> CreateConflictFindings()
    {
        // The general conflict line always comes first and the preservation note last, so a
        // mismatch in the license hash only gives three entries.
        var findings = new List<string>
        {
            "Processing blocked: content-addressed storage conflict detected (incoming sidecar evidence does not match the existing immutable snapshot)."
        };
        if (!LicenseMatches)
            findings.Add("Processing blocked: incoming license sidecar SHA-256 does not match the existing immutable snapshot.");
        if (!InventoryMatches)
            findings.Add("Processing blocked: incoming inventory sidecar SHA-256 does not match the existing immutable snapshot.");
        findings.Add("Existing verified local model registry entry was preserved; restaged intake candidate remains for review.");
        return findings;
    }
}
