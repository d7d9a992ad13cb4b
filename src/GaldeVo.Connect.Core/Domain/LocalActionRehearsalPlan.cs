using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// A sample plan the owner can rehearse; rehearsing dispatches no desktop command.
/// </summary>
public sealed record LocalActionRehearsalPlan
{
    [Display(Name = "Title")]
    public string Title { get; init; } = string.Empty;

    [Display(Name = "Summary")]
    public string Summary { get; init; } = string.Empty;

    [Display(Name = "Actions")]
    public IReadOnlyList<string> Actions { get; init; } = [];
}
