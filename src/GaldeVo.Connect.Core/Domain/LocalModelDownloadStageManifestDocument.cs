/*
 * Holds the values recorded for one staged local model download: which catalog entry and source it
 * came from, the file's expected hash, size and format, its licence and revision, a hardware fit
 * result, and the model's CPU, memory, disk and GPU needs next to the local machine's figures. It
 * also carries when it was created and how many bytes are staged. It has no methods. Every
 * property is init-only, so a changed copy is made with a `with` expression, and equality is the
 * record's member-by-member comparison.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelDownloadStageManifestDocument
{
    [Display(Name = "Schema Version")]
    public string SchemaVersion { get; init; } = "galdevo.local-model-download-stage.v1";

    [Display(Name = "Catalog Entry ID")]
    public string CatalogEntryId { get; init; } = string.Empty;

    [Display(Name = "Source URI SHA 256")]
    public string SourceUriSha256 { get; init; } = string.Empty;

    [Display(Name = "File Name")]
    public string FileName { get; init; } = string.Empty;

    [Display(Name = "Format")]
    public string Format { get; init; } = string.Empty;

    [Display(Name = "Expected SHA 256")]
    public string ExpectedSha256 { get; init; } = string.Empty;

    [Display(Name = "Size Bytes")]
    public long SizeBytes { get; init; }

    [Display(Name = "License ID")]
    public string LicenseId { get; init; } = string.Empty;

    [Display(Name = "Revision")]
    public string Revision { get; init; } = string.Empty;

    [Display(Name = "Hardware Fit")]
    public string HardwareFit { get; init; } = string.Empty;

    [Display(Name = "Required CPU Threads")]
    public int RequiredCpuThreads { get; init; }

    [Display(Name = "Required Memory Bytes")]
    public long RequiredMemoryBytes { get; init; }

    /// <summary>
    /// The Required and Local properties pair up by resource, but nothing here compares them; any
    /// numeric property not set in an initializer stays zero.
    /// </summary>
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

    [Display(Name = "Created UTC")]
    public DateTimeOffset CreatedUtc { get; init; }

    [Display(Name = "Bytes Staged")]
    public long BytesStaged { get; init; }
}
