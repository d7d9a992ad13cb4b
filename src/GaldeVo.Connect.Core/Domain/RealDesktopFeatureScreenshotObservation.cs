/*
 * Immutable record holding one screenshot observation of a desktop page; properties are init-only,
 * labelled by Display attributes, and string properties default to empty rather than null.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record RealDesktopFeatureScreenshotObservation
{
    [Display(Name = "Page Key")]
    public string PageKey { get; init; } = string.Empty;

    [Display(Name = "Page Name")]
    public string PageName { get; init; } = string.Empty;

    [Display(Name = "Screenshot File Name")]
    public string ScreenshotFilename { get; init; } = string.Empty;

    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    /// <summary>
    /// Left unset, this holds default(DateTimeOffset), not the current time.
    /// </summary>
    [Display(Name = "UTC Observed")]
    public DateTimeOffset UtcObserved { get; init; }

    [Display(Name = "Is Real WinUI Screenshot")]
    public bool IsRealWinUiScreenshot { get; init; }

    [Display(Name = "Is Placeholder Image")]
    public bool IsPlaceholderImage { get; init; }
}
