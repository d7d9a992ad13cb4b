/*
 * Holds the data produced when a single file inside a memory profile is read.
 * SolveliaMemoryProfileFileEntry describes the file and its editing flags.
 * SolveliaMemoryProfileFileReadResult wraps that entry together with the owning profile, the text
 * that was read, an outcome and findings. Both are immutable records with init-only properties
 * labelled through Display attributes.
 */
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

public sealed record SolveliaMemoryProfileFileEntry
{
    [Display(Name = "Profile ID")]
    public string ProfileId { get; init; } = string.Empty;

    [Display(Name = "Relative Path")]
    public string RelativePath { get; init; } = string.Empty;

    [Display(Name = "File Name")]
    public string FileName { get; init; } = string.Empty;

    [Display(Name = "Extension")]
    public string Extension { get; init; } = string.Empty;

    [Display(Name = "Size Bytes")]
    public long SizeBytes { get; init; }

    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    [Display(Name = "Required Status")]
    public string RequiredStatus { get; init; } = string.Empty;

    [Display(Name = "Protected Anchor")]
    public bool ProtectedAnchor { get; init; }

    [Display(Name = "Edit Allowed")]
    public bool EditAllowed { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}

public sealed record SolveliaMemoryProfileFileReadResult
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    /// <summary>
    /// Starts at Blocked, so a result created without an explicit outcome reports a block rather
    /// than a success.
    /// </summary>
    [Display(Name = "Outcome")]
    public SolveliaMemoryPackageOutcome Outcome { get; init; } = SolveliaMemoryPackageOutcome.Blocked;

    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;

    /// <summary>
    /// Profile and File stay null unless they are set, and Content stays empty, so an empty Content
    /// alone cannot tell a blocked read apart from an empty file.
    /// </summary>
    [Display(Name = "Profile")]
    public SolveliaMemoryProfileEntry? Profile { get; init; }

    [Display(Name = "File")]
    public SolveliaMemoryProfileFileEntry? File { get; init; }

    [Display(Name = "Content")]
    public string Content { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to false when it is not set, like ProtectedAnchor and EditAllowed on the file
    /// entry.
    /// </summary>
    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
