/*
 * Immutable record holding one candidate file's name, path, extension, size, SHA-256 text,
 * readiness flag and findings, with each property settable only at initialization and labelled
 * through Display attributes.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record SolveliaMemoryPackageCandidate
{
    [Display(Name ="Name")]
    public string Name { get; init; } = string.Empty;

    [Display(Name ="Relative Path")]
    public string RelativePath { get; init; } = string.Empty;

    [Display(Name ="Extension")]
    public string Extension { get; init; } = string.Empty;

    [Display(Name ="Size Bytes")]
    public long SizeBytes { get; init; }

    [Display(Name ="SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    [Display(Name ="Ready For Validation")]
    public bool ReadyForValidation { get; init; }

    /// <summary>
    /// Defaults to an empty list rather than null, so callers can enumerate it without a null
    /// check.
    /// </summary>
    [Display(Name ="Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}
