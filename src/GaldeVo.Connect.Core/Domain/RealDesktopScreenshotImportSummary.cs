/*
 * An immutable record that reports the outcome of importing a staged set of real desktop
 * screenshots: the index file's name, presence and hash, an import status, screenshot counts, gate
 * flags, errors and per-screenshot items. Each Display attribute supplies a readable label for
 * showing the property. All properties are init-only, so a summary is filled once through an
 * object initializer, and a changed copy needs a `with` expression.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record RealDesktopScreenshotImportSummary
{
    [Display(Name = "Phase")]
    public string Phase { get; init; } = "Phase 2.17";

    [Display(Name = "Desktop Release Version")]
    public string DesktopReleaseVersion { get; init; } = "0.2.13.0";

    [Display(Name = "Website Release Version")]
    public string WebsiteReleaseVersion { get; init; } = "1.5.36";

    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Staged Import Directory")]
    public string StagedImportDirectory { get; init; } = string.Empty;

    [Display(Name = "Screenshot Index File Name")]
    public string ScreenshotIndexFileName { get; init; } = "REAL_DESKTOP_FEATURE_REVIEW_SCREENSHOT_INDEX.json";

    [Display(Name = "Index File Exists")]
    public bool IndexFileExists { get; init; }

    [Display(Name = "Index SHA 256")]
    public string IndexSha256 { get; init; } = string.Empty;

    [Display(Name = "Import Status")]
    public string ImportStatus { get; init; } = "not_imported";

    [Display(Name = "Required Screenshot Count")]
    public int RequiredScreenshotCount { get; init; }

    [Display(Name = "Imported Screenshot Count")]
    public int ImportedScreenshotCount { get; init; }

    [Display(Name = "Passed Screenshot Count")]
    public int PassedScreenshotCount { get; init; }

    [Display(Name = "Failed Screenshot Count")]
    public int FailedScreenshotCount { get; init; }

    [Display(Name = "All Real Screenshots Accepted")]
    public bool AllRealScreenshotsAccepted { get; init; }

    [Display(Name = "Public Thumbnail Metadata Allowed")]
    public bool PublicThumbnailMetadataAllowed { get; init; }

    [Display(Name = "Redaction Gate Passed")]
    public bool RedactionGatePassed { get; init; }

    [Display(Name = "Windows Validation Closed")]
    public bool WindowsValidationClosed { get; init; }

    [Display(Name = "Public Download Live")]
    public bool PublicDownloadLive { get; init; }

    [Display(Name = "Errors")]
    public IReadOnlyList<string> Errors { get; init; } = Array.Empty<string>();

    [Display(Name = "Screenshots")]
    public IReadOnlyList<RealDesktopScreenshotImportItem> Screenshots { get; init; } = Array.Empty<RealDesktopScreenshotImportItem>();

    [Display(Name = "No Overclaim Statement")]
    public string NoOverclaimStatement { get; init; } =
        "Real screenshot imports, thumbnails, metadata routes, and checksums are not runtime safety, credential validation, human approval, model training, AGI, consciousness, sentience, biological equivalence, or certification.";
}
