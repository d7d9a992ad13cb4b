/*
 * Checks on disk the files that a local model registry entry says belong to a stored snapshot: the
 * artifact, a license sidecar, an inventory sidecar and any associated artifacts. FromEntry turns
 * the entry into one evidence record per file. ValidateAsync runs each record's checks in turn,
 * and every check adds a readable finding to a shared list instead of throwing. Any finding makes
 * the result unhealthy. The readiness record runs these file checks first and hands the resolved
 * sidecar paths to a sidecar content check only when every file passed. Findings are worded either
 * as repair instructions or as runtime messages, depending on the chosen style.
 */
using System.Security.Cryptography;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.Infrastructure.Services;

internal sealed record LocalModelStoredSnapshotEvidence(
    LocalModelStoredSnapshotEvidenceFile Artifact,
    LocalModelStoredSnapshotEvidenceFile LicenseSidecar,
    LocalModelStoredSnapshotEvidenceFile InventorySidecar,
    IReadOnlyList<LocalModelStoredSnapshotEvidenceFile> AssociatedArtifacts)
{
    /// <summary>
    /// Builds a new list on each access, in a fixed order: artifact, license sidecar, inventory
    /// sidecar, then associated artifacts in their given order; a null associated list adds
    /// nothing. Findings from ValidateAsync come out in this same order.
    /// </summary>
    public IReadOnlyList<LocalModelStoredSnapshotEvidenceFile> Files =>
    [
        Artifact,
        LicenseSidecar,
        InventorySidecar,
        .. AssociatedArtifacts ?? []
    ];

    /// <summary>
    /// Checks only that a path and a hash are present, not size or existence; an artifact with size
    /// 0 still counts as complete even though AddFindingsAsync reports an invalid byte count for
    /// it.
    /// </summary>
    public bool IsComplete =>
        Files.All(static file => file.HasPathAndSha256);

    /// <summary>
    /// Only the main artifact and the associated artifacts carry an expected size; both sidecars
    /// pass null, so their byte counts are never compared.
    /// </summary>
    public static LocalModelStoredSnapshotEvidence FromEntry(LocalModelRegistryEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);

        return new LocalModelStoredSnapshotEvidence(
            new LocalModelStoredSnapshotEvidenceFile(
                entry.StoredArtifactRelativePath,
                entry.Sha256,
                entry.SizeBytes,
                "stored artifact"),
            new LocalModelStoredSnapshotEvidenceFile(
                entry.StoredLicenseSidecarRelativePath,
                entry.StoredLicenseSidecarSha256,
                null,
                "stored license sidecar"),
            new LocalModelStoredSnapshotEvidenceFile(
                entry.StoredInventorySidecarRelativePath,
                entry.StoredInventorySidecarSha256,
                null,
                "stored inventory sidecar"),
            CreateAssociatedArtifactEvidenceFiles(entry.AssociatedArtifacts));
    }

    /// <summary>
    /// A null sequence gives an empty list. A null element becomes a record with an empty path and
    /// hash, so validation reports a missing path for it instead of throwing. The label includes
    /// Role, so role "weights" yields "stored associated weights artifact".
    /// </summary>
    private static IReadOnlyList<LocalModelStoredSnapshotEvidenceFile> CreateAssociatedArtifactEvidenceFiles(
        IEnumerable<LocalModelAssociatedArtifact>? associatedArtifacts) =>
        (associatedArtifacts ?? [])
            .Select(static artifact => artifact is null
                ? new LocalModelStoredSnapshotEvidenceFile(string.Empty, string.Empty, null, "stored associated artifact")
                : new LocalModelStoredSnapshotEvidenceFile(
                    artifact.StoredRelativePath,
                    artifact.Sha256,
                    artifact.SizeBytes,
                    "stored associated " + artifact.Role + " artifact"))
            .ToList();

    public async Task<LocalModelStoredSnapshotEvidenceHealth> ValidateAsync(
        string root,
        IFileSystem fileSystem,
        Func<string, CancellationToken, Task<string>> computeSha256Async,
        LocalModelStoredSnapshotFindingStyle findingStyle,
        string successFinding,
        CancellationToken cancellationToken)
    {
        // One list is shared by all files, so a failure in one file does not stop the others from
        // being checked.
        var findings = new List<string>();

        foreach (var file in Files)
        {
            await file.AddFindingsAsync(
                    root,
                    fileSystem,
                    computeSha256Async,
                    findingStyle,
                    findings,
                    cancellationToken)
                .ConfigureAwait(false);
        }

        // A success message is never mixed in with failure findings.
        if (findings.Count > 0)
        {
            return LocalModelStoredSnapshotEvidenceHealth.Unhealthy(findings);
        }

        // With a blank successFinding, a healthy result carries an empty findings list; the
        // readiness check relies on this.
        if (!string.IsNullOrWhiteSpace(successFinding))
        {
            findings.Add(successFinding);
        }

        return new LocalModelStoredSnapshotEvidenceHealth(
            IsHealthy: true,
            Findings: findings);
    }
}

