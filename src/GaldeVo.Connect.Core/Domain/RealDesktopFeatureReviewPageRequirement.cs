/*
 * Immutable record for one page the desktop feature review must cover: its key and name, the route
 * or page to open, the screenshot file name expected for it, the review goal, and the local-only
 * behavior it should show; every string starts empty.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record RealDesktopFeatureReviewPageRequirement
{
    [Display(Name = "Page Key")]
    public string PageKey { get; init; } = string.Empty;

    [Display(Name = "Page Name")]
    public string PageName { get; init; } = string.Empty;

    [Display(Name = "Route Or Page")]
    public string RouteOrPage { get; init; } = string.Empty;

    [Display(Name = "Expected Screenshot File Name")]
    public string ExpectedScreenshotFilename { get; init; } = string.Empty;

    [Display(Name = "Review Goal")]
    public string ReviewGoal { get; init; } = string.Empty;

    [Display(Name = "Expected Local Only Behavior")]
    public string ExpectedLocalOnlyBehavior { get; init; } = string.Empty;
}
