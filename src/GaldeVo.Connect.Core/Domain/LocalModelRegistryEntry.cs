/*
 * Immutable record for one registered local model artifact. It holds the source path, format, size
 * and digest, registry status, the stored artifact and sidecar paths with their digests, license
 * and revision data, required and local hardware figures, policy flags, processing time and
 * findings. Each property has a Display label for UI use. Strings default to empty and lists to
 * empty arrays rather than null. The evidence projection reads the name, stored paths, status,
 * flags, findings and entry ID to build its text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelRegistryEntry
{
    [Display(Name = "Entry ID")]
    public string EntryId { get; init; } = string.Empty;

    [Display(Name = "Name")]
    public string Name { get; init; } = string.Empty;

    [Display(Name = "Source Relative Path")]
    public string SourceRelativePath { get; init; } = string.Empty;

    [Display(Name = "Format")]
    public LocalModelArtifactFormat Format { get; init; }

    [Display(Name = "Size Bytes")]
    public long SizeBytes { get; init; }

    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    [Display(Name = "Status")]
    public LocalModelRegistryStatus Status { get; init; }

    /// <summary>
    /// When this path, or either sidecar path below, is empty or whitespace, the evidence
    /// projection shows it as "missing".
    /// </summary>
    [Display(Name = "Stored Artifact Relative Path")]
    public string StoredArtifactRelativePath { get; init; } = string.Empty;

    [Display(Name = "Stored License Sidecar Relative Path")]
    public string StoredLicenseSidecarRelativePath { get; init; } = string.Empty;

    [Display(Name = "Stored License Sidecar SHA 256")]
    public string StoredLicenseSidecarSha256 { get; init; } = string.Empty;

    [Display(Name = "Stored Inventory Sidecar Relative Path")]
    public string StoredInventorySidecarRelativePath { get; init; } = string.Empty;

    [Display(Name = "Stored Inventory Sidecar SHA 256")]
    public string StoredInventorySidecarSha256 { get; init; } = string.Empty;

    [Display(Name = "Associated Artifacts")]
    public IReadOnlyList<LocalModelAssociatedArtifact> AssociatedArtifacts { get; init; } = Array.Empty<LocalModelAssociatedArtifact>();

    [Display(Name = "License ID")]
    public string LicenseId { get; init; } = string.Empty;

    [Display(Name = "Revision")]
    public string Revision { get; init; } = string.Empty;

    [Display(Name = "Hardware Fit")]
    public string HardwareFit { get; init; } = string.Empty;

    /// <summary>
    /// The required figures here and the local figures below are stored side by side. This record
    /// does not compare them or derive HardwareFit from them.
    /// </summary>
    [Display(Name = "Required CPU Threads")]
    public int RequiredCpuThreads { get; init; }

    [Display(Name = "Required Memory Bytes")]
    public long RequiredMemoryBytes { get; init; }

    [Display(Name = "Required Disk Bytes")]
    public long RequiredDiskBytes { get; init; }

    [Display(Name = "Required GPU Memory Bytes")]
    public long RequiredGpuMemoryBytes { get; init; }

    [Display(Name = "Local CPU Threads")]
    public int LocalCpuThreads { get; init; }

    [Display(Name = "Local Available Memory Bytes")]
    public long LocalAvailableMemoryBytes { get; init; }

    [Display(Name = "Local Available Disk Bytes")]
    public long LocalAvailableDiskBytes { get; init; }

    [Display(Name = "Local GPU Memory Bytes")]
    public long LocalGpuMemoryBytes { get; init; }

    [Display(Name = "Hardware Profile Source")]
    public string HardwareProfileSource { get; init; } = string.Empty;

    [Display(Name = "Content Addressed")]
    public bool ContentAddressed { get; init; }

    [Display(Name = "Immutable Snapshot")]
    public bool ImmutableSnapshot { get; init; }

    /// <summary>
    /// The projection prints this flag and RuntimeExecutionAllowed as True or False.
    /// </summary>
    [Display(Name = "Activation Allowed")]
    public bool ActivationAllowed { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Processed UTC")]
    public DateTimeOffset ProcessedUtc { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