internal sealed record LocalModelStoredSnapshotEvidenceFile(
    string RelativePath,
    string ExpectedSha256,
    long? ExpectedSizeBytes,
    string EvidenceLabel)
{
    /// <summary>
    /// Whitespace-only values count as absent, matching the first two checks in AddFindingsAsync.
    /// </summary>
    public bool HasPathAndSha256 =>
        !string.IsNullOrWhiteSpace(RelativePath) &&
        !string.IsNullOrWhiteSpace(ExpectedSha256);

    /// <summary>
    /// Each precondition failure adds one finding and returns, so later checks are skipped. A size
    /// mismatch does not return, so one file can report both a byte count mismatch and a hash
    /// mismatch.
    /// </summary>
    public async Task AddFindingsAsync(
        string root,
        IFileSystem fileSystem,
        Func<string, CancellationToken, Task<string>> computeSha256Async,
        LocalModelStoredSnapshotFindingStyle findingStyle,
        ICollection<string> findings,
        CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(RelativePath))
        {
            findings.Add(CreateFinding(findingStyle, StoredSnapshotFindingKind.MissingPath));
            return;
        }

        if (string.IsNullOrWhiteSpace(ExpectedSha256))
        {
            findings.Add(CreateFinding(findingStyle, StoredSnapshotFindingKind.MissingSha256));
            return;
        }

        // The pattern matches only non-null values: 0 or -5 are reported as invalid, while null
        // skips both this check and the size comparison below.
        if (ExpectedSizeBytes is <= 0)
        {
            findings.Add(CreateFinding(findingStyle, StoredSnapshotFindingKind.InvalidByteCount));
            return;
        }

        // If RelativePath is rooted, Path.Combine returns it unchanged, so an absolute path is
        // caught by the prefix test below.
        var fullPath = Path.GetFullPath(Path.Combine(root, RelativePath));
        var rootPrefix = Path.GetFullPath(root);
        // Turns a root of C:\models into C:\models\, so C:\models2\a.bin fails the prefix test.
        if (!Path.EndsInDirectorySeparator(rootPrefix))
        {
            rootPrefix += Path.DirectorySeparatorChar;
        }

        // Prefix test against the full root ending in a separator, so a sibling folder whose name
        // starts with the root's text does not pass. GetFullPath above has already folded
        // ".." segments, so "../x" cannot slip through literally.
        if (!fullPath.StartsWith(rootPrefix, StringComparison.OrdinalIgnoreCase))
        {
            findings.Add(CreateFinding(findingStyle, StoredSnapshotFindingKind.PathOutsideRoot));
            return;
        }

        if (!fileSystem.FileExists(fullPath))
        {
            findings.Add(CreateFinding(findingStyle, StoredSnapshotFindingKind.MissingFile));
            return;
        }

        // The existence check comes first, so this only runs on a file that is present.
        if (HasReparsePointAttribute(fileSystem, fullPath))
        {
            findings.Add(CreateFinding(findingStyle, StoredSnapshotFindingKind.ReparsePoint));
            return;
        }

        // The length is read only when an expected size exists; a mismatch still lets hashing go
        // ahead.
        if (ExpectedSizeBytes is { } sizeBytes &&
            fileSystem.GetFileInfo(fullPath).Length != sizeBytes)
        {
            findings.Add(CreateFinding(findingStyle, StoredSnapshotFindingKind.ByteCountMismatch));
        }

        // Hashing is delegated to the caller. The case-insensitive comparison lets upper-case and
        // lower-case hex digests match.
        var actualSha256 = await computeSha256Async(fullPath, cancellationToken).ConfigureAwait(false);
        if (!string.Equals(actualSha256, ExpectedSha256, StringComparison.OrdinalIgnoreCase))
        {
            findings.Add(CreateFinding(findingStyle, StoredSnapshotFindingKind.HashMismatch));
        }
    }

    /// <summary>
    /// Does no containment check; the readiness flow calls it only after every file has passed
    /// validation, including the root prefix test.
    /// </summary>
    public string ResolveFullPath(string root) =>
        Path.GetFullPath(Path.Combine(root, RelativePath));

    private string CreateFinding(
        LocalModelStoredSnapshotFindingStyle findingStyle,
        StoredSnapshotFindingKind findingKind) =>
        findingStyle switch
        {
            LocalModelStoredSnapshotFindingStyle.Repair => CreateRepairFinding(findingKind),
            _ => CreateRuntimeFinding(findingKind)
        };

    private string CreateRepairFinding(StoredSnapshotFindingKind findingKind) =>
        findingKind switch
        {
            StoredSnapshotFindingKind.MissingPath => $"Repair needed: registry entry does not include a {EvidenceLabel} path.",
            StoredSnapshotFindingKind.MissingSha256 => $"Repair needed: registry entry does not include a {EvidenceLabel} SHA-256.",
            StoredSnapshotFindingKind.InvalidByteCount => $"Repair needed: registry entry does not include a valid {EvidenceLabel} byte count.",
            StoredSnapshotFindingKind.PathOutsideRoot => $"Repair needed: {EvidenceLabel} path is outside app-local storage.",
            StoredSnapshotFindingKind.MissingFile => $"Repair needed: {EvidenceLabel} is missing.",
            StoredSnapshotFindingKind.ReparsePoint => $"Repair needed: {EvidenceLabel} must not be a reparse point or linked file.",
            StoredSnapshotFindingKind.ByteCountMismatch => $"Repair needed: {EvidenceLabel} byte count does not match registry.",
            StoredSnapshotFindingKind.HashMismatch => $"Repair needed: {EvidenceLabel} SHA-256 does not match registry.",
            _ => $"Repair needed: {EvidenceLabel} evidence is invalid."
        };

    private string CreateRuntimeFinding(StoredSnapshotFindingKind findingKind) =>
        findingKind switch
        {
            StoredSnapshotFindingKind.MissingPath => $"{EvidenceLabel} path is missing.",
            StoredSnapshotFindingKind.MissingSha256 => $"{EvidenceLabel} SHA-256 is missing.",
            StoredSnapshotFindingKind.InvalidByteCount => $"{EvidenceLabel} byte count is invalid.",
            StoredSnapshotFindingKind.PathOutsideRoot => $"{EvidenceLabel} path is outside the app-local model store.",
            StoredSnapshotFindingKind.MissingFile => $"{EvidenceLabel} file is missing.",
            StoredSnapshotFindingKind.ReparsePoint => $"{EvidenceLabel} must not be a reparse point or linked file.",
            StoredSnapshotFindingKind.ByteCountMismatch => $"{EvidenceLabel} byte count does not match the registry entry.",
            StoredSnapshotFindingKind.HashMismatch => $"{EvidenceLabel} SHA-256 does not match the registry entry.",
            _ => $"{EvidenceLabel} evidence is invalid."
        };

    /// <summary>
    /// If the attributes cannot be read because of one of the listed exceptions, the file is
    /// treated as a reparse point and rejected. Other exception types propagate to the caller.
    /// </summary>
    private static bool HasReparsePointAttribute(IFileSystem fileSystem, string path)
    {
        try
        {
            return (fileSystem.GetAttributes(path) & FileAttributes.ReparsePoint) ==
                FileAttributes.ReparsePoint;
        }
        catch (Exception exception) when (
            exception is IOException or
            UnauthorizedAccessException or
            ArgumentException or
            NotSupportedException)
        {
            return true;
        }
    }
}

