namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

/// <summary>
/// SOLUTION OVERVIEW: Records a single product job in plain language. It names the job, its short answer, the route
/// that owns it, and the call to action shown to the reader.
/// Defaults: Every text field starts as an empty string.
/// </summary>
public sealed record HumanExperienceJob
{
    /// <summary>Human job.</summary>
    [Display(Name = "Job")]
    public string Job { get; init; } = string.Empty;

    /// <summary>Plain short answer.</summary>
    [Display(Name = "Plain Answer")]
    public string PlainAnswer { get; init; } = string.Empty;

    /// <summary>Route that owns the job.</summary>
    [Display(Name = "Route")]
    public string Route { get; init; } = string.Empty;

    /// <summary>Call to action shown for the job.</summary>
    [Display(Name = "Call To Action")]
    public string CallToAction { get; init; } = string.Empty;
}
