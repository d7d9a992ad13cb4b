/*
 * An immutable record for one onboarding use case, pairing a question a person might ask with a
 * plain answer, the route it is required for and a risk label.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HumanOnboardingUseCase
{
    [Display(Name = "Use Case Key")]
    public string UseCaseKey { get; init; } = string.Empty;

    [Display(Name = "Title")]
    public string Title { get; init; } = string.Empty;

    [Display(Name = "Human Question")]
    public string HumanQuestion { get; init; } = string.Empty;

    [Display(Name = "Plain Answer")]
    public string PlainAnswer { get; init; } = string.Empty;

    [Display(Name = "Required For Route")]
    public string RequiredForRoute { get; init; } = string.Empty;

    [Display(Name = "Risk Label")]
    public string RiskLabel { get; init; } = string.Empty;
}
