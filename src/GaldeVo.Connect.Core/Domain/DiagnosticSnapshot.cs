/*
 * Immutable records that describe a diagnostic report, with display labels on each property and no
 * behavior of their own. DiagnosticSnapshot gathers agent status, feature flags, counts,
 * governance anchors and a list of DiagnosticCheck entries. DiagnosticBundleFile describes one
 * file by relative path, description and hash text.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record DiagnosticSnapshot
{
    [Display(Name = "Snapshot")]
    public string SnapshotId { get; init; } = string.Empty;

    [Display(Name = "Created Utc")]
    public DateTimeOffset CreatedUtc { get; init; }

    [Display(Name = "Agent Status")]
    public AgentStatus AgentStatus { get; init; } = AgentStatus.CreateSafeDefault(DateTimeOffset.UnixEpoch);

    /// <summary>
    /// Collections default to empty, so they are non-null unless a caller sets null.
    /// </summary>
    [Display(Name = "Feature Flags")]
    public IReadOnlyList<AppFeatureFlag> FeatureFlags { get; init; } = [];

    /// <summary>
    /// These counts are plain ints with no validation here, defaulting to 0.
    /// </summary>
    [Display(Name = "Permission Request Count")]
    public int PermissionRequestCount { get; init; }

    [Display(Name = "Active Grant Count")]
    public int ActiveGrantCount { get; init; }

    [Display(Name = "Audit Event Count")]
    public int AuditEventCount { get; init; }

    [Display(Name = "Governance Anchors")]
    public IReadOnlyList<ProtectedGovernanceAnchor> GovernanceAnchors { get; init; } = [];

    [Display(Name = "Checks")]
    public IReadOnlyList<DiagnosticCheck> Checks { get; init; } = [];

    [Display(Name = "Redaction Status")]
    public string RedactionStatus { get; init; } = "Display-safe snapshot; no secrets collected.";
}

public sealed record DiagnosticCheck
{
    [Display(Name = "Check Key")]
    public string CheckKey { get; init; } = string.Empty;

    [Display(Name = "Title")]
    public string Title { get; init; } = string.Empty;

    /// <summary>
    /// Status defaults to Info explicitly, while Severity takes its enum's zero value.
    /// </summary>
    [Display(Name = "Status")]
    public DiagnosticCheckStatus Status { get; init; } = DiagnosticCheckStatus.Info;

    [Display(Name = "Severity")]
    public DiagnosticCheckSeverity Severity { get; init; }

    [Display(Name = "Summary")]
    public string Summary { get; init; } = string.Empty;

    [Display(Name = "Evidence")]
    public string Evidence { get; init; } = string.Empty;

    [Display(Name = "Observed Utc")]
    public DateTimeOffset ObservedUtc { get; init; }
}

public sealed record DiagnosticBundleFile
{
    [Display(Name = "Relative Path")]
    public string RelativePath { get; init; } = string.Empty;

    [Display(Name = "Description")]
    public string Description { get; init; } = string.Empty;

    /// <summary>
    /// The hash is stored as text with no format check here, and it defaults to empty.
    /// </summary>
    [Display(Name = "Sha 256")]
    public string Sha256 { get; init; } = string.Empty;
}
