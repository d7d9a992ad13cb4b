using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Unlike the checklist release summary, nothing here is required: strings default to empty and
/// GeneratedUtc to default.
/// </summary>
public sealed record LocalActionRehearsalReleaseSummary
{
    [Display(Name = "Release Phase")]
    public string ReleasePhase { get; init; } = string.Empty;

    [Display(Name = "Desktop Release Version")]
    public string DesktopReleaseVersion { get; init; } = string.Empty;

    [Display(Name = "Release Name")]
    public string ReleaseName { get; init; } = string.Empty;

    [Display(Name = "Generated Utc")]
    public DateTimeOffset GeneratedUtc { get; init; }
}