/// <summary>
/// Pairs a registry entry with the file evidence built from it, so a content check of the sidecars
/// can follow a successful file check.
/// </summary>
internal sealed record LocalModelStoredSnapshotReadinessEvidence(
    LocalModelRegistryEntry Entry,
    LocalModelStoredSnapshotEvidence SnapshotEvidence)
{
    public static LocalModelStoredSnapshotReadinessEvidence FromEntry(
        LocalModelRegistryEntry entry) =>
        new(entry, LocalModelStoredSnapshotEvidence.FromEntry(entry));

    public async Task<LocalModelStoredSnapshotEvidenceHealth> ValidateAsync(
        string root,
        IFileSystem fileSystem,
        Func<string, CancellationToken, Task<string>> computeSha256Async,
        LocalModelStoredSnapshotFindingStyle findingStyle,
        string successFinding,
        CancellationToken cancellationToken)
    {
        // Passes an empty success message: if one were added here, the findings list would be
        // non-empty, and the count check below would turn a healthy result into an unhealthy one.
        var evidenceHealth = await SnapshotEvidence.ValidateAsync(
                root,
                fileSystem,
                computeSha256Async,
                findingStyle,
                string.Empty,
                cancellationToken)
            .ConfigureAwait(false);

        if (!evidenceHealth.IsHealthy)
        {
            return evidenceHealth;
        }

        // The list is empty at this point, because the file checks passed and no success message
        // was added.
        var findings = evidenceHealth.Findings.ToList();
        // The sidecar content check receives the resolved license and inventory paths and adds its
        // findings to the same list.
        await new LocalModelStoredSidecarContentEvidence(
                Entry,
                SnapshotEvidence.LicenseSidecar.ResolveFullPath(root),
                SnapshotEvidence.InventorySidecar.ResolveFullPath(root))
            .AddFindingsAsync(fileSystem, findings, cancellationToken)
            .ConfigureAwait(false);

        // Any content finding marks the snapshot unhealthy, even though every file matched its
        // path, size and hash.
        if (findings.Count > 0)
        {
            return LocalModelStoredSnapshotEvidenceHealth.Unhealthy(findings);
        }

        if (!string.IsNullOrWhiteSpace(successFinding))
        {
            findings.Add(successFinding);
        }

        return new LocalModelStoredSnapshotEvidenceHealth(
            IsHealthy: true,
            Findings: findings);
    }
}
