/*
 * Immutable record of release metadata in which every property has a built-in default, so a bare
 * instance reports fixed phase, version and name values; Display attributes give each property a
 * readable label.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HumanFixItPlannerReleaseSummary
{
    [Display(Name = "Release Phase")]
    public string ReleasePhase { get; init; } = "Phase 2.34";

    [Display(Name = "Desktop Release Version")]
    public string DesktopReleaseVersion { get; init; } = "0.2.30.0";

    [Display(Name = "Website Release Version")]
    public string WebsiteReleaseVersion { get; init; } = "1.5.53";

    [Display(Name = "Release Name")]
    public string ReleaseName { get; init; } = "Human Fix-It Planner and Evidence Diff Console";

    /// <summary>
    /// The default is evaluated when each instance is constructed, so every new record gets its own
    /// creation time unless an initializer overrides it.
    /// </summary>
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; } = DateTimeOffset.UtcNow;
}
