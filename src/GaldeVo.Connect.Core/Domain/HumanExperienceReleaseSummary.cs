/*
 * Immutable record of release labels, each property carrying a Display name for UI labelling; the
 * string properties default to fixed values that callers can override only at initialization.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HumanExperienceReleaseSummary
{
    [Display(Name = "Release Phase")]
    public string ReleasePhase { get; init; } = "Phase 2.27";

    [Display(Name = "Desktop Release Version")]
    public string DesktopReleaseVersion { get; init; } = "0.2.24";

    [Display(Name = "Website Release Version")]
    public string WebsiteReleaseVersion { get; init; } = "1.5.47";

    [Display(Name = "Release Name")]
    public string ReleaseName { get; init; } = "Human Experience UX Navigation Upgrade";

    /// <summary>
    /// With no initializer, this stays default(DateTimeOffset) unless a caller sets it when
    /// constructing the record.
    /// </summary>
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }
}
