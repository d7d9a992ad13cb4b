/*
 * Immutable release summary whose phase, version and name default to fixed literals, while the
 * generation time is left to the caller.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HumanMemoryNavigatorReleaseSummary
{
    [Display(Name = "Release Phase")]
    public string ReleasePhase { get; init; } = "Phase 2.37";

    [Display(Name = "Desktop Release Version")]
    public string DesktopReleaseVersion { get; init; } = "0.2.33.0";

    [Display(Name = "Website Release Version")]
    public string WebsiteReleaseVersion { get; init; } = "1.5.56";

    [Display(Name = "Release Name")]
    public string ReleaseName { get; init; } = "Human Memory Navigator and Evidence Search Console";

    /// <summary>
    /// With no initializer this holds default(DateTimeOffset) unless a caller sets it.
    /// </summary>
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }
}
