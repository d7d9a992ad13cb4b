/*
 * An immutable settings record: each init-only property carries a DataAnnotations Display name and
 * a default, so an instance built with no initializers already holds the full default
 * configuration. Changes are made by building a new instance, for example with a with expression,
 * since no property can be set after construction. The only behavior is
 * NormalizeAppearanceThemePreference, which maps any stored or user-supplied theme text onto one
 * of the three appearance constants declared here. No property is checked against the others, so
 * flags, status texts and boundary texts can disagree unless the caller keeps them aligned.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// As a record it compares by value across every property, but the IReadOnlyList properties compare
/// by reference, so two instances whose lists hold the same items in different list objects are not
/// equal.
/// </summary>
public sealed record AppSettings
{
    /// <summary>
    /// A const is compiled into every assembly that reads it, so changing this value needs those
    /// callers rebuilt before they see it.
    /// </summary>
    public const string CurrentVersion = "0.2.242.0";
    /// <summary>
    /// These three constants are the only values NormalizeAppearanceThemePreference can return, and
    /// the first one is also the default preference.
    /// </summary>
    public const string AppearanceThemeUseSystem = "Use system";
    public const string AppearanceThemeLight = "Light";
    public const string AppearanceThemeDark = "Dark";

    /// <summary>
    /// Defaults to CurrentVersion, but an instance built with another value keeps it; nothing here
    /// compares the two.
    /// </summary>
    [Display(Name = "App Version")]
    public string AppVersion { get; init; } = CurrentVersion;

    [Display(Name = "Package Channel")]
    public string PackageChannel { get; init; } = "MSIX Scaffold";

    [Display(Name = "Update Channel")]
    public string UpdateChannel { get; init; } = "AppInstaller Preview";

    [Display(Name = "Relay Status")]
    public string RelayStatus { get; init; } = "Disabled";

    [Display(Name = "Appearance Theme Preference")]
    public string AppearanceThemePreference { get; init; } = AppearanceThemeUseSystem;

    [Display(Name = "DorteRio Advertised Endpoint Enabled")]
    public bool DorteRioAdvertisedEndpointEnabled { get; init; }

    [Display(Name = "DorteRio Receiving Enabled")]
    public bool DorteRioReceivingEnabled { get; init; }

    [Display(Name = "DorteRio Advertised Host")]
    public string DorteRioAdvertisedHost { get; init; } = string.Empty;

    /// <summary>
    /// With no initializer the port starts at 0, and the record places no range check on it.
    /// </summary>
    [Display(Name = "DorteRio Advertised Port")]
    public int DorteRioAdvertisedPort { get; init; }

    [Display(Name = "DorteRio Advertised Scheme")]
    public string DorteRioAdvertisedScheme { get; init; } = "https";

    [Display(Name = "MemoryEndpoints Memory Enabled")]
    public bool MemoryEndpointsMemoryEnabled { get; init; }

    [Display(Name = "MemoryEndpoints Public Safe Save Enabled")]
    public bool MemoryEndpointsPublicSafeSaveEnabled { get; init; }

    [Display(Name = "MemoryEndpoints Hosted Search Enabled")]
    public bool MemoryEndpointsHostedSearchEnabled { get; init; }

    [Display(Name = "MemoryEndpoints Base URL")]
    public string MemoryEndpointsBaseUrl { get; init; } = "https://memoryendpoints.com";

    [Display(Name = "MemoryEndpoints Workspace ID")]
    public string MemoryEndpointsWorkspaceId { get; init; } = string.Empty;

    [Display(Name = "MemoryEndpoints Agent ID")]
    public string MemoryEndpointsAgentId { get; init; } = "galdevo-agent";

    /// <summary>
    /// Like the Mailgun flag below, this bool only records whether credentials are configured
    /// elsewhere; the record holds no credential value itself.
    /// </summary>
    [Display(Name = "MemoryEndpoints Auth Configured Externally")]
    public bool MemoryEndpointsAuthConfiguredExternally { get; init; }

    [Display(Name = "Account Email Provider")]
    public string AccountEmailProvider { get; init; } = "mailgun";

    [Display(Name = "Account Email Mailgun Domain")]
    public string AccountEmailMailgunDomain { get; init; } = string.Empty;

    [Display(Name = "Account Email From Address")]
    public string AccountEmailFromAddress { get; init; } = string.Empty;

    [Display(Name = "Account Email Mailgun Api Key Configured Externally")]
    public bool AccountEmailMailgunApiKeyConfiguredExternally { get; init; }

    [Display(Name = "Mcp Status")]
    public string McpStatus { get; init; } = "Disabled";

    [Display(Name = "Command Execution Status")]
    public string CommandExecutionStatus { get; init; } = "Enabled For Owner-Scoped Local Sessions";

    /// <summary>
    /// The enabled flag and the status text beside it are separate values, so setting the flag to
    /// false leaves the status reading as enabled unless the caller changes that text too.
    /// </summary>
    [Display(Name = "Command Execution Capability Enabled")]
    public bool CommandExecutionCapabilityEnabled { get; init; } = true;

    [Display(Name = "Command Execution Capability Status")]
    public string CommandExecutionCapabilityStatus { get; init; } = "Enabled For Owner-Scoped Local Sessions";

    [Display(Name = "Command Execution Capability Boundary")]
    public string CommandExecutionCapabilityBoundary { get; init; } =
        "Command execution capability is enabled by default for owner-scoped local .solvelia load sessions and selected wiki memory roots; " +
        "dispatch remains unavailable to public-site control, cloud relay, provider APIs, network dispatch, credential collection, " +
        "protected-anchor mutation, and package-granted authority.";

    [Display(Name = "AI Desktop Control Enabled")]
    public bool AiDesktopControlEnabled { get; init; } = true;

    [Display(Name = "AI Desktop Control Status")]
    public string AiDesktopControlStatus { get; init; } = "Enabled For Local Allowlisted Review";

    [Display(Name = "AI Desktop Control Boundary")]
    public string AiDesktopControlBoundary { get; init; } =
        "AI desktop control is limited to local allowlisted, operator-reviewable actions inside the desktop app; " +
        "it does not enable shell commands, provider APIs, network dispatch, .solvelia authority grants, or public-site control.";

    /// <summary>
    /// The gate starts disabled with empty session and root IDs, an empty receipt and no update
    /// time, so any check against these fields sees no scope selected.
    /// </summary>
    [Display(Name = "Command Execution Gate Enabled")]
    public bool CommandExecutionGateEnabled { get; init; }

    [Display(Name = "Command Execution Gate Status")]
    public string CommandExecutionGateStatus { get; init; } = "Scope Required";

    [Display(Name = "Command Execution Gate Load Session ID")]
    public string CommandExecutionGateLoadSessionId { get; init; } = string.Empty;

    [Display(Name = "Command Execution Gate Wiki Root ID")]
    public string CommandExecutionGateWikiRootId { get; init; } = string.Empty;

    /// <summary>
    /// Null means no update time has been recorded; the value is whatever the caller supplies and
    /// is not checked to be in UTC.
    /// </summary>
    [Display(Name = "Command Execution Gate Updated UTC")]
    public DateTimeOffset? CommandExecutionGateUpdatedUtc { get; init; }

    /// <summary>
    /// An empty string by default; nothing here checks that a set value is a well-formed SHA-256
    /// digest.
    /// </summary>
    [Display(Name = "Command Execution Gate Receipt SHA 256")]
    public string CommandExecutionGateReceiptSha256 { get; init; } = string.Empty;

    [Display(Name = "Command Execution Gate Boundary")]
    public string CommandExecutionGateBoundary { get; init; } =
        "Command execution dispatch requires the enabled local capability, explicit owner approval, a named .solvelia load session, a selected wiki memory root, and app-local audit evidence.";

    /// <summary>
    /// Each of these three flags defaults to false and is set independently; the record does not
    /// require the acknowledgement before enabling anything.
    /// </summary>
    [Display(Name = "Trusted Auto Approval Enabled")]
    public bool TrustedAutoApprovalEnabled { get; init; }

    [Display(Name = "Trusted Auto Approval Trusted Machine Acknowledged")]
    public bool TrustedAutoApprovalTrustedMachineAcknowledged { get; init; }

    [Display(Name = "Trusted Auto Approval Complete Control Enabled")]
    public bool TrustedAutoApprovalCompleteControlEnabled { get; init; }

    [Display(Name = "Trusted Auto Approval Approved Category IDs")]
    public IReadOnlyList<string> TrustedAutoApprovalApprovedCategoryIds { get; init; } =
        LocalTrustedAutoApprovalPolicy.DefaultApprovedCategoryIds;

    [Display(Name = "Trusted Auto Approval Approved App IDs")]
    public IReadOnlyList<string> TrustedAutoApprovalApprovedAppIds { get; init; } =
        LocalTrustedAutoApprovalPolicy.DefaultApprovedAppIds;

    [Display(Name = "Runtime Offload Preference")]
    public LocalModelRuntimeOffloadPreference RuntimeOffloadPreference { get; init; }

    [Display(Name = "Runtime Preferred Backend ID")]
    public string RuntimePreferredBackendId { get; init; } = string.Empty;

    [Display(Name = "Runtime Preferred Device ID")]
    public string RuntimePreferredDeviceId { get; init; } = string.Empty;

    [Display(Name = "Model Storage Root Directory")]
    public string ModelStorageRootDirectory { get; init; } = string.Empty;

    [Display(Name = "Model Download Directory")]
    public string ModelDownloadDirectory { get; init; } = string.Empty;

    [Display(Name = "Logging Level")]
    public string LoggingLevel { get; init; } = "Information";

    /// <summary>
    /// Defaults to 365; the int is not range-checked, so zero or negative values are stored as
    /// given.
    /// </summary>
    [Display(Name = "Audit Retention Days")]
    public int AuditRetentionDays { get; init; } = 365;

    [Display(Name = "Start With Windows")]
    public bool StartWithWindows { get; init; }

    [Display(Name = "Start At Sign In Requested")]
    public bool StartAtSignInRequested { get; init; }

    [Display(Name = "Startup Task Status")]
    public string StartupTaskStatus { get; init; } = "Opt-in only; not requested.";

    [Display(Name = "Quiet Review Mode")]
    public bool QuietReviewMode { get; init; } = true;

    [Display(Name = "Default Snooze Minutes")]
    public int DefaultSnoozeMinutes { get; init; } = 30;

    [Display(Name = "Request Room Tone")]
    public string RequestRoomTone { get; init; } = "Calm";

    /// <summary>
    /// Compares without regard to case and returns the canonical constant: "dark" yields "Dark",
    /// "LIGHT" yields "Light", and null, empty or unknown text such as "Sepia" yields "Use system".
    /// </summary>
    public static string NormalizeAppearanceThemePreference(string? value)
    {
        if (string.Equals(value, AppearanceThemeLight, StringComparison.OrdinalIgnoreCase))
        {
            return AppearanceThemeLight;
        }

        if (string.Equals(value, AppearanceThemeDark, StringComparison.OrdinalIgnoreCase))
        {
            return AppearanceThemeDark;
        }

        // Null input reaches here, because string.Equals treats null as equal only to null and
        // neither of the other two constants is null.
        return AppearanceThemeUseSystem;
    }
}
