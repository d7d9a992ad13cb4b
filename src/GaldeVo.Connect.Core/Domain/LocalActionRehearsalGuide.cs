/*
 * Immutable record holding the content of a local action rehearsal guide: a release summary, a
 * purpose text, steps, sample plans, red-label refusal examples, a receipt explanation and
 * non-claims, each labelled through its Display attribute.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

public sealed record LocalActionRehearsalGuide
{
    [Display(Name = "Release Summary")]
    public LocalActionRehearsalReleaseSummary ReleaseSummary { get; init; } = new();

    [Display(Name = "Plain Language Purpose")]
    public string PlainLanguagePurpose { get; init; } = string.Empty;

    [Display(Name = "Rehearsal Steps")]
    public IReadOnlyList<LocalActionRehearsalStep> RehearsalSteps { get; init; } = [];

    [Display(Name = "Sample Plans")]
    public IReadOnlyList<LocalActionRehearsalPlan> SamplePlans { get; init; } = [];

    [Display(Name = "Red Label Refusals")]
    public IReadOnlyList<LocalActionRehearsalRefusalExample> RedLabelRefusals { get; init; } = [];

    [Display(Name = "Receipt Explanation")]
    public LocalActionReceiptExplanation ReceiptExplanation { get; init; } = new();

    [Display(Name = "Non Claims")]
    public IReadOnlyList<string> NonClaims { get; init; } = [];
}
