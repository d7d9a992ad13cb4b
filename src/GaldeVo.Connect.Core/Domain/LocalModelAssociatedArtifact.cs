using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// A file stored beside a model's primary artifact (for example a tokenizer), with its role and hash.
/// </summary>
public sealed record LocalModelAssociatedArtifact
{
    [Display(Name = "File Name")]
    public string FileName { get; init; } = string.Empty;

    [Display(Name = "Role")]
    public string Role { get; init; } = string.Empty;

    [Display(Name = "Stored Relative Path")]
    public string StoredRelativePath { get; init; } = string.Empty;

    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    [Display(Name = "Size Bytes")]
    public long SizeBytes { get; init; }
}
