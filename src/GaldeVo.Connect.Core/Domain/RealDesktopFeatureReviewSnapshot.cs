/*
 * Immutable record holding one generated state of the real desktop feature review: release and
 * package identity, screenshot and validation status, the local capture plan, and the command
 * plan, required surfaces and boundary items it carries. Most text fields have built-in defaults,
 * so a snapshot given only an id and timestamp already reports capture pending on a real host and
 * no accepted screenshots.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record RealDesktopFeatureReviewSnapshot
{
    [Display(Name = "Snapshot")]
    public string SnapshotId { get; init; } = string.Empty;

    /// <summary>
    /// Left unset, this is the default DateTimeOffset, not the current time, so the creator must
    /// supply it.
    /// </summary>
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    /// <summary>
    /// Phase, versions and package names default to fixed literals; override them with init or a
    /// with-expression when the release changes.
    /// </summary>
    [Display(Name = "Release Phase")]
    public string ReleasePhase { get; init; } = "Phase 2.17";

    [Display(Name = "Desktop Release Version")]
    public string DesktopReleaseVersion { get; init; } = "0.2.13.0";

    [Display(Name = "Website Release Version")]
    public string WebsiteReleaseVersion { get; init; } = "1.5.36";

    [Display(Name = "Desktop Package File Name")]
    public string DesktopPackageFileName { get; init; } = "GaldeVoConnectScaffold-phase217-real-screenshot-importer-and-ui-automation-review.zip";

    [Display(Name = "Source Package File Name")]
    public string SourcePackageFileName { get; init; } = "GaldeVoConnectScaffold-phase217-real-screenshot-importer-and-ui-automation-review.zip";

    /// <summary>
    /// The default is a literal string; nothing in this record computes it or checks it against the
    /// package.
    /// </summary>
    [Display(Name = "Source Package SHA 256")]
    public string SourcePackageSha256 { get; init; } = "add21092560bccc6c7152f6f18064b42b40590333e031281c59cc1990846af96";

    /// <summary>
    /// Status fields hold snake_case codes; the defaults mark capture as waiting on a real Windows
    /// host and placeholder evidence as archive-only.
    /// </summary>
    [Display(Name = "Real Screenshot Capture Status")]
    public string RealScreenshotCaptureStatus { get; init; } = "pending_real_windows_host";

    [Display(Name = "Placeholder Evidence Status")]
    public string PlaceholderEvidenceStatus { get; init; } = "archive_only_not_active_validation";

    /// <summary>
    /// These flags default to false, so a new snapshot claims neither closed validation nor
    /// accepted screenshots until a producer sets them.
    /// </summary>
    [Display(Name = "Windows Validation Closed")]
    public bool WindowsValidationClosed { get; init; }

    [Display(Name = "Actual Screenshots Accepted")]
    public bool ActualScreenshotsAccepted { get; init; }

    [Display(Name = "Placeholder Screenshots Accepted")]
    public bool PlaceholderScreenshotsAccepted { get; init; }

    [Display(Name = "Local Capture Plan Path")]
    public string LocalCapturePlanPath { get; init; } = string.Empty;

    [Display(Name = "Capture Plan Written")]
    public bool CapturePlanWritten { get; init; }

    [Display(Name = "Allowed SOLVELIA Talisman Local File Name")]
    public string AllowedSolveliaTalismanLocalFileName { get; init; } = "solvelia-talisman-client-boundary.local.json";

    /// <summary>
    /// Lists default to empty collections rather than null, so consumers can enumerate them when
    /// nothing was supplied.
    /// </summary>
    [Display(Name = "Command Plan")]
    public IReadOnlyList<RealDesktopFeatureReviewCommandPlanItem> CommandPlan { get; init; } = [];

    [Display(Name = "Required Surfaces")]
    public IReadOnlyList<RealDesktopFeatureReviewSurface> RequiredSurfaces { get; init; } = [];

    [Display(Name = "Boundary Items")]
    public IReadOnlyList<RealDesktopFeatureReviewBoundaryItem> BoundaryItems { get; init; } = [];

    [Display(Name = "No Overclaim Statement")]
    public string NoOverclaimStatement { get; init; } = "Screenshots, metadata routes, checksums, and imported evidence packets are not runtime safety, credential validation, human approval, model training, AGI, consciousness, sentience, biological equivalence, or certification.";

    [Display(Name = "Next Safe Action")]
    public string NextSafeAction { get; init; } = "Run the supplied Phase 2.17 Windows scripts on a real Windows host, capture actual WinUI screenshots, and import the resulting evidence without enabling runtime connectors.";
}
