using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Represents a sanitized, exportable summary of a preview request.
/// </summary>
public sealed record ShareableRequestExplanation
{
    /// <summary>
    /// Explanation identifier.
    /// </summary>
    [Display(Name = "Explanation")]
    public string ExplanationId { get; init; } = string.Empty;

    /// <summary>
    /// Request identifier.
    /// </summary>
    [Display(Name = "Request")]
    public string RequestId { get; init; } = string.Empty;

    /// <summary>
    /// Scenario key.
    /// </summary>
    [Display(Name = "Scenario Key")]
    public string ScenarioKey { get; init; } = string.Empty;

    /// <summary>
    /// The sanitized explanation text.
    /// </summary>
    [Display(Name = "Explanation Text")]
    public string ExplanationText { get; init; } = string.Empty;

    /// <summary>
    /// Copy safety status.
    /// </summary>
    [Display(Name = "Copy Safety Status")]
    public string CopySafetyStatus { get; init; } = "Safe public copy; no live-runtime claim.";

    /// <summary>
    /// Generated timestamp.
    /// </summary>
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    /// <summary>
    /// Safety boundary phrase describing runtime effects.
    /// </summary>
    [Display(Name = "Runtime Effect")]
    public string RuntimeEffect { get; init; } = "None. Preview request only.";
}
