/*
 * Two immutable records hold the state of one remote session and the outcome of refreshing it.
 * Neither contains logic, only init-only properties with display labels and defaults. The refresh
 * result repeats the session's identifiers, carries its own counters and a timestamp, and embeds a
 * full session snapshot, so a caller gets both the counts and the resulting state in one value.
 * Changed copies are made with `with` expressions, because the properties cannot be set after
 * construction.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Record equality compares every property, including the nested Session snapshot by value, since
/// that type is also a record.
/// </summary>
public sealed record DorteRioActiveSessionRefreshResult
{
    [Display(Name = "Local Request")]
    public string LocalRequestId { get; init; } = string.Empty;
    [Display(Name = "Remote Session")]
    public string RemoteSessionId { get; init; } = string.Empty;
    [Display(Name = "New Instructions")]
    public int NewInstructionsRecorded { get; init; }
    [Display(Name = "Instructions Acknowledged")]
    public int InstructionsAcknowledged { get; init; }
    [Display(Name = "Instructions Executed")]
    public int InstructionsExecuted { get; init; }
    [Display(Name = "Instructions Rejected")]
    public int InstructionsRejected { get; init; }
    [Display(Name = "Instructions Pending Approval")]
    public int InstructionsPendingApproval { get; init; }
    [Display(Name = "Legacy Review Items Ignored")]
    public int LegacyReviewItemsIgnored { get; init; }
    /// <summary>
    /// ApprovalDecisionsObserved is labelled "Legacy Review Decisions", so any screen built from
    /// Display names shows that text rather than the property name.
    /// </summary>
    [Display(Name = "Legacy Review Decisions")]
    public int ApprovalDecisionsObserved { get; init; }
    [Display(Name = "Remote Decisions Applied Locally")]
    public int RemoteDecisionsAppliedLocally { get; init; }
    [Display(Name = "Refreshed UTC")]
    public DateTimeOffset RefreshedUtc { get; init; }
    /// <summary>
    /// Defaults to a new snapshot with its own defaults, so Session is non-null even when a result
    /// is built without setting it.
    /// </summary>
    [Display(Name = "Session")]
    public DorteRioActiveSessionSnapshot Session { get; init; } = new();
}

/// <summary>Current plugin-owned DorteRio session.</summary>
public sealed record DorteRioActiveSessionSnapshot
{
    [Display(Name = "Local Request")]
    public string LocalRequestId { get; init; } = string.Empty;
    [Display(Name = "Remote Session")]
    public string RemoteSessionId { get; init; } = string.Empty;
    [Display(Name = "Session Api Url")]
    public string SessionApiUrl { get; init; } = string.Empty;
    [Display(Name = "Events Url")]
    public string EventsUrl { get; init; } = string.Empty;
    [Display(Name = "Scenario Key")]
    public string ScenarioKey { get; init; } = string.Empty;
    /// <summary>
    /// A new snapshot reports "connected" until a caller sets another status; the value is free
    /// text, and no fixed set of values is enforced here.
    /// </summary>
    [Display(Name = "Status")]
    public string Status { get; init; } = "connected";
    [Display(Name = "Claimed UTC")]
    public DateTimeOffset ClaimedUtc { get; init; }
    /// <summary>
    /// Both nullable timestamps stay null until set, which tells "never happened" apart from any
    /// real time, whereas ClaimedUtc falls back to default(DateTimeOffset) when not set.
    /// </summary>
    [Display(Name = "Last Refresh UTC")]
    public DateTimeOffset? LastRefreshUtc { get; init; }
    [Display(Name = "Last Check In UTC")]
    public DateTimeOffset? LastCheckInUtc { get; init; }
    [Display(Name = "Receiving Remote Messages")]
    public bool ReceivingRemoteMessages { get; init; }
    [Display(Name = "Instructions Recorded")]
    public int InstructionsRecorded { get; init; }
    [Display(Name = "Instructions Acknowledged")]
    public int InstructionsAcknowledged { get; init; }
    [Display(Name = "Instructions Executed")]
    public int InstructionsExecuted { get; init; }
    [Display(Name = "Instructions Rejected")]
    public int InstructionsRejected { get; init; }
    [Display(Name = "Instructions Pending Approval")]
    public int InstructionsPendingApproval { get; init; }
    [Display(Name = "Legacy Review Items Ignored")]
    public int LegacyReviewItemsIgnored { get; init; }
    [Display(Name = "Legacy Review Decisions")]
    public int ApprovalDecisionsObserved { get; init; }
    [Display(Name = "Remote Decisions Applied Locally")]
    public int RemoteDecisionsAppliedLocally { get; init; }
    [Display(Name = "Latest Headline")]
    public string LatestHeadline { get; init; } = "DorteRio session connected";
    /// <summary>
    /// The default text is only a string shown to users; nothing in this record enforces the limits
    /// it describes.
    /// </summary>
    [Display(Name = "Runtime Boundary")]
    public string RuntimeBoundary { get; init; } =
        "DorteRio.com plugin install, account authentication, and the local Remote Enabled setting gate remote access. Every exact instruction also requires a current local manual or auto-approval decision and is rechecked against the actual target app before execution. Pending actions wait in the local queue. No public page can approve itself; no direct shell API, arbitrary file access, localhost fetch, private-network scan, prompt upload, credential upload, or telemetry is enabled by this session.";
}
