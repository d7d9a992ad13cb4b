/*
 * Holds one manually entered observation of a Real Desktop Feature Review screenshot as an
 * immutable record whose properties can only be set in object initializers, with Display
 * attributes giving readable labels to any code that reads DataAnnotations metadata.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Manual observation seed row for one actual Real Desktop Feature Review screenshot.
///
/// This record does not create screenshots, validate screenshots, prove MSIX install, prove runtime behavior,
/// prove Local-only behavior, or authorize release.
/// </summary>
public sealed record RealDesktopFeatureReviewScreenshotObservation
{
    /// <summary>
    /// Strings default to empty rather than null, so a row built without a value still reads as a
    /// blank field; nothing here checks that keys, paths or hashes are filled in or well formed.
    /// </summary>
    [Display(Name = "Page Key")]
    public string PageKey { get; init; } = string.Empty;

    [Display(Name = "Page Name")]
    public string PageName { get; init; } = string.Empty;

    [Display(Name = "Screenshot Path")]
    public string ScreenshotPath { get; init; } = string.Empty;

    [Display(Name = "Screenshot File Name")]
    public string ScreenshotFilename { get; init; } = string.Empty;

    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    /// <summary>
    /// UtcObserved and ObservedUtc are separate properties; an unset one holds
    /// default(DateTimeOffset), midnight of 0001-01-01 at offset zero, and setting one leaves the
    /// other unchanged.
    /// </summary>
    [Display(Name = "UTC Observed")]
    public DateTimeOffset UtcObserved { get; init; }

    [Display(Name = "Observed UTC")]
    public DateTimeOffset ObservedUtc { get; init; }

    [Display(Name = "App Version")]
    public string AppVersion { get; init; } = string.Empty;

    [Display(Name = "Host OS")]
    public string HostOs { get; init; } = string.Empty;

    [Display(Name = "Display Scale")]
    public string DisplayScale { get; init; } = string.Empty;

    [Display(Name = "Launch Mode")]
    public string LaunchMode { get; init; } = string.Empty;

    [Display(Name = "Expected Local Only Behavior")]
    public string ExpectedLocalOnlyBehavior { get; init; } = string.Empty;

    [Display(Name = "Actual Observed Behavior")]
    public string ActualObservedBehavior { get; init; } = string.Empty;

    [Display(Name = "Accessibility Notes")]
    public string AccessibilityNotes { get; init; } = string.Empty;

    [Display(Name = "Accessibility Readability Notes")]
    public string AccessibilityReadabilityNotes { get; init; } = string.Empty;

    [Display(Name = "Copy Clarity Notes")]
    public string CopyClarityNotes { get; init; } = string.Empty;

    [Display(Name = "Boundary Notes")]
    public string BoundaryNotes { get; init; } = string.Empty;

    [Display(Name = "Boundary No Overclaim Notes")]
    public string BoundaryNoOverclaimNotes { get; init; } = string.Empty;

    /// <summary>
    /// Severity is the only string starting non-empty, so a row whose severity was never assigned
    /// reads "pending".
    /// </summary>
    [Display(Name = "Severity")]
    public string Severity { get; init; } = "pending";

    /// <summary>
    /// These four flags all default to false and are stored independently, so nothing in the record
    /// keeps IsNotPlaceholder and IsPlaceholderImage consistent with each other.
    /// </summary>
    [Display(Name = "Is Actual Screenshot")]
    public bool IsActualScreenshot { get; init; }

    [Display(Name = "Is Not Placeholder")]
    public bool IsNotPlaceholder { get; init; }

    [Display(Name = "Is Real WinUI Screenshot")]
    public bool IsRealWinUiScreenshot { get; init; }

    [Display(Name = "Is Placeholder Image")]
    public bool IsPlaceholderImage { get; init; }
}
