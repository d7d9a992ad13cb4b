/*
 * Init-only record holding the release metadata for the evidence review console, with fixed
 * default phase, version and name strings and Display names for labelling.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HumanEvidenceReviewReleaseSummary
{
    [Display(Name = "Release Phase")]
    public string ReleasePhase { get; init; } = "Phase 2.33";

    [Display(Name = "Desktop Release Version")]
    public string DesktopReleaseVersion { get; init; } = "0.2.29.0";

    [Display(Name = "Website Release Version")]
    public string WebsiteReleaseVersion { get; init; } = "1.5.52";

    [Display(Name = "Release Name")]
    public string ReleaseName { get; init; } = "Human Evidence Review Console";

    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }
}
