/*
 * Immutable record that indexes screenshot evidence for a desktop release, holding release
 * versions, the source package's filename and SHA-256, the capture host's conditions, command
 * results, screenshot entries and boolean attestations. Every property is init-only, so values are
 * fixed once an object initializer runs, and each carries a Display label for readable output.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

public sealed record RealScreenshotEvidenceIndexDocument
{
    /// <summary>
    /// Phase and both release versions start as fixed strings, so an instance built without setting
    /// them still reports these values.
    /// </summary>
    [Display(Name = "Phase")] public string Phase { get; init; } = "Phase 2.17";
    [Display(Name = "Desktop Release Version")] public string DesktopReleaseVersion { get; init; } = "0.2.13.0";
    [Display(Name = "Website Release Version")] public string WebsiteReleaseVersion { get; init; } = "1.5.36";
    [Display(Name = "Source Desktop Package Filename")] public string SourceDesktopPackageFilename { get; init; } = string.Empty;
    [Display(Name = "Source Desktop Package SHA 256")] public string SourceDesktopPackageSha256 { get; init; } = string.Empty;
    [Display(Name = "Captured On Windows Host")] public bool CapturedOnWindowsHost { get; init; }
    [Display(Name = "Host OS")] public string HostOs { get; init; } = string.Empty;
    [Display(Name = "Display Scale")] public string DisplayScale { get; init; } = string.Empty;
    [Display(Name = "Launch Mode")] public string LaunchMode { get; init; } = string.Empty;
    /// <summary>
    /// GeneratedUtc is the default DateTimeOffset unless it is set at construction.
    /// </summary>
    [Display(Name = "Generated UTC")] public DateTimeOffset GeneratedUtc { get; init; }
    /// <summary>
    /// Both lists start as empty arrays, so readers can enumerate them without null checks.
    /// </summary>
    [Display(Name = "Command Results")] public IReadOnlyList<RealDesktopFeatureReviewCommandResult> CommandResults { get; init; } = Array.Empty<RealDesktopFeatureReviewCommandResult>();
    [Display(Name = "Screenshots")] public IReadOnlyList<RealScreenshotEvidenceIndexEntry> Screenshots { get; init; } = Array.Empty<RealScreenshotEvidenceIndexEntry>();
    [Display(Name = "SOLVELIA Talisman Wrote Only Allowed Local File")] public bool SolveliaTalismanWroteOnlyAllowedLocalFile { get; init; }
    /// <summary>
    /// Names the single file the talisman may write; pairs with
    /// SolveliaTalismanWroteOnlyAllowedLocalFile, which is false unless set at construction.
    /// </summary>
    [Display(Name = "SOLVELIA Talisman Only Allowed Write Path")] public string SolveliaTalismanOnlyAllowedWritePath { get; init; } = "solvelia-talisman-client-boundary.local.json";
    /// <summary>
    /// These flags start false and turn true only when set at construction.
    /// </summary>
    [Display(Name = "Forbidden Runtime Observed")] public bool ForbiddenRuntimeObserved { get; init; }
    [Display(Name = "Public Download Live")] public bool PublicDownloadLive { get; init; }
    [Display(Name = "No Overclaim Acknowledgement")] public bool NoOverclaimAcknowledgement { get; init; }
}
