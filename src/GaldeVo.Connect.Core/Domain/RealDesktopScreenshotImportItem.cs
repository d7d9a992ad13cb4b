/*
 * An immutable record that carries one screenshot import entry: page identity, screenshot and
 * thumbnail paths, declared versus computed hash and dimensions, environment details, review
 * notes, errors and a pass flag. It holds values only and computes none of them.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// As a sealed record with init-only properties, it gets value-based equality, and changed copies
/// are made with with-expressions.
/// </summary>
public sealed record RealDesktopScreenshotImportItem
{
    /// <summary>
    /// Each Display attribute only supplies a readable label for its property; none of them
    /// validates the value.
    /// </summary>
    [Display(Name = "Page Key")]
    public string PageKey { get; init; } = string.Empty;
    [Display(Name = "Page Name")]
    public string PageName { get; init; } = string.Empty;
    [Display(Name = "Route Or Page")]
    public string RouteOrPage { get; init; } = string.Empty;
    [Display(Name = "Redacted Screenshot Path")]
    public string RedactedScreenshotPath { get; init; } = string.Empty;
    /// <summary>
    /// This flag is stored as given and is not derived from RedactedScreenshotPath here.
    /// </summary>
    [Display(Name = "Screenshot Path Safe")]
    public bool ScreenshotPathSafe { get; init; }
    [Display(Name = "File Exists")]
    public bool FileExists { get; init; }
    [Display(Name = "Declared SHA 256")]
    public string DeclaredSha256 { get; init; } = string.Empty;
    [Display(Name = "Computed SHA 256")]
    public string ComputedSha256 { get; init; } = string.Empty;
    /// <summary>
    /// HashMatches is set independently of DeclaredSha256 and ComputedSha256, so the code building
    /// this record must keep them consistent.
    /// </summary>
    [Display(Name = "Hash Matches")]
    public bool HashMatches { get; init; }
    [Display(Name = "Declared Width")]
    public int DeclaredWidth { get; init; }
    [Display(Name = "Declared Height")]
    public int DeclaredHeight { get; init; }
    [Display(Name = "Computed Width")]
    public int ComputedWidth { get; init; }
    [Display(Name = "Computed Height")]
    public int ComputedHeight { get; init; }
    /// <summary>
    /// DimensionsMatch is likewise not computed from the four sizes, which all default to 0 when
    /// unset.
    /// </summary>
    [Display(Name = "Dimensions Match")]
    public bool DimensionsMatch { get; init; }
    [Display(Name = "Display Scale")]
    public string DisplayScale { get; init; } = string.Empty;
    [Display(Name = "App Version")]
    public string AppVersion { get; init; } = string.Empty;
    [Display(Name = "Host OS")]
    public string HostOs { get; init; } = string.Empty;
    [Display(Name = "Launch Mode")]
    public string LaunchMode { get; init; } = string.Empty;
    /// <summary>
    /// Left unset, this holds default(DateTimeOffset), the same as DateTimeOffset.MinValue.
    /// </summary>
    [Display(Name = "Observed UTC")]
    public DateTimeOffset ObservedUtc { get; init; }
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
    [Display(Name = "Issue Severity")]
    public string IssueSeverity { get; init; } = string.Empty;
    [Display(Name = "Is Real WinUI Screenshot")]
    public bool IsRealWinUiScreenshot { get; init; }
    [Display(Name = "Is Placeholder Image")]
    public bool IsPlaceholderImage { get; init; }
    [Display(Name = "Redacted Thumbnail Path")]
    public string RedactedThumbnailPath { get; init; } = string.Empty;
    [Display(Name = "Thumbnail Metadata Eligible")]
    public bool ThumbnailMetadataEligible { get; init; }
    /// <summary>
    /// Defaults to an empty array rather than null. Record equality compares this list by
    /// reference, not by its contents.
    /// </summary>
    [Display(Name = "Errors")]
    public IReadOnlyList<string> Errors { get; init; } = Array.Empty<string>();
    /// <summary>
    /// Passed is a plain flag and is not derived from Errors or the match flags.
    /// </summary>
    [Display(Name = "Passed")]
    public bool Passed { get; init; }
}
