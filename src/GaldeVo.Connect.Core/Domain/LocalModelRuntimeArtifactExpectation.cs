using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// The files a worker must load for one model: the primary artifact and any associated artifacts.
/// </summary>
public sealed record LocalModelRuntimeArtifactExpectation
{
    [Display(Name = "Primary Artifact")]
    public LocalModelRuntimePrimaryArtifactExpectation PrimaryArtifact { get; init; } = new();

    [Display(Name = "Associated Artifacts")]
    public IReadOnlyList<LocalModelRuntimeAssociatedArtifactExpectation> AssociatedArtifacts { get; init; } = [];

    /// <summary>
    /// Any associated artifact needs the multi-file worker load contract.
    /// </summary>
    [Display(Name = "Requires Multi File Worker Contract")]
    public bool RequiresMultiFileWorkerContract => AssociatedArtifacts.Count > 0;

    public static LocalModelRuntimeArtifactExpectation FromRegistryEntry(LocalModelRegistryEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        // A null primary path or hash becomes an empty string. A null associated list becomes
        // empty, and null associated entries are dropped.
        return new LocalModelRuntimeArtifactExpectation
        {
            PrimaryArtifact = new LocalModelRuntimePrimaryArtifactExpectation
            {
                FileName = FileNameOf(entry.StoredArtifactRelativePath),
                Format = entry.Format,
                StoredRelativePath = entry.StoredArtifactRelativePath ?? string.Empty,
                Sha256 = entry.Sha256 ?? string.Empty,
                ByteCount = entry.SizeBytes,
            },
            AssociatedArtifacts = (entry.AssociatedArtifacts ?? [])
                .Where(artifact => artifact is not null)
                .Select(artifact => new LocalModelRuntimeAssociatedArtifactExpectation
                {
                    FileName = artifact.FileName,
                    Role = artifact.Role,
                    StoredRelativePath = artifact.StoredRelativePath,
                    Sha256 = artifact.Sha256,
                    ByteCount = artifact.SizeBytes,
                })
                .ToArray(),
        };
    }

    /// <summary>
    /// The primary artifact comes from the readiness snapshot's stored artifact fields, the
    /// associated artifacts from its own expectation.
    /// </summary>
    public static LocalModelRuntimeArtifactExpectation FromReadiness(LocalModelRuntimeReadiness readiness)
    {
        ArgumentNullException.ThrowIfNull(readiness);
        // The associated list is taken from the snapshot's expectation as given, without the null
        // filtering that FromRegistryEntry applies. A missing expectation gives an empty list.
        return new LocalModelRuntimeArtifactExpectation
        {
            PrimaryArtifact = new LocalModelRuntimePrimaryArtifactExpectation
            {
                FileName = FileNameOf(readiness.StoredArtifactRelativePath),
                Format = readiness.ModelFormat,
                StoredRelativePath = readiness.StoredArtifactRelativePath ?? string.Empty,
                Sha256 = readiness.StoredArtifactSha256 ?? string.Empty,
                ByteCount = readiness.StoredArtifactByteCount,
            },
            AssociatedArtifacts = readiness.RuntimeArtifactExpectation?.AssociatedArtifacts ?? [],
        };
    }

    /// <summary>
    /// Both slash kinds split the path. For example, "models\\a/b.gguf" gives "b.gguf", null gives
    /// "", and "dir/" gives "" because Split keeps the empty final segment.
    /// </summary>
    private static string FileNameOf(string? relativePath) =>
        (relativePath ?? string.Empty).Replace('\\', '/').Split('/').LastOrDefault() ?? string.Empty;
}
