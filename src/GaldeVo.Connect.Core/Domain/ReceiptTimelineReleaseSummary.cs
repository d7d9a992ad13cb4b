/*
 * Immutable record that describes a release by phase, desktop and website versions and a name,
 * each with a fixed default that init can replace, and with Display labels.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record ReceiptTimelineReleaseSummary
{
    [Display(Name = "Release Phase")]
    public string ReleasePhase { get; init; } = "Phase 2.31";

    [Display(Name = "Desktop Release Version")]
    public string DesktopReleaseVersion { get; init; } = "0.2.27.0";

    [Display(Name = "Website Release Version")]
    public string WebsiteReleaseVersion { get; init; } = "1.5.50";

    [Display(Name = "Release Name")]
    public string ReleaseName { get; init; } = "Receipt Timeline and Session Replay Explainer";

    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }
}
