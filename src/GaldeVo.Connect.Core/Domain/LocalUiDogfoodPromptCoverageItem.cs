/*
 * Immutable record counting the prompts under one coverage kind and key, with the first and last
 * prompt ids; Summary combines these, and Display attributes supply readable labels.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalUiDogfoodPromptCoverageItem
{
    [Display(Name = "Coverage Kind")]
    public string CoverageKind { get; init; } = string.Empty;

    [Display(Name = "Coverage Key")]
    public string CoverageKey { get; init; } = string.Empty;

    [Display(Name = "Coverage Name")]
    public string CoverageName { get; init; } = string.Empty;

    [Display(Name = "Prompt Count")]
    public int PromptCount { get; init; }

    [Display(Name = "First Prompt Id")]
    public string FirstPromptId { get; init; } = string.Empty;

    [Display(Name = "Last Prompt Id")]
    public string LastPromptId { get; init; } = string.Empty;

    /// <summary>
    /// The count uses invariant culture, so its digits don't change with the current culture; for
    /// example, CoverageName "Tools", 3, "P1", "P3" gives "Tools: 3 prompts, P1 through P3", and
    /// the text stays "prompts" even for a count of one.
    /// </summary>
    [Display(Name = "Summary")]
    public string Summary =>
        $"{CoverageName}: {PromptCount.ToString(CultureInfo.InvariantCulture)} prompts, {FirstPromptId} through {LastPromptId}";
}
