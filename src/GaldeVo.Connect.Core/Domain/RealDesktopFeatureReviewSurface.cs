using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// One surface that must be reviewed in the real Windows desktop app.
/// </summary>
public sealed record RealDesktopFeatureReviewSurface
{
    /// <summary>
    /// Gets surface identifier.
    /// </summary>
    [Display(Name = "Surface")]
    public string SurfaceId { get; init; } = string.Empty;

    /// <summary>
    /// Gets display name.
    /// </summary>
    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    /// <summary>
    /// Gets route key.
    /// </summary>
    [Display(Name = "Route Key")]
    public string RouteKey { get; init; } = string.Empty;

    /// <summary>
    /// Gets page or surface.
    /// </summary>
    [Display(Name = "Page Or Surface")]
    public string PageOrSurface { get; init; } = string.Empty;

    /// <summary>
    /// Gets screenshot file name.
    /// </summary>
    [Display(Name = "Screenshot File Name")]
    public string ScreenshotFileName { get; init; } = string.Empty;

    /// <summary>
    /// Gets expected local-only behavior.
    /// </summary>
    [Display(Name = "Expected Local Only Behavior")]
    public string ExpectedLocalOnlyBehavior { get; init; } = string.Empty;

    /// <summary>
    /// Gets required observation fields.
    /// </summary>
    [Display(Name = "Required Observation Fields")]
    public IReadOnlyList<string> RequiredObservationFields { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Gets acceptance criteria.
    /// </summary>
    [Display(Name = "Acceptance Criteria")]
    public string AcceptanceCriteria { get; init; } = string.Empty;

    /// <summary>
    /// Gets severity if missing.
    /// </summary>
    [Display(Name = "Severity If Missing")]
    public string SeverityIfMissing { get; init; } = "high";
}
