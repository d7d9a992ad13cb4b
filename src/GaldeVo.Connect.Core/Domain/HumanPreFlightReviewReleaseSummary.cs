using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Release summary for the human pre-flight review console.
/// </summary>
public sealed record HumanPreFlightReviewReleaseSummary
{
    /// <summary>
    /// Release phase.
    /// </summary>
    [Display(Name = "Release Phase")]
    public string ReleasePhase { get; init; } = "Phase 2.43";

    /// <summary>
    /// Desktop release version.
    /// </summary>
    [Display(Name = "Desktop Release Version")]
    public string DesktopReleaseVersion { get; init; } = "0.2.39.0";

    /// <summary>
    /// Website release version.
    /// </summary>
    [Display(Name = "Website Release Version")]
    public string WebsiteReleaseVersion { get; init; } = "v1.5.62";

    /// <summary>
    /// Release name.
    /// </summary>
    [Display(Name = "Release Name")]
    public string ReleaseName { get; init; } = "Human Pre-Flight Review and Dry-Run Return Console";

    /// <summary>
    /// Generated timestamp UTC.
    /// </summary>
    [Display(Name = "Generated Utc")]
    public DateTimeOffset GeneratedUtc { get; init; }
}
