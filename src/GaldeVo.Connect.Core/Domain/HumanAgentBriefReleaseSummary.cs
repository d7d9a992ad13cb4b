/*
 * Immutable record that names a release by phase, desktop and website version strings, and release
 * name, each preset with a default string that callers can replace through init. GeneratedUtc has
 * no default and stays default(DateTimeOffset) unless it is set.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HumanAgentBriefReleaseSummary
{
    [Display(Name = "Release Phase")]
    public string ReleasePhase { get; init; } = "Phase 2.39";

    [Display(Name = "Desktop Release Version")]
    public string DesktopReleaseVersion { get; init; } = "0.2.35.0";

    [Display(Name = "Website Release Version")]
    public string WebsiteReleaseVersion { get; init; } = "1.5.58";

    [Display(Name = "Release Name")]
    public string ReleaseName { get; init; } = "Human Agent Brief Composer and Review Packet Builder";

    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }
}
