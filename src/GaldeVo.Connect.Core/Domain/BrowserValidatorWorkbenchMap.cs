using System;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Summarizes the release that introduced the browser validator workbench.
/// </summary>
public sealed record BrowserValidatorWorkbenchReleaseSummary
{
    /// <summary>
    /// Gets the release Phase.
    /// </summary>
    [Display(Name = "Release Phase")]
    public string ReleasePhase { get; init; } = "Phase 2.45";

    /// <summary>
    /// Gets the desktop Release Version.
    /// </summary>
    [Display(Name = "Desktop Release Version")]
    public string DesktopReleaseVersion { get; init; } = "0.2.46.0";

    /// <summary>
    /// Gets the website Release Version.
    /// </summary>
    [Display(Name = "Website Release Version")]
    public string WebsiteReleaseVersion { get; init; } = "v1.5.64";

    /// <summary>
    /// Gets the release Name.
    /// </summary>
    [Display(Name = "Release Name")]
    public string ReleaseName { get; init; } = "Browser Validator Workbench and Manifest Example Library";

    /// <summary>
    /// Gets the generated Utc.
    /// </summary>
    [Display(Name = "Generated Utc")]
    public DateTimeOffset GeneratedUtc { get; init; }
}

/// <summary>
/// Describes one evidence-grade workbench feature in human terms.
/// </summary>
public sealed record BrowserValidatorWorkbenchFeature
{
    /// <summary>
    /// Gets the feature Name.
    /// </summary>
    [Display(Name = "Feature Name")]
    public string FeatureName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the human Benefit.
    /// </summary>
    [Display(Name = "Human Benefit")]
    public string HumanBenefit { get; init; } = string.Empty;

    /// <summary>
    /// Gets the local Boundary.
    /// </summary>
    [Display(Name = "Local Boundary")]
    public string LocalBoundary { get; init; } = string.Empty;
}
