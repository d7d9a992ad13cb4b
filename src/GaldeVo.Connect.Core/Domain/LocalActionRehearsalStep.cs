using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// One step of a rehearsal, told in plain words.
/// </summary>
public sealed record LocalActionRehearsalStep
{
    [Display(Name = "Title")]
    public string Title { get; init; } = string.Empty;

    [Display(Name = "Description")]
    public string Description { get; init; } = string.Empty;
}
