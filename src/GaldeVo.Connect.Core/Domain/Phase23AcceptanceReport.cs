using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Phase 2.3 acceptance checklist.
/// </summary>
public sealed record Phase23AcceptanceReport
{
    /// <summary>
    /// Gets generated UTC timestamp.
    /// </summary>
    [Display(Name = "Generated Utc")]
    public DateTimeOffset GeneratedUtc { get; init; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Gets markdown content.
    /// </summary>
    [Display(Name = "Markdown")]
    public string Markdown { get; init; } = string.Empty;
}
