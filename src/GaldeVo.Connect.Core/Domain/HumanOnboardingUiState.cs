/*
 * Immutable description of one onboarding UI state, held entirely as strings; every property
 * defaults to empty, so an instance built without initializers contains no nulls.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HumanOnboardingUiState
{
    [Display(Name = "State Key")]
    public string StateKey { get; init; } = string.Empty;

    [Display(Name = "Title")]
    public string Title { get; init; } = string.Empty;

    /// <summary>
    /// Free-form text rather than an enum, so any kind value is accepted without validation.
    /// </summary>
    [Display(Name = "State Kind")]
    public string StateKind { get; init; } = string.Empty;

    [Display(Name = "Human Meaning")]
    public string HumanMeaning { get; init; } = string.Empty;

    [Display(Name = "Trigger Surface")]
    public string TriggerSurface { get; init; } = string.Empty;

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = string.Empty;
}
