using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Verifies one intake artifact against its two sidecars: the artifact's bytes must hash to the
/// candidate's and the inventory's SHA-256, and both sidecars must meet the content policy. It
/// reads files only; nothing is loaded or run.
/// </summary>
public sealed class LocalModelVerifierService : ILocalModelVerifier
{
    /// <summary>
    /// Every finding starts with this prefix. It is also handed to the content policy so that its
    /// findings match.
    /// </summary>
    private const string Prefix = "Verification blocked: ";
    private static readonly LocalModelVerificationBoundary Boundary = new();
    private readonly IFileSystem fileSystem;

    public LocalModelVerifierService(IFileSystem fileSystem)
    {
        this.fileSystem = fileSystem;
    }

    /// <inheritdoc />
    public LocalModelVerificationBoundary GetBoundary() => Boundary;

    /// <inheritdoc />
    public async Task<LocalModelVerificationResult> VerifyIntakeCandidateAsync(
        string artifactPath,
        LocalModelIntakeCandidate candidate,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(candidate);
        var findings = new List<string>();
        var licenseId = string.Empty;
        // This stays a default document when the inventory sidecar is missing or unreadable, and
        // the checks below then use its default values.
        var inventory = new LocalModelInventorySidecarDocument();
        // The JsonDocument is disposed at the end of each using block. Its JsonElements are not
        // valid after that, so only values the policy copies out are used later.
        using (var license = await ReadSidecarAsync(LocalModelSidecarPaths.GetLicenseSidecarPath(artifactPath), "license", findings, cancellationToken).ConfigureAwait(false))
        {
            if (license is not null)
            {
                licenseId = LocalModelSidecarContentPolicy.ValidateLicense(
                    license.RootElement,
                    findings,
                    LocalModelLicenseSidecarFindingText.ForIntake(Prefix),
                    "license sidecar",
                    Prefix);
            }
        }

        using (var inventoryDocument = await ReadSidecarAsync(LocalModelSidecarPaths.GetInventorySidecarPath(artifactPath), "inventory", findings, cancellationToken).ConfigureAwait(false))
        {
            if (inventoryDocument is not null)
            {
                inventory = LocalModelSidecarContentPolicy.ValidateInventory(
                    inventoryDocument.RootElement,
                    candidate.Format,
                    findings,
                    LocalModelInventorySidecarFindingText.ForIntake(Prefix),
                    "inventory sidecar",
                    Prefix);
            }
        }

        // A missing artifact yields an empty hash. An empty hash is reported as a missing artifact
        // rather than as a mismatch.
        var actualSha256 = fileSystem.FileExists(artifactPath)
            ? await LocalModelSidecarEvidence.ComputeSha256Async(fileSystem, artifactPath, cancellationToken).ConfigureAwait(false)
            : string.Empty;
        if (actualSha256.Length == 0)
        {
            findings.Add(Prefix + "artifact is missing.");
        }
        else if (!string.Equals(actualSha256, candidate.Sha256, StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(actualSha256, inventory.Sha256, StringComparison.OrdinalIgnoreCase))
        {
            findings.Add(Prefix + "artifact SHA-256 does not match the intake candidate and inventory sidecar.");
        }

        // The size is compared only when the inventory states a positive byte count. A zero or
        // negative count skips this check.
        if (inventory.SizeBytes > 0 && inventory.SizeBytes != candidate.SizeBytes)
        {
            findings.Add(Prefix + "inventory sidecar byte count does not match the artifact.");
        }

        // Sha256 is the computed hash even when the outcome is Blocked. RuntimeExecutionAllowed is
        // false either way.
        return new LocalModelVerificationResult
        {
            GeneratedUtc = generatedUtc,
            Outcome = findings.Count == 0 ? LocalModelVerificationOutcome.Verified : LocalModelVerificationOutcome.Blocked,
            Boundary = Boundary,
            ArtifactName = candidate.Name,
            Format = candidate.Format,
            Sha256 = actualSha256,
            LicenseId = licenseId,
            Revision = inventory.Revision,
            HardwareFit = LocalModelSidecarEvidence.NormalizeSidecarToken(inventory.HardwareFit),
            RequiredCpuThreads = inventory.RequiredCpuThreads,
            RequiredMemoryBytes = inventory.RequiredMemoryBytes,
            RequiredDiskBytes = inventory.RequiredDiskBytes,
            RequiredGpuMemoryBytes = inventory.RequiredGpuMemoryBytes,
            LocalCpuThreads = inventory.LocalCpuThreads,
            LocalAvailableMemoryBytes = inventory.LocalAvailableMemoryBytes,
            LocalAvailableDiskBytes = inventory.LocalAvailableDiskBytes,
            LocalGpuMemoryBytes = inventory.LocalGpuMemoryBytes,
            HardwareProfileSource = inventory.HardwareProfileSource,
            RuntimeExecutionAllowed = false,
            Findings = findings.Count == 0
                ? ["Verified: artifact SHA-256, license, revision, hardware fit and format evidence agree."]
                : findings.Distinct(StringComparer.Ordinal).ToList()
        };
    }

    /// <summary>
    /// Returns null after recording a missing-file finding. Callers treat null as nothing to
    /// validate.
    /// </summary>
    private async Task<System.Text.Json.JsonDocument?> ReadSidecarAsync(string path, string kind, List<string> findings, CancellationToken cancellationToken)
    {
        if (!fileSystem.FileExists(path))
        {
            findings.Add($"{Prefix}{kind} sidecar is missing.");
            return null;
        }

        return await LocalModelSidecarEvidence.ReadJsonDocumentAsync(
            fileSystem,
            path,
            exception => $"{Prefix}{kind} sidecar JSON is invalid ({exception.Message}).",
            findings,
            cancellationToken).ConfigureAwait(false);
    }
}
