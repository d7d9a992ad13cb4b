/*
 * Immutable report of one local model verification: the artifact's identity (name, format, hash,
 * license, revision), the hardware it needs beside what the local machine offers, whether runtime
 * execution is allowed, and text findings. Display names label each value for presentation. Unset
 * strings default to empty, and Findings defaults to an empty list rather than null.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelVerificationResult
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Outcome")]
    public LocalModelVerificationOutcome Outcome { get; init; }

    /// <summary>
    /// This value is derived, not stored. It is true only when Outcome equals Verified, so changing
    /// Outcome is the only way to change it.
    /// </summary>
    [Display(Name = "Is Verified")]
    public bool IsVerified => Outcome == LocalModelVerificationOutcome.Verified;

    /// <summary>
    /// Defaults to a new instance, so readers need no null check unless a caller sets it to null
    /// explicitly.
    /// </summary>
    [Display(Name = "Boundary")]
    public LocalModelVerificationBoundary Boundary { get; init; } = new();

    [Display(Name = "Artifact Name")]
    public string ArtifactName { get; init; } = string.Empty;

    [Display(Name = "Format")]
    public LocalModelArtifactFormat Format { get; init; }

    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    [Display(Name = "License ID")]
    public string LicenseId { get; init; } = string.Empty;

    [Display(Name = "Revision")]
    public string Revision { get; init; } = string.Empty;

    [Display(Name = "Hardware Fit")]
    public string HardwareFit { get; init; } = string.Empty;

    [Display(Name = "Required CPU Threads")]
    public int RequiredCpuThreads { get; init; }

    /// <summary>
    /// Required and local sizes are raw byte counts held as long, so values past 2 GiB fit. CPU
    /// threads are a plain int count.
    /// </summary>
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

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
