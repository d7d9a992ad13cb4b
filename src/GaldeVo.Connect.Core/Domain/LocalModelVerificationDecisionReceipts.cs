/*
 * Gathers the stored-snapshot evidence for a registered local model, checks it, and turns failed
 * checks into readable findings. It also declares the boundary a verification run must stay
 * within. FromEntry copies an entry's stored paths, digests and associated artifacts into the
 * evidence record. AddStoredSnapshotIntegrityFindings then reads three computed checks
 * (completeness, digest format and path safety) and appends prefixed messages to a collection the
 * caller owns. The boundary record holds permission flags that default to false, a default list of
 * required evidence, and a fixed statement.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelStoredSnapshotPolicyEvidence
{
    [Display(Name = "Artifact Relative Path")]
    public string ArtifactRelativePath { get; init; } = string.Empty;

    [Display(Name = "Artifact SHA 256")]
    public string ArtifactSha256 { get; init; } = string.Empty;

    [Display(Name = "License Sidecar Relative Path")]
    public string LicenseSidecarRelativePath { get; init; } = string.Empty;

    [Display(Name = "License Sidecar SHA 256")]
    public string LicenseSidecarSha256 { get; init; } = string.Empty;

    [Display(Name = "Inventory Sidecar Relative Path")]
    public string InventorySidecarRelativePath { get; init; } = string.Empty;

    [Display(Name = "Inventory Sidecar SHA 256")]
    public string InventorySidecarSha256 { get; init; } = string.Empty;

    [Display(Name = "Associated Artifacts")]
    public IReadOnlyList<LocalModelAssociatedArtifact> AssociatedArtifacts { get; init; } = Array.Empty<LocalModelAssociatedArtifact>();

    /// <summary>
    /// An init setter can still assign null despite the non-nullable type. The checks treat that as
    /// an empty list, so the All calls over it return true.
    /// </summary>
    private IReadOnlyList<LocalModelAssociatedArtifact> NormalizedAssociatedArtifacts =>
        AssociatedArtifacts ?? Array.Empty<LocalModelAssociatedArtifact>();

    /// <summary>
    /// True only when all six top-level strings are non-blank and each associated artifact is
    /// non-null, has non-blank fields and a size of zero or more. An empty artifact list passes.
    /// </summary>
    [Display(Name = "Complete")]
    public bool IsComplete =>
        !string.IsNullOrWhiteSpace(ArtifactRelativePath) &&
        !string.IsNullOrWhiteSpace(ArtifactSha256) &&
        !string.IsNullOrWhiteSpace(LicenseSidecarRelativePath) &&
        !string.IsNullOrWhiteSpace(LicenseSidecarSha256) &&
        !string.IsNullOrWhiteSpace(InventorySidecarRelativePath) &&
        !string.IsNullOrWhiteSpace(InventorySidecarSha256) &&
        NormalizedAssociatedArtifacts.All(artifact =>
            artifact is not null &&
            !string.IsNullOrWhiteSpace(artifact.FileName) &&
            !string.IsNullOrWhiteSpace(artifact.Role) &&
            !string.IsNullOrWhiteSpace(artifact.StoredRelativePath) &&
            !string.IsNullOrWhiteSpace(artifact.Sha256) &&
            artifact.SizeBytes >= 0);

    /// <summary>
    /// Digest format is delegated to LocalModelRuntimeEvidenceReceipt.IsSha256 for the three
    /// top-level digests and for each associated artifact's digest.
    /// </summary>
    [Display(Name = "Valid SHA 256 Values")]
    public bool HasValidSha256Values =>
        LocalModelRuntimeEvidenceReceipt.IsSha256(ArtifactSha256) &&
        LocalModelRuntimeEvidenceReceipt.IsSha256(LicenseSidecarSha256) &&
        LocalModelRuntimeEvidenceReceipt.IsSha256(InventorySidecarSha256) &&
        NormalizedAssociatedArtifacts.All(artifact =>
            artifact is not null &&
            LocalModelRuntimeEvidenceReceipt.IsSha256(artifact.Sha256));

    /// <summary>
    /// Associated artifacts need both a bare file name and a safe stored path. The top-level
    /// entries are checked only as stored paths.
    /// </summary>
    [Display(Name = "Safe Relative Paths")]
    public bool HasSafeRelativePaths =>
        IsSafeStoredRelativePath(ArtifactRelativePath) &&
        IsSafeStoredRelativePath(LicenseSidecarRelativePath) &&
        IsSafeStoredRelativePath(InventorySidecarRelativePath) &&
        NormalizedAssociatedArtifacts.All(artifact =>
            artifact is not null &&
            IsSafeFileName(artifact.FileName) &&
            IsSafeStoredRelativePath(artifact.StoredRelativePath));

    /// <summary>
    /// A null AssociatedArtifacts on the entry is replaced with an empty array, so the evidence
    /// never carries null from this path.
    /// </summary>
    public static LocalModelStoredSnapshotPolicyEvidence FromEntry(LocalModelRegistryEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);

        return new LocalModelStoredSnapshotPolicyEvidence
        {
            ArtifactRelativePath = entry.StoredArtifactRelativePath,
            ArtifactSha256 = entry.Sha256,
            LicenseSidecarRelativePath = entry.StoredLicenseSidecarRelativePath,
            LicenseSidecarSha256 = entry.StoredLicenseSidecarSha256,
            InventorySidecarRelativePath = entry.StoredInventorySidecarRelativePath,
            InventorySidecarSha256 = entry.StoredInventorySidecarSha256,
            AssociatedArtifacts = entry.AssociatedArtifacts ?? Array.Empty<LocalModelAssociatedArtifact>()
        };
    }

    /// <summary>
    /// Only appends; existing findings are kept. The prefix is trimmed, so " model-a " yields
    /// messages starting "model-a: ".
    /// </summary>
    public void AddStoredSnapshotIntegrityFindings(ICollection<string> findings, string findingPrefix)
    {
        ArgumentNullException.ThrowIfNull(findings);
        if (string.IsNullOrWhiteSpace(findingPrefix))
        {
            throw new ArgumentException("Finding prefix is required.", nameof(findingPrefix));
        }

        var prefix = findingPrefix.Trim();
        if (!IsComplete)
        {
            findings.Add(prefix + ": registry entry is missing required stored artifact, sidecar, or associated artifact evidence.");
        }

        // The format and path checks are gated on IsComplete, so a record with a blank value
        // produces one finding instead of also failing these checks. A complete record with a bad
        // digest and a bad path yields two findings.
        if (IsComplete && !HasValidSha256Values)
        {
            findings.Add(prefix + ": stored artifact, sidecar, and associated artifact SHA-256 values must be 64-character hex digests.");
        }

        if (IsComplete && !HasSafeRelativePaths)
        {
            findings.Add(prefix + ": stored artifact, sidecar, and associated artifact paths must be app-root-relative paths without traversal.");
        }
    }

    /// <summary>
    /// A name must equal its own Path.GetFileName result, so "dir/a.bin" fails because the call
    /// returns "a.bin". Platform-invalid name characters and platform separators are rejected as
    /// well.
    /// </summary>
    private static bool IsSafeFileName(string? fileName)
    {
        return !string.IsNullOrWhiteSpace(fileName) &&
               string.Equals(Path.GetFileName(fileName), fileName, StringComparison.Ordinal) &&
               fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 &&
               !fileName.Contains(Path.DirectorySeparatorChar, StringComparison.Ordinal) &&
               !fileName.Contains(Path.AltDirectorySeparatorChar, StringComparison.Ordinal);
    }

    private static bool IsSafeStoredRelativePath(string? value)
    {
        // Trimming first means leading or trailing spaces cannot hide a rooted or blank value from
        // the checks below.
        var normalizedValue = value?.Trim();
        if (string.IsNullOrWhiteSpace(normalizedValue) ||
            Path.IsPathRooted(normalizedValue) ||
            Path.IsPathFullyQualified(normalizedValue) ||
            normalizedValue.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
        {
            return false;
        }

        // The value is split on both slash kinds whatever the platform, and empty entries are
        // dropped, so "a//b" becomes ["a","b"]. Any "." or ".." segment rejects the path, as in
        // "models/../x". A value made only of slashes that passed the rooted checks gives zero
        // segments and is rejected.
        var segments = normalizedValue.Split(['\\', '/'], StringSplitOptions.RemoveEmptyEntries);
        return segments.Length > 0 &&
               segments.All(segment =>
                   !string.Equals(segment, ".", StringComparison.Ordinal) &&
                   !string.Equals(segment, "..", StringComparison.Ordinal));
    }
}

/// <summary>
/// Every flag defaults to false. This record holds the values only; nothing shown here reads them.
/// </summary>
public sealed record LocalModelVerificationBoundary
{
    [Display(Name = "Provider API Allowed")]
    public bool ProviderApiAllowed { get; init; }

    [Display(Name = "Network Requirement Allowed")]
    public bool NetworkRequirementAllowed { get; init; }

    [Display(Name = "Telemetry Requirement Allowed")]
    public bool TelemetryRequirementAllowed { get; init; }

    [Display(Name = "Command Execution Requirement Allowed")]
    public bool CommandExecutionRequirementAllowed { get; init; }

    [Display(Name = "Python Or Raw Framework Runtime Requirement Allowed")]
    public bool PythonOrRawFrameworkRuntimeRequirementAllowed { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    /// <summary>
    /// This is the default list and can be replaced through init. Nothing shown here checks these
    /// items against the evidence record.
    /// </summary>
    [Display(Name = "Required Evidence")]
    public IReadOnlyList<string> RequiredEvidence { get; init; } =
    [
        "artifact SHA-256",
        ".license.json sidecar",
        ".inventory.json sidecar",
        "local-use license declaration",
        "pinned revision",
        "compatible hardware fit",
        "accepted artifact format"
    ];

    [Display(Name = "Boundary Statement")]
    public string BoundaryStatement { get; init; } =
        "Verification reads app-local artifact sidecars only; it does not execute, load, upload, call provider APIs, enable telemetry, or authorize runtime.";
}
