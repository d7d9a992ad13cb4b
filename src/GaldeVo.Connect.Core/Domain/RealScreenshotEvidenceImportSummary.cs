/*
 * Immutable record that carries the result of importing screenshot evidence listed in an index
 * file: counts of required, recorded, validated, missing and mismatched screenshots, pass or fail
 * flags, the entries and the issues found. Every property is init-only, so values are fixed once
 * by an object initializer or a with-expression, and each has a Display name to use as a label.
 * The record does not derive the flags from the counts or lists, so the code that builds it has to
 * keep them consistent.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record RealScreenshotEvidenceImportSummary
{
    [Display(Name = "Phase")]
    public string Phase { get; init; } = "Phase 2.17";

    [Display(Name = "Desktop Release Version")]
    public string DesktopReleaseVersion { get; init; } = "0.2.13.0";

    [Display(Name = "Website Release Version")]
    public string WebsiteReleaseVersion { get; init; } = "1.5.36";

    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Import Directory")]
    public string ImportDirectory { get; init; } = string.Empty;

    [Display(Name = "Index File Name")]
    public string IndexFileName { get; init; } = "REAL_DESKTOP_FEATURE_REVIEW_SCREENSHOT_INDEX.json";

    [Display(Name = "Index File Path")]
    public string IndexFilePath { get; init; } = string.Empty;

    [Display(Name = "Index File Present")]
    public bool IndexFilePresent { get; init; }

    [Display(Name = "Required Screenshot Count")]
    public int RequiredScreenshotCount { get; init; }

    [Display(Name = "Screenshot Record Count")]
    public int ScreenshotRecordCount { get; init; }

    [Display(Name = "Validated Screenshot Count")]
    public int ValidatedScreenshotCount { get; init; }

    [Display(Name = "Missing Screenshot Count")]
    public int MissingScreenshotCount { get; init; }

    [Display(Name = "Hash Mismatch Count")]
    public int HashMismatchCount { get; init; }

    [Display(Name = "Metadata Issue Count")]
    public int MetadataIssueCount { get; init; }

    [Display(Name = "Redaction Issue Count")]
    public int RedactionIssueCount { get; init; }

    [Display(Name = "All Screenshots Present")]
    public bool AllScreenshotsPresent { get; init; }

    [Display(Name = "All Hashes Match")]
    public bool AllHashesMatch { get; init; }

    [Display(Name = "All Required Metadata Present")]
    public bool AllRequiredMetadataPresent { get; init; }

    [Display(Name = "Redaction Passed")]
    public bool RedactionPassed { get; init; }

    [Display(Name = "Thumbnail Publishing Allowed")]
    public bool ThumbnailPublishingAllowed { get; init; }

    [Display(Name = "Real Screenshot Import Accepted")]
    public bool RealScreenshotImportAccepted { get; init; }

    [Display(Name = "Windows Validation Closed")]
    public bool WindowsValidationClosed { get; init; }

    [Display(Name = "Public Download Live")]
    public bool PublicDownloadLive { get; init; }

    [Display(Name = "No Overclaim Statement")]
    public string NoOverclaimStatement { get; init; } =
        "Imported screenshots, thumbnails, metadata routes, checksums, and local summaries are not runtime safety, credential validation, human approval, model training, AGI, consciousness, sentience, biological equivalence, or certification.";

    [Display(Name = "Screenshots")]
    public IReadOnlyList<RealScreenshotEvidenceIndexEntry> Screenshots { get; init; } =
        Array.Empty<RealScreenshotEvidenceIndexEntry>();

    [Display(Name = "Issues")]
    public IReadOnlyList<RealScreenshotEvidenceImportIssue> Issues { get; init; } =
        Array.Empty<RealScreenshotEvidenceImportIssue>();
}
