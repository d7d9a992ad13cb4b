/*
 * Immutable record bundling a diagnostic export: manifest, snapshots, redacted audit JSON, inbox
 * requests and room lists. Every member but the timestamp starts as an empty object, an empty
 * array or an empty JSON array, so a new document holds no nulls.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record DiagnosticBundleExportDocument
{
    [Display(Name = "Manifest")]
    public DiagnosticBundleManifest Manifest { get; init; } = new();

    [Display(Name = "Snapshot")]
    public DiagnosticSnapshot Snapshot { get; init; } = new();

    /// <summary>
    /// Defaults to a JSON empty array rather than an empty string, so a reader parsing it gets zero
    /// entries instead of invalid JSON.
    /// </summary>
    [Display(Name = "Redacted Audit Json")]
    public string RedactedAuditJson { get; init; } = "[]";

    [Display(Name = "Agent Inbox Requests")]
    public IReadOnlyList<AgentInboxRequest> AgentInboxRequests { get; init; } = Array.Empty<AgentInboxRequest>();

    [Display(Name = "Tray Status")]
    public TrayStatusSnapshot TrayStatus { get; init; } = new();

    [Display(Name = "Request Rooms")]
    public IReadOnlyList<RequestRoomSnapshot> RequestRooms { get; init; } = Array.Empty<RequestRoomSnapshot>();

    [Display(Name = "Shareable Demo Readiness")]
    public FirstRunDemoSnapshot ShareableDemoReadiness { get; init; } = new();

    [Display(Name = "Handoff Readiness")]
    public HandoffReadinessSnapshot HandoffReadiness { get; init; } = new();

    [Display(Name = "Release Evidence")]
    public ReleaseEvidenceSnapshot ReleaseEvidence { get; init; } = new();

    [Display(Name = "Windows Build Remediation")]
    public WindowsBuildRemediationSnapshot WindowsBuildRemediation { get; init; } = new();

    /// <summary>
    /// Has no initializer, so it stays default(DateTimeOffset) unless whoever builds the document
    /// sets it.
    /// </summary>
    [Display(Name = "Generated At UTC")]
    public DateTimeOffset GeneratedAtUtc { get; init; }
}
