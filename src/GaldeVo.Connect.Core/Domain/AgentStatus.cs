/*
 * Two records report local agent state as display-labelled values. AgentStatus is a snapshot in
 * which every feature string keeps its fixed default, and only the observation time is supplied,
 * through a factory that rejects non-UTC offsets. AiDesktopControlPreferenceEvidence.Create takes
 * stored settings and derives the expected status text from the enabled flag. It rewrites the
 * status and boundary text to their canonical values, then records a finding for each value it had
 * to change. The result carries both the corrected settings and whether they were accepted
 * unchanged.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;
public sealed record AgentStatus
{
    [Display(Name = "Status")]
    public string Status { get; init; } = "Local agent scaffold: Running / Disabled features only";
    [Display(Name = "Runtime Connector Status")]
    public string RuntimeConnectorStatus { get; init; } = "Planned / Disabled";
    [Display(Name = "Mcp Relay Status")]
    public string McpRelayStatus { get; init; } = "Planned / Disabled";
    [Display(Name = "Mcp Tool Execution Status")]
    public string McpToolExecutionStatus { get; init; } = "Disabled";
    [Display(Name = "Command Execution Status")]
    public string CommandExecutionStatus { get; init; } = "Enabled For Owner-Scoped Local Sessions";
    [Display(Name = "Active Token Polling Status")]
    public string ActiveTokenPollingStatus { get; init; } = "Disabled";
    [Display(Name = "Private Network Scan Status")]
    public string PrivateNetworkScanStatus { get; init; } = "Disabled";
    [Display(Name = "Endpoint Replay Status")]
    public string EndpointReplayStatus { get; init; } = "Disabled";
    [Display(Name = "Real Folder Read Status")]
    public string RealFolderReadStatus { get; init; } = "Disabled";
    [Display(Name = "Real Localhost Fetch Status")]
    public string RealLocalhostFetchStatus { get; init; } = "Disabled";
    [Display(Name = "Arbitrary File Access Status")]
    public string ArbitraryFileAccessStatus { get; init; } = "Disabled";
    [Display(Name = "Credential Scraping Status")]
    public string CredentialScrapingStatus { get; init; } = "Disabled";
    [Display(Name = "Shell Execution Status")]
    public string ShellExecutionStatus { get; init; } = "Disabled";
    [Display(Name = "Ipc Transport Status")]
    public string IpcTransportStatus { get; init; } = "gRPC/protobuf over Named Pipes only; no TCP IPC listener.";
    [Display(Name = "Control Plane Mode")]
    public string ControlPlaneMode { get; init; } = "In-process scaffold";
    /// <summary>
    /// Left at default(DateTimeOffset) unless set; the offset rule applies only when the value
    /// comes through CreateSafeDefault.
    /// </summary>
    [Display(Name = "Observed Utc")]
    public DateTimeOffset ObservedUtc { get; init; }

    public static AgentStatus CreateSafeDefault(DateTimeOffset observedUtc)
    {
        // Only the offset is checked, so any instant at +00:00 passes. The same instant written
        // with a +02:00 offset throws.
        if (observedUtc.Offset != TimeSpan.Zero)
        {
            throw new ArgumentException("Agent status timestamps must use UTC offsets.", nameof(observedUtc));
        }

        // All other properties keep their initializer defaults, so callers cannot change the
        // feature strings through this factory.
        return new AgentStatus { ObservedUtc = observedUtc };
    }
}
public sealed record AiDesktopControlPreferenceEvidence
{
    public const string EnabledStatus = "Enabled For Local Allowlisted Review";
    public const string DisabledStatus = "Disabled By Local Settings";
    public const string BoundaryStatement = "AI desktop control is limited to local allowlisted, operator-reviewable actions inside the desktop app; it does not enable shell commands, provider APIs, network dispatch, .solvelia authority grants, or public-site control.";

    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }
    [Display(Name = "Authority Policy")]
    public LocalDesktopControlAuthorityPolicy Policy { get; init; } = LocalDesktopControlAuthorityPolicy.OwnerLocalDefault;
    [Display(Name = "Settings")]
    public AppSettings Settings { get; init; } = new();
    /// <summary>
    /// The five computed properties that follow read straight from Policy and cannot be set
    /// themselves. Create always supplies OwnerLocalDefault.
    /// </summary>
    [Display(Name = "Enabled By Default")]
    public bool EnabledByDefault => Policy.EnabledByDefault;
    [Display(Name = "Disable Available")]
    public bool DisableAvailable => Policy.DisableAvailable;
    [Display(Name = "Arbitrary Command Execution Allowed")]
    public bool ArbitraryCommandExecutionAllowed => Policy.ArbitraryCommandExecutionAllowed;
    [Display(Name = "Public Site Dispatch Allowed")]
    public bool PublicSiteDispatchAllowed => Policy.PublicSiteDispatchAllowed;
    [Display(Name = "SOLVELIA Authority Grants Allowed")]
    public bool SolveliaAuthorityGrantsAllowed => Policy.SolveliaAuthorityGrantsAllowed;
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Local AI Desktop Control Preference Persistence";
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
    [Display(Name = "Normalization Applied")]
    public bool NormalizationApplied { get; init; }

    public static AiDesktopControlPreferenceEvidence Create(AppSettings settings)
    {
        // Null input is replaced with a fresh AppSettings, so the returned Settings is never null.
        var normalized = settings ?? new AppSettings();
        var findings = new List<string>();
        // For example, if the enabled flag is true but the stored status is DisabledStatus, the
        // expected text is EnabledStatus. That mismatch adds a finding and the status is
        // overwritten.
        var expectedStatus = normalized.AiDesktopControlEnabled ? EnabledStatus : DisabledStatus;
        // The comparison is ordinal, so any difference in case or whitespace counts as a mismatch
        // and triggers normalization.
        var statusAlreadyNormalized = string.Equals(normalized.AiDesktopControlStatus, expectedStatus, StringComparison.Ordinal);
        var boundaryAlreadyNormalized = string.Equals(normalized.AiDesktopControlBoundary, BoundaryStatement, StringComparison.Ordinal);
        // The with-expression builds a new record with both values replaced, leaving the input
        // untouched. The persisted settings carry canonical text even when IsAccepted is false.
        var persistedSettings = normalized with
        {
            AiDesktopControlStatus = expectedStatus,
            AiDesktopControlBoundary = BoundaryStatement
        };

        if (!statusAlreadyNormalized)
        {
            findings.Add("AI desktop control settings: status was normalized from the persisted enabled state.");
        }

        if (!boundaryAlreadyNormalized)
        {
            findings.Add("AI desktop control settings: boundary statement was restored before persistence.");
        }

        // Findings is never empty: it holds one or two normalization messages, or else this single
        // acceptance message.
        if (findings.Count == 0)
        {
            findings.Add("AI desktop control settings: preference accepted for persistence.");
        }

        // IsAccepted and NormalizationApplied are always opposites. If the status matches but the
        // boundary differs, the result is IsAccepted false, NormalizationApplied true, and one
        // boundary finding.
        return new AiDesktopControlPreferenceEvidence
        {
            IsAccepted = statusAlreadyNormalized && boundaryAlreadyNormalized,
            Policy = LocalDesktopControlAuthorityPolicy.OwnerLocalDefault,
            Settings = persistedSettings,
            NormalizationApplied = !(statusAlreadyNormalized && boundaryAlreadyNormalized),
            Findings = findings
        };
    }
}
