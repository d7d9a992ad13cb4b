/*
 * Immutable record describing one screenshot of a page: the image file's location, its hash and
 * pixel size, the environment it was captured in, review notes, and flags about its status. Each
 * property carries a Display label.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// As a record with init-only properties, entries compare by value and are changed only by copying
/// with a with-expression.
/// </summary>
public sealed record RealScreenshotEvidenceIndexEntry
{
    [Display(Name = "Page Key")]
    public string PageKey { get; init; } = string.Empty;

    [Display(Name = "Page Name")]
    public string PageName { get; init; } = string.Empty;

    [Display(Name = "Route Or Page")]
    public string RouteOrPage { get; init; } = string.Empty;

    [Display(Name = "Screenshot Path")]
    public string ScreenshotPath { get; init; } = string.Empty;

    [Display(Name = "Screenshot File Name")]
    public string ScreenshotFileName { get; init; } = string.Empty;

    /// <summary>
    /// Held as text and empty until set; nothing here computes or checks it against the file.
    /// </summary>
    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    /// <summary>
    /// Width and Height default to 0 when not initialized, so zero cannot be told apart from an
    /// unset size.
    /// </summary>
    [Display(Name = "Width")]
    public int Width { get; init; }

    [Display(Name = "Height")]
    public int Height { get; init; }

    [Display(Name = "Display Scale")]
    public string DisplayScale { get; init; } = string.Empty;

    [Display(Name = "App Version")]
    public string AppVersion { get; init; } = string.Empty;

    [Display(Name = "Host OS")]
    public string HostOs { get; init; } = string.Empty;

    [Display(Name = "Launch Mode")]
    public string LaunchMode { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to default(DateTimeOffset) when not initialized, not to the current time.
    /// </summary>
    [Display(Name = "UTC Observed")]
    public DateTimeOffset UtcObserved { get; init; }

    [Display(Name = "Expected Local Only Behavior")]
    public string ExpectedLocalOnlyBehavior { get; init; } = string.Empty;

    [Display(Name = "Actual Observed Behavior")]
    public string ActualObservedBehavior { get; init; } = string.Empty;

    [Display(Name = "Accessibility Readability Notes")]
    public string AccessibilityReadabilityNotes { get; init; } = string.Empty;

    [Display(Name = "Copy Clarity Notes")]
    public string CopyClarityNotes { get; init; } = string.Empty;

    [Display(Name = "Boundary No Overclaim Notes")]
    public string BoundaryNoOverclaimNotes { get; init; } = string.Empty;

    /// <summary>
    /// Starts as "pending", whereas the import issue record's severity starts as "error".
    /// </summary>
    [Display(Name = "Issue Severity")]
    public string IssueSeverity { get; init; } = "pending";

    /// <summary>
    /// These three flags default to false, so each must be set explicitly to become true.
    /// </summary>
    [Display(Name = "Is Actual Screenshot")]
    public bool IsActualScreenshot { get; init; }

    [Display(Name = "Is Not Placeholder")]
    public bool IsNotPlaceholder { get; init; }

    [Display(Name = "Thumbnail Publishing Allowed")]
    public bool ThumbnailPublishingAllowed { get; init; }
}
