/*
 * Plain mutable data shapes for picking a screen point on a captured screenshot and for checking
 * which window is in front. A selection points back to its capture through CaptureId. The
 * decision's expected and active foreground titles match the fields of the same names on the
 * selection and the capture. No checks run here; timestamps are kept as strings.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed class OperatorVisualTargetSelectorCapture
{
    [Display(Name = "Capture")]
    public string CaptureId { get; set; } = string.Empty;

    [Display(Name = "Screenshot Path")]
    public string ScreenshotPath { get; set; } = string.Empty;

    [Display(Name = "Screenshot Sha 256")]
    public string ScreenshotSha256 { get; set; } = string.Empty;

    [Display(Name = "Thumbnail Path")]
    public string ThumbnailPath { get; set; } = string.Empty;

    [Display(Name = "Thumbnail Sha 256")]
    public string ThumbnailSha256 { get; set; } = string.Empty;

    [Display(Name = "Width")]
    public int Width { get; set; }

    [Display(Name = "Height")]
    public int Height { get; set; }

    /// <summary>
    /// Nullable, so a capture can leave the scale unset; no conversion between pixel and scaled
    /// coordinates happens here.
    /// </summary>
    [Display(Name = "Display Scale")]
    public double? DisplayScale { get; set; }

    [Display(Name = "Active Foreground Title")]
    public string? ActiveForegroundTitle { get; set; }

    /// <summary>
    /// A string rather than a DateTimeOffset, so no UTC or format rule is enforced on this value.
    /// </summary>
    [Display(Name = "Generated Utc")]
    public string GeneratedUtc { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to true, so a capture needs review unless something clears the flag.
    /// </summary>
    [Display(Name = "Operator Review Required")]
    public bool OperatorReviewRequired { get; set; } = true;
}

public sealed class OperatorCoordinateSelection
{
    [Display(Name = "Capture")]
    public string CaptureId { get; set; } = string.Empty;

    /// <summary>
    /// Plain integers with no check against the capture's Width and Height in this class.
    /// </summary>
    [Display(Name = "X")]
    public int X { get; set; }

    [Display(Name = "Y")]
    public int Y { get; set; }

    [Display(Name = "Reason")]
    public string Reason { get; set; } = string.Empty;

    [Display(Name = "Expected Foreground Title Contains")]
    public string? ExpectedForegroundTitleContains { get; set; }
}

/// <summary>
/// Ok and Supported are separate flags that this class never ties together, so each must be set on
/// its own.
/// </summary>
public sealed class ForegroundWindowGuardDecision
{
    [Display(Name = "Ok")]
    public bool Ok { get; set; }

    [Display(Name = "Expected Foreground Title Contains")]
    public string? ExpectedForegroundTitleContains { get; set; }

    [Display(Name = "Active Foreground Title")]
    public string? ActiveForegroundTitle { get; set; }

    [Display(Name = "Supported")]
    public bool Supported { get; set; }

    [Display(Name = "Generated Utc")]
    public string GeneratedUtc { get; set; } = string.Empty;

    [Display(Name = "Message")]
    public string Message { get; set; } = string.Empty;
}
