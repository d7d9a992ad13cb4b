/*
 * Immutable record holding one ledger source entry: its kind, label, relative path, required
 * status, SHA-256 text, character count, and included and compacted flags, each with a display
 * name.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

/// <summary>
/// As a sealed record, entries compare equal when every property value matches.
/// </summary>
public sealed record LocalChatEpisodicLedgerSourceRecord
{
    [Display(Name = "Kind")]
    public LocalChatPromptAssemblySourceKind Kind { get; init; }

    [Display(Name = "Label")]
    public string Label { get; init; } = string.Empty;

    [Display(Name = "Relative Path")]
    public string RelativePath { get; init; } = string.Empty;

    [Display(Name = "Required Status")]
    public string RequiredStatus { get; init; } = string.Empty;

    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    [Display(Name = "Character Count")]
    public int CharacterCount { get; init; }

    [Display(Name = "Included")]
    public bool Included { get; init; }

    [Display(Name = "Compacted")]
    public bool Compacted { get; init; }
}
