/*
 * Two immutable records describe a desktop feature review: one holds the details and notes for a
 * single screenshot, and the other is a set of flags recording which boundary-crossing
 * capabilities are active. Each property has a DataAnnotations Display attribute with a readable
 * label, which code that reads those attributes can show in place of the property name. All
 * properties are init-only, so values are fixed once an instance is built, and changes go through
 * `with` expressions that create a new copy.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Every string property defaults to an empty string rather than null, so readers can use them
/// without null checks; CapturedUtc is the only nullable value.
/// </summary>
public sealed record DesktopFeatureReviewScreenshotObservation
{
    [Display(Name = "Screenshot")]
    public string ScreenshotId { get; init; } = string.Empty;

    [Display(Name = "Page Name")]
    public string PageName { get; init; } = string.Empty;

    [Display(Name = "Route Key")]
    public string RouteKey { get; init; } = string.Empty;

    [Display(Name = "File Name")]
    public string FileName { get; init; } = string.Empty;

    /// <summary>
    /// Only stored as text; nothing here computes the hash or checks its length or format.
    /// </summary>
    [Display(Name = "Sha 256")]
    public string Sha256 { get; init; } = string.Empty;

    /// <summary>
    /// Null means no capture time was recorded, which is different from any real timestamp.
    /// </summary>
    [Display(Name = "Captured UTC")]
    public DateTimeOffset? CapturedUtc { get; init; }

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

    [Display(Name = "Copy Clarity Notes")]
    public string CopyClarityNotes { get; init; } = string.Empty;

    [Display(Name = "Boundary Notes")]
    public string BoundaryNotes { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to "not_reviewed" rather than empty, so a new observation reads as not yet
    /// assessed; the string type accepts any other value.
    /// </summary>
    [Display(Name = "Severity")]
    public string Severity { get; init; } = "not_reviewed";

    /// <summary>
    /// IsRealScreenshot and IsPlaceholder are set separately; the record does not tie one to the
    /// other.
    /// </summary>
    [Display(Name = "Is Real Screenshot")]
    public bool IsRealScreenshot { get; init; }

    [Display(Name = "Is Placeholder")]
    public bool IsPlaceholder { get; init; }
}

/// <summary>
/// Every flag defaults to false, so an instance built with no initializers reports all sixteen
/// capabilities as inactive.
/// </summary>
public sealed record DesktopFeatureReviewBoundaryStatus
{
    [Display(Name = "Runtime Endpoint Access Active")]
    public bool RuntimeEndpointAccessActive { get; init; }

    [Display(Name = "Localhost Fetch Active")]
    public bool LocalhostFetchActive { get; init; }

    [Display(Name = "Arbitrary Filesystem Read Active")]
    public bool ArbitraryFilesystemReadActive { get; init; }

    [Display(Name = "Command Execution From App Active")]
    public bool CommandExecutionFromAppActive { get; init; }

    [Display(Name = "MCP Relay Active")]
    public bool McpRelayActive { get; init; }

    [Display(Name = "Tunnels Active")]
    public bool TunnelsActive { get; init; }

    [Display(Name = "Private Network Scan Active")]
    public bool PrivateNetworkScanActive { get; init; }

    [Display(Name = "Credential Access Active")]
    public bool CredentialAccessActive { get; init; }

    [Display(Name = "Upload Intake Active")]
    public bool UploadIntakeActive { get; init; }

    [Display(Name = "Telemetry Transmission Active")]
    public bool TelemetryTransmissionActive { get; init; }

    [Display(Name = "Cloud Push Active")]
    public bool CloudPushActive { get; init; }

    [Display(Name = "Listener Startup Active")]
    public bool ListenerStartupActive { get; init; }

    [Display(Name = "Hub Sync From Desktop Active")]
    public bool HubSyncFromDesktopActive { get; init; }

    [Display(Name = "MySQL From Desktop Active")]
    public bool MySqlFromDesktopActive { get; init; }

    [Display(Name = "Wp Admin From Desktop Active")]
    public bool WpAdminFromDesktopActive { get; init; }

    [Display(Name = "Protected Anchor Mutation Active")]
    public bool ProtectedAnchorMutationActive { get; init; }
}
