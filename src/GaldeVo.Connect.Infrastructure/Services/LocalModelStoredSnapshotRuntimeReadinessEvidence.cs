/*
 * Checks a stored local model snapshot against its registry entry. The runtime readiness record
 * passes hash checking to the shared readiness evidence, using the Runtime finding style and a
 * summary sentence. The sidecar content record reads the license and inventory JSON sidecars and
 * adds a text finding for each value that disagrees with the entry. Findings go into a collection
 * the caller supplies, so problems are reported rather than thrown, and the health record carries
 * the healthy flag together with those findings.
 */
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.Infrastructure.Services;

internal sealed record LocalModelStoredSnapshotRuntimeReadinessEvidence(
    LocalModelRegistryEntry Entry,
    LocalModelStoredSnapshotEvidence SnapshotEvidence)
{
    /// <summary>
    /// Builds both properties from the same entry, so the snapshot evidence always describes that
    /// entry.
    /// </summary>
    public static LocalModelStoredSnapshotRuntimeReadinessEvidence FromEntry(LocalModelRegistryEntry entry)
    {
        return new LocalModelStoredSnapshotRuntimeReadinessEvidence(
            entry,
            LocalModelStoredSnapshotEvidence.FromEntry(entry));
    }

    public async Task<LocalModelStoredSnapshotEvidenceHealth> ValidateAsync(
        string root,
        IFileSystem fileSystem,
        Func<string, CancellationToken, Task<string>> computeSha256Async,
        CancellationToken cancellationToken)
    {
        // Builds readiness evidence afresh from Entry and hands it the Runtime style and summary
        // text. The health it returns comes back unchanged.
        return await LocalModelStoredSnapshotReadinessEvidence.FromEntry(Entry).ValidateAsync(
            root,
            fileSystem,
            computeSha256Async,
            LocalModelStoredSnapshotFindingStyle.Runtime,
            "Stored artifact, required sidecar, and associated artifact SHA-256 values match the registry entry; stored sidecar contents also match the registry entry.",
            cancellationToken).ConfigureAwait(false);
    }
}

internal sealed record LocalModelStoredSidecarContentEvidence(
    LocalModelRegistryEntry Entry,
    string LicenseSidecarPath,
    string InventorySidecarPath)
{
    public async Task AddFindingsAsync(
        IFileSystem fileSystem,
        ICollection<string> findings,
        CancellationToken cancellationToken)
    {
        // Both sidecars are read before either is checked, so a malformed license file and a
        // malformed inventory file each add their own finding. The using declarations dispose the
        // parsed documents.
        using var licenseDocument = await LocalModelSidecarEvidence.ReadJsonDocumentAsync(
            fileSystem,
            LicenseSidecarPath,
            exception => $"stored license sidecar JSON is invalid ({exception.Message}).",
            findings,
            cancellationToken).ConfigureAwait(false);
        using var inventoryDocument = await LocalModelSidecarEvidence.ReadJsonDocumentAsync(
            fileSystem,
            InventorySidecarPath,
            exception => $"stored inventory sidecar JSON is invalid ({exception.Message}).",
            findings,
            cancellationToken).ConfigureAwait(false);

        // A null document means that sidecar could not be read, so every content check is skipped
        // and only the read findings remain.
        if (licenseDocument is null || inventoryDocument is null)
        {
            return;
        }

        ValidateLicenseSidecar(licenseDocument.RootElement, findings);
        ValidateInventorySidecar(inventoryDocument.RootElement, findings);
    }

    private void ValidateLicenseSidecar(JsonElement root, ICollection<string> findings)
    {
        var licenseId = LocalModelSidecarContentPolicy.ValidateLicense(
            root,
            findings,
            new LocalModelLicenseSidecarFindingText(
                "stored license sidecar licenseId does not match the registry entry.",
                "stored license sidecar must allow local use.",
                "stored license sidecar must allow local use."),
            "stored license sidecar",
            "");
        // A blank licenseId skips this comparison. The match ignores case, so "mit" and "MIT"
        // count as equal.
        if (!string.IsNullOrWhiteSpace(licenseId) &&
            !string.Equals(licenseId, Entry.LicenseId, StringComparison.OrdinalIgnoreCase))
        {
            findings.Add("stored license sidecar licenseId does not match the registry entry.");
        }
    }

    private void ValidateInventorySidecar(JsonElement root, ICollection<string> findings)
    {
        var inventory = LocalModelSidecarContentPolicy.ValidateInventory(
            root,
            Entry.Format,
            findings,
            new LocalModelInventorySidecarFindingText(
                "stored inventory sidecar format does not match the registry entry.",
                _ => "stored inventory sidecar format does not match the registry entry.",
                "stored inventory sidecar format does not match the registry entry.",
                "stored inventory sidecar revision does not match the registry entry.",
                "stored inventory sidecar hardware fit must remain compatible.",
                "stored inventory sidecar declares a runtime, network, provider API, telemetry, command, Python, or conversion requirement.",
                declaration => $"stored inventory sidecar source type is blocked from direct local model intake: {declaration}."),
            "stored inventory sidecar",
            "");

        // The digest may appear under either property name. The comparison ignores case, so
        // uppercase and lowercase hex match. Unlike revision, a missing digest is not skipped:
        // null differs from a non-null Entry.Sha256 and adds a finding.
        var declaredShaDigest = LocalModelSidecarEvidence.ReadStringProperty(root, "sha256", "sha256Digest");
        if (!string.Equals(declaredShaDigest, Entry.Sha256, StringComparison.OrdinalIgnoreCase))
        {
            findings.Add("stored inventory sidecar SHA-256 does not match the registry entry.");
        }
        // Revision must match exactly, including case, but only when the sidecar declares one.
        if (!string.IsNullOrWhiteSpace(inventory.Revision) &&
            !string.Equals(inventory.Revision, Entry.Revision, StringComparison.Ordinal))
        {
            findings.Add("stored inventory sidecar revision does not match the registry entry.");
        }
        // Both sides are normalized before the exact comparison, so only differences that survive
        // normalization count as a mismatch.
        if (!string.IsNullOrWhiteSpace(inventory.HardwareFit) &&
            !string.Equals(
                LocalModelSidecarEvidence.NormalizeSidecarToken(inventory.HardwareFit),
                LocalModelSidecarEvidence.NormalizeSidecarToken(Entry.HardwareFit),
                StringComparison.Ordinal))
        {
            findings.Add("stored inventory sidecar hardware fit does not match the registry entry.");
        }
    }
}

internal sealed record LocalModelStoredSnapshotEvidenceHealth(
    bool IsHealthy,
    IReadOnlyList<string> Findings)
{
    /// <summary>
    /// Shortcut for a failed result that carries the given findings.
    /// </summary>
    public static LocalModelStoredSnapshotEvidenceHealth Unhealthy(IReadOnlyList<string> findings)
    {
        return new LocalModelStoredSnapshotEvidenceHealth(false, findings);
    }
}
