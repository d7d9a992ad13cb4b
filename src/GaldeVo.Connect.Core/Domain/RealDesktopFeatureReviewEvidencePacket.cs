/*
 * An immutable record holding the evidence gathered in one desktop feature review: the source
 * package's name and hashes, release versions, host details, command results, screenshot
 * observations and a set of yes/no flags. Every property is init-only, so a packet is built with
 * an object initializer and changed only through `with` copies. Display attributes give each field
 * a readable label, and the type itself holds no validation or logic.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Record equality compares each property, but the two lists compare by reference, so packets with
/// equal contents in different list instances are not equal.
/// </summary>
public sealed record RealDesktopFeatureReviewEvidencePacket
{
    /// <summary>
    /// String fields start empty rather than null, so an empty value means it was never set.
    /// </summary>
    [Display(Name = "Packet")]
    public string PacketId { get; init; } = string.Empty;

    [Display(Name = "Source Desktop Package Filename")]
    public string SourceDesktopPackageFilename { get; init; } = string.Empty;

    /// <summary>
    /// Hashes are plain strings, and their format and length are not checked here.
    /// </summary>
    [Display(Name = "Source Desktop Package SHA 256")]
    public string SourceDesktopPackageSha256 { get; init; } = string.Empty;

    [Display(Name = "Source Scaffold SHA 256")]
    public string SourceScaffoldSha256 { get; init; } = string.Empty;

    /// <summary>
    /// Both version strings have preset defaults, so an initializer that omits them keeps these
    /// values.
    /// </summary>
    [Display(Name = "Desktop Release Version")]
    public string DesktopReleaseVersion { get; init; } = "0.2.13.0";

    [Display(Name = "Website Release Version")]
    public string WebsiteReleaseVersion { get; init; } = "1.5.36";

    /// <summary>
    /// Every boolean defaults to false, so an omitted flag reads as not captured, not observed or
    /// not passed.
    /// </summary>
    [Display(Name = "Captured On Windows Host")]
    public bool CapturedOnWindowsHost { get; init; }

    [Display(Name = "Host OS")]
    public string HostOs { get; init; } = string.Empty;

    [Display(Name = "SDK Workload Summary")]
    public string SdkWorkloadSummary { get; init; } = string.Empty;

    /// <summary>
    /// Both lists default to an empty array, so they can be enumerated without a null check unless
    /// null is set explicitly.
    /// </summary>
    [Display(Name = "Command Results")]
    public IReadOnlyList<RealDesktopFeatureReviewCommandResult> CommandResults { get; init; } = Array.Empty<RealDesktopFeatureReviewCommandResult>();

    [Display(Name = "Screenshot Observations")]
    public IReadOnlyList<RealDesktopFeatureReviewScreenshotObservation> ScreenshotObservations { get; init; } = Array.Empty<RealDesktopFeatureReviewScreenshotObservation>();

    /// <summary>
    /// The default is a bare file name with no directory part.
    /// </summary>
    [Display(Name = "SOLVELIA Talisman Only Allowed Write Path")]
    public string SolveliaTalismanOnlyAllowedWritePath { get; init; } = "solvelia-talisman-client-boundary.local.json";

    [Display(Name = "SOLVELIA Talisman Wrote Only Allowed Local File")]
    public bool SolveliaTalismanWroteOnlyAllowedLocalFile { get; init; }

    [Display(Name = "SOLVELIA Talisman Local Evidence Path")]
    public string SolveliaTalismanLocalEvidencePath { get; init; } = string.Empty;

    [Display(Name = "Desktop Hub Sync Observed")]
    public bool DesktopHubSyncObserved { get; init; }

    [Display(Name = "Desktop MySQL Connection Observed")]
    public bool DesktopMySqlConnectionObserved { get; init; }

    [Display(Name = "Credential Validation Observed")]
    public bool CredentialValidationObserved { get; init; }

    [Display(Name = "WP Admin Access Observed")]
    public bool WpAdminAccessObserved { get; init; }

    [Display(Name = "Command Execution From App Observed")]
    public bool CommandExecutionFromAppObserved { get; init; }

    [Display(Name = "Listener Startup Observed")]
    public bool ListenerStartupObserved { get; init; }

    [Display(Name = "Telemetry Transmission Observed")]
    public bool TelemetryTransmissionObserved { get; init; }

    [Display(Name = "Cloud Push Observed")]
    public bool CloudPushObserved { get; init; }

    [Display(Name = "Protected Anchor Mutation Observed")]
    public bool ProtectedAnchorMutationObserved { get; init; }

    [Display(Name = "Forbidden Runtime Observed")]
    public bool ForbiddenRuntimeObserved { get; init; }

    [Display(Name = "Installer Signing Clean Machine Passed")]
    public bool InstallerSigningCleanMachinePassed { get; init; }

    [Display(Name = "Public Download Live")]
    public bool PublicDownloadLive { get; init; }

    /// <summary>
    /// Whether a public download was requested is kept separate from whether it is live, and both
    /// start false.
    /// </summary>
    [Display(Name = "Public Download Requested")]
    public bool PublicDownloadRequested { get; init; }

    [Display(Name = "No Overclaim Acknowledgement")]
    public bool NoOverclaimAcknowledgement { get; init; }
}
