using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Represents one row in the local model locator database.
/// </summary>
public sealed record LocalModelRegistryDatabaseRecord
{
    /// <summary>
    /// Gets the stable registry entry identifier.
    /// </summary>
    [Display(Name = "Entry ID")]
    public string EntryId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the local model display name.
    /// </summary>
    [Display(Name = "Name")]
    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// Gets the classified local artifact format.
    /// </summary>
    [Display(Name = "Format")]
    public LocalModelArtifactFormat Format { get; init; }

    /// <summary>
    /// Gets the locator status for this local artifact.
    /// </summary>
    [Display(Name = "Status")]
    public LocalModelRegistryStatus Status { get; init; }

    /// <summary>
    /// Gets the stored SHA-256 value for byte-copy or recomputed tampered artifacts.
    /// </summary>
    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    /// <summary>
    /// Gets a value indicating whether this row is the single active registry entry.
    /// </summary>
    [Display(Name = "Is Active")]
    public bool IsActive { get; init; }

    /// <summary>
    /// Gets the stored artifact path relative to the profile root.
    /// </summary>
    [Display(Name = "Stored Artifact Relative Path")]
    public string StoredArtifactRelativePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the optional copied license sidecar path relative to the profile root.
    /// </summary>
    [Display(Name = "Stored License Sidecar Relative Path")]
    public string StoredLicenseSidecarRelativePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the optional copied inventory sidecar path relative to the profile root.
    /// </summary>
    [Display(Name = "Stored Inventory Sidecar Relative Path")]
    public string StoredInventorySidecarRelativePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the number of artifacts tracked by the stored inventory sidecar.
    /// </summary>
    [Display(Name = "Associated Artifact Count")]
    public int AssociatedArtifactCount { get; init; }

    /// <summary>
    /// Gets the normalized artifact names associated with local descriptors.
    /// </summary>
    [Display(Name = "Associated Artifact Names")]
    public IReadOnlyList<string> AssociatedArtifactNames { get; init; } = [];

    /// <summary>
    /// Gets the recorded license family when license descriptors were supplied.
    /// </summary>
    [Display(Name = "License ID")]
    public string LicenseId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the recorded license revision when license descriptors were supplied.
    /// </summary>
    [Display(Name = "Revision")]
    public string Revision { get; init; } = string.Empty;

    /// <summary>
    /// Gets the local hardware-fit result.
    /// </summary>
    [Display(Name = "Hardware Fit")]
    public string HardwareFit { get; init; } = string.Empty;

    /// <summary>
    /// Gets the minimum CPU thread requirement from the local descriptor.
    /// </summary>
    [Display(Name = "Required CPU Threads")]
    public int RequiredCpuThreads { get; init; }

    /// <summary>
    /// Gets the minimum common-memory requirement from the local descriptor.
    /// </summary>
    [Display(Name = "Required Memory Bytes")]
    public long RequiredMemoryBytes { get; init; }

    /// <summary>
    /// Gets the minimum free disk requirement for the copy operation.
    /// </summary>
    [Display(Name = "Required Disk Bytes")]
    public long RequiredDiskBytes { get; init; }

    /// <summary>
    /// Gets the minimum GPU VRAM requirement from the local descriptor.
    /// </summary>
    [Display(Name = "Required GPU Memory Bytes")]
    public long RequiredGpuMemoryBytes { get; init; }

    /// <summary>
    /// Gets the derived local CPU thread count.
    /// </summary>
    [Display(Name = "Local CPU Threads")]
    public int LocalCpuThreads { get; init; }

    /// <summary>
    /// Gets the derived local common-memory estimate.
    /// </summary>
    [Display(Name = "Local Available Memory Bytes")]
    public long LocalAvailableMemoryBytes { get; init; }

    /// <summary>
    /// Gets the destination-drive free space used for the copy operation.
    /// </summary>
    [Display(Name = "Local Available Disk Bytes")]
    public long LocalAvailableDiskBytes { get; init; }

    /// <summary>
    /// Gets the derived local GPU VRAM estimate.
    /// </summary>
    [Display(Name = "Local GPU Memory Bytes")]
    public long LocalGpuMemoryBytes { get; init; }

    /// <summary>
    /// Gets the hardware/profile source used for derived local capacities.
    /// </summary>
    [Display(Name = "Hardware Profile Source")]
    public string HardwareProfileSource { get; init; } = string.Empty;

    /// <summary>
    /// Gets a value indicating whether hardware-fit policy allowed activation.
    /// </summary>
    [Display(Name = "Activation Allowed")]
    public bool ActivationAllowed { get; init; }

    /// <summary>
    /// Gets a value indicating whether runtime execution is allowed.
    /// </summary>
    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    /// <summary>
    /// Gets the timestamp when the registry record was created or restored.
    /// </summary>
    [Display(Name = "Processed UTC")]
    public DateTimeOffset ProcessedUtc { get; init; }
}
