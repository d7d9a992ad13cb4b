/*
 * Two immutable records hold an evidence check and an active file, with Display attributes giving
 * each property a readable label.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Strings default to empty rather than null, so unset values read as blank, and Found stays false
/// until set.
/// </summary>
public sealed record SolveliaAgentFileHandoffEvidenceCheck
{
    [Display(Name = "Key")]
    public string Key { get; init; } = string.Empty;

    [Display(Name = "Label")]
    public string Label { get; init; } = string.Empty;

    [Display(Name = "Path")]
    public string Path { get; init; } = string.Empty;

    [Display(Name = "Found")]
    public bool Found { get; init; }

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = string.Empty;

    [Display(Name = "Status")]
    public string Status { get; init; } = string.Empty;
}

public sealed record SolveliaAgentFileHandoffActiveFile
{
    [Display(Name = "Bucket")]
    public string Bucket { get; init; } = string.Empty;

    [Display(Name = "File Name")]
    public string FileName { get; init; } = string.Empty;

    [Display(Name = "Relative Path")]
    public string RelativePath { get; init; } = string.Empty;

    /// <summary>
    /// A long holds sizes beyond about 2 GB, and the value defaults to zero when unset.
    /// </summary>
    [Display(Name = "Size Bytes")]
    public long SizeBytes { get; init; }
}
