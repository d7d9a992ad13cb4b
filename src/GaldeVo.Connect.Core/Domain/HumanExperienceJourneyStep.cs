namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

/// <summary>
/// SOLUTION OVERVIEW: Records a single numbered step of the human journey in plain language, with its expected time,
/// its outcome, and the route that owns it.
/// Defaults: Every text field starts as an empty string.
/// </summary>
public sealed record HumanExperienceJourneyStep
{
    /// <summary>Step number.</summary>
    [Display(Name = "Step")]
    public int Step { get; init; }

    /// <summary>Step title.</summary>
    [Display(Name = "Title")]
    public string Title { get; init; } = string.Empty;

    /// <summary>Expected time.</summary>
    [Display(Name = "Estimated Time")]
    public string EstimatedTime { get; init; } = string.Empty;

    /// <summary>Step outcome.</summary>
    [Display(Name = "Outcome")]
    public string Outcome { get; init; } = string.Empty;

    /// <summary>Route that owns the step.</summary>
    [Display(Name = "Route")]
    public string Route { get; init; } = string.Empty;
}
