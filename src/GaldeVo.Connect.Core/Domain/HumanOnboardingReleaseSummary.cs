/*
 * An immutable record describing a release, with its phase, desktop and website version strings,
 * and release name prefilled with fixed defaults that an initializer can override.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HumanOnboardingReleaseSummary
{
    [Display(Name = "Release Phase")]
    public string ReleasePhase { get; init; } = "Phase 2.28";

    [Display(Name = "Desktop Release Version")]
    public string DesktopReleaseVersion { get; init; } = "0.2.24.0";

    [Display(Name = "Website Release Version")]
    public string WebsiteReleaseVersion { get; init; } = "1.5.47";

    [Display(Name = "Release Name")]
    public string ReleaseName { get; init; } =
        "Human Onboarding and Use-Case Wizard";

    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }
}
