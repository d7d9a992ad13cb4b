/*
 * An immutable record for one onboarding checklist entry, holding its step number, title, the
 * check a person performs, a route and a status text.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HumanOnboardingChecklistItem
{
    [Display(Name = "Step")]
    public int Step { get; init; }

    [Display(Name = "Title")]
    public string Title { get; init; } = string.Empty;

    [Display(Name = "Human Check")]
    public string HumanCheck { get; init; } = string.Empty;

    [Display(Name = "Route")]
    public string Route { get; init; } = string.Empty;

    [Display(Name = "Status")]
    public string Status { get; init; } = string.Empty;
}
