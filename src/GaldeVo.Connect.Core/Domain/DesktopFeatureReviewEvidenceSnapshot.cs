/*
 * Holds one snapshot of desktop feature review evidence: release and package identifiers, command
 * and screenshot evidence lists, a boundary status, a set of yes/no closure flags and free-text
 * summary fields. Every property is init-only, so an instance is filled through an object
 * initializer or a with-expression and is not changed in place afterwards. The Display attributes
 * give each member a readable label wherever the record is shown. Unset collections default to
 * empty arrays and unset strings to empty or fixed literals, so readers of these members need no
 * null checks.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record DesktopFeatureReviewEvidenceSnapshot
{
    /// <summary>
    /// An unassigned snapshot gets an empty identifier rather than null.
    /// </summary>
    [Display(Name = "Snapshot")]
    public string SnapshotId { get; init; } = string.Empty;

    /// <summary>
    /// This property has no initializer, so it keeps the type's default value unless it is set.
    /// </summary>
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    /// <summary>
    /// The release and package fields below start from fixed literals, and overriding one of them
    /// leaves the others unchanged.
    /// </summary>
    [Display(Name = "Desktop Release Phase")]
    public string DesktopReleasePhase { get; init; } = "Phase 2.16";

    [Display(Name = "Desktop Release Version")]
    public string DesktopReleaseVersion { get; init; } = "0.2.12.0";

    [Display(Name = "Desktop Release Name")]
    public string DesktopReleaseName { get; init; } = "Real Desktop Feature Review Screenshot Evidence Tooling Boundary";

    [Display(Name = "Desktop Package Filename")]
    public string DesktopPackageFilename { get; init; } = "GaldeVoConnectScaffold-phase216-real-desktop-feature-review-screenshots-boundary.zip";

    [Display(Name = "Site Package Version")]
    public string SitePackageVersion { get; init; } = "1.5.35";

    [Display(Name = "Site Package Filename")]
    public string SitePackageFilename { get; init; } = "galdevo-v1.5.35-real-desktop-feature-review-results-boundary.zip";

    [Display(Name = "Source Desktop Package Filename")]
    public string SourceDesktopPackageFilename { get; init; } = "GaldeVoConnectScaffold-phase215-desktop-feature-review-evidence-import-boundary.zip";

    /// <summary>
    /// This is stored as text only; nothing in this record computes the digest or checks it against
    /// a file.
    /// </summary>
    [Display(Name = "Source Desktop Package Sha 256")]
    public string SourceDesktopPackageSha256 { get; init; } = "ad3cc4e9de957b4883cba80313a021d853c238090a1c1e28927d1fd344eb00d6";

    [Display(Name = "Archived Placeholder Evidence Status")]
    public string ArchivedPlaceholderEvidenceStatus { get; init; } = "retained_archive_only_not_validation";

    /// <summary>
    /// Array.Empty returns one shared empty array, so this default allocates nothing per instance
    /// and cannot be appended to through IReadOnlyList.
    /// </summary>
    [Display(Name = "Command Evidence")]
    public IReadOnlyList<DesktopFeatureReviewCommandEvidence> CommandEvidence { get; init; } = Array.Empty<DesktopFeatureReviewCommandEvidence>();

    [Display(Name = "Screenshot Observations")]
    public IReadOnlyList<DesktopFeatureReviewScreenshotObservation> ScreenshotObservations { get; init; } = Array.Empty<DesktopFeatureReviewScreenshotObservation>();

    [Display(Name = "Required Screenshot Pages")]
    public IReadOnlyList<string> RequiredScreenshotPages { get; init; } = Array.Empty<string>();

    /// <summary>
    /// This is the only nested object created new for each instance, so it is never null by
    /// default.
    /// </summary>
    [Display(Name = "Boundary Status")]
    public DesktopFeatureReviewBoundaryStatus BoundaryStatus { get; init; } = new();

    [Display(Name = "Does Not Claim")]
    public IReadOnlyList<string> DoesNotClaim { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Each flag defaults to false and is set on its own; the record does not derive any flag from
    /// the evidence lists.
    /// </summary>
    [Display(Name = "Windows Commands Passed")]
    public bool WindowsCommandsPassed { get; init; }

    [Display(Name = "Real Screenshots Accepted")]
    public bool RealScreenshotsAccepted { get; init; }

    [Display(Name = "WinUI Manual Smoke Closed")]
    public bool WinUiManualSmokeClosed { get; init; }

    [Display(Name = "Windows Validation Closed")]
    public bool WindowsValidationClosed { get; init; }

    [Display(Name = "Installer Signing Clean Machine Closed")]
    public bool InstallerSigningCleanMachineClosed { get; init; }

    [Display(Name = "Public Download Live")]
    public bool PublicDownloadLive { get; init; }

    [Display(Name = "Local Evidence Path")]
    public string LocalEvidencePath { get; init; } = string.Empty;

    [Display(Name = "Status Summary")]
    public string StatusSummary { get; init; } = string.Empty;

    [Display(Name = "Next Safe Action")]
    public string NextSafeAction { get; init; } = string.Empty;
}
