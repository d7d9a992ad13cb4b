/*
 * Immutable record describing one reported issue, with each property given a readable label
 * through the Display attribute.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record RealScreenshotEvidenceImportIssue
{
    [Display(Name = "Issue")]
    public string IssueId { get; init; } = string.Empty;

    /// <summary>
    /// Unless set by an initializer, severity is "error" rather than empty.
    /// </summary>
    [Display(Name = "Severity")]
    public string Severity { get; init; } = "error";

    [Display(Name = "Field")]
    public string Field { get; init; } = string.Empty;

    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;

    [Display(Name = "Recommended Action")]
    public string RecommendedAction { get; init; } = string.Empty;
}
