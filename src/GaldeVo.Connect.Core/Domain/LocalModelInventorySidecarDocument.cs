/*
 * Holds a model file's hash, revision, format, size and source type, with the same
 * required-versus-local hardware figures as the stage manifest plus a list of fit findings. It is
 * a plain init-only record with no logic.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelInventorySidecarDocument
{
    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    [Display(Name = "Revision")]
    public string Revision { get; init; } = string.Empty;

    [Display(Name = "Hardware Fit")]
    public string HardwareFit { get; init; } = string.Empty;

    [Display(Name = "Hardware Fit Findings")]
    public IReadOnlyList<string> HardwareFitFindings { get; init; } = Array.Empty<string>();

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

    [Display(Name = "Format")]
    public string Format { get; init; } = string.Empty;

    [Display(Name = "Source Type")]
    public string SourceType { get; init; } = "direct-artifact-download";

    [Display(Name = "Size Bytes")]
    public long SizeBytes { get; init; }
}
