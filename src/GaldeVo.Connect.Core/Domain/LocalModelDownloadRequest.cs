/*
 * An immutable description of one local model file to download: where it comes from, its expected
 * SHA-256 and size, its license and revision, the CPU, memory, disk and GPU it needs, and whether
 * the user approved it. The Display attributes supply readable labels for each property.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// As a record with init-only properties, it compares by value and cannot change after
/// construction. Unset strings default to empty, never null.
/// </summary>
public sealed record LocalModelDownloadRequest
{
    [Display(Name = "Catalog Entry ID")]
    public string CatalogEntryId { get; init; } = string.Empty;
    [Display(Name = "Source URI")]
    public string SourceUri { get; init; } = string.Empty;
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
    /// <summary>
    /// The byte counts and thread count default to zero, and nothing here checks their ranges.
    /// </summary>
    [Display(Name = "Required Memory Bytes")]
    public long RequiredMemoryBytes { get; init; }
    [Display(Name = "Required Disk Bytes")]
    public long RequiredDiskBytes { get; init; }
    [Display(Name = "Required GPU Memory Bytes")]
    public long RequiredGpuMemoryBytes { get; init; }
    /// <summary>
    /// Both flags default to false, so a request built without setting them records no approval.
    /// </summary>
    [Display(Name = "User Approved Download")]
    public bool UserApprovedDownload { get; init; }
    [Display(Name = "Local Use Allowed")]
    public bool LocalUseAllowed { get; init; }
}
