using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Represents evidence attached to a payload or generation.
/// </summary>
public sealed class EvidenceReference
{
    /// <summary>
    /// Gets the evidence source.
    /// </summary>
    [Display(Name = "Source")]
    public string Source { get; init; } = string.Empty;

    /// <summary>
    /// Gets the evidence path or stable reference.
    /// </summary>
    [Display(Name = "Path")]
    public string Path { get; init; } = string.Empty;

    /// <summary>
    /// Gets optional SHA256 content hash.
    /// </summary>
    [Display(Name = "Sha256")]
    public string? Sha256 { get; init; }

    /// <summary>
    /// Gets optional byte span.
    /// </summary>
    [Display(Name = "Span")]
    public string? Span { get; init; }

    /// <summary>
    /// Gets optional short note.
    /// </summary>
    [Display(Name = "Note")]
    public string? Note { get; init; }
}
