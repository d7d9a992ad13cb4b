/*
 * Immutable message records for a user's approval decision, a grant revocation and a blocked-write
 * talk-back request. Every property carries a Display name for labelling, and string properties
 * default to either empty or a fixed value, so an unset field is never null.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// DecidedUtc has no initializer, so it stays default(DateTimeOffset) unless the creator sets it.
/// </summary>
public sealed record ApprovalDecisionEnvelope
{
    [Display(Name = "Schema Version")]
    public string SchemaVersion { get; init; } = "1.0";

    [Display(Name = "Request")]
    public string RequestId { get; init; } = "";

    /// <summary>
    /// Unless overridden, the decider is recorded as the generic app user rather than a specific
    /// identity.
    /// </summary>
    [Display(Name = "Decided By")]
    public string DecidedBy { get; init; } = "GaldeVo Connect User";

    [Display(Name = "Decided Utc")]
    public DateTimeOffset DecidedUtc { get; init; }

    [Display(Name = "Decision")]
    public ApprovalDecision Decision { get; init; }

    [Display(Name = "Reason")]
    public string Reason { get; init; } = "";
}

/// <summary>
/// Carries both the revoked grant and the originating request, so either id can be used to
/// correlate the event.
/// </summary>
public sealed record RevocationEventEnvelope
{
    [Display(Name = "Schema Version")]
    public string SchemaVersion { get; init; } = "1.0";

    [Display(Name = "Grant")]
    public string GrantId { get; init; } = "";

    [Display(Name = "Request")]
    public string RequestId { get; init; } = "";

    [Display(Name = "Revoked By")]
    public string RevokedBy { get; init; } = "GaldeVo Connect User";

    [Display(Name = "Revoked Utc")]
    public DateTimeOffset RevokedUtc { get; init; }

    [Display(Name = "Scope Summary")]
    public string ScopeSummary { get; init; } = "";
}

public sealed record TalkBackRequest
{
    [Display(Name = "Talk Back Request")]
    public string TalkBackRequestId { get; init; } = "";

    /// <summary>
    /// Defaults to the anchor-write-blocked type, so a request created without RequestType reports
    /// that kind.
    /// </summary>
    [Display(Name = "Request Type")]
    public string RequestType { get; init; } = "UAI-1.AnchorWriteBlocked";

    [Display(Name = "Triggering Context")]
    public string TriggeringContext { get; init; } = "";

    [Display(Name = "Blocked Operation")]
    public string BlockedOperation { get; init; } = "";

    [Display(Name = "No Op Justification")]
    public string NoOpJustification { get; init; } = "";

    [Display(Name = "Created Utc")]
    public DateTimeOffset CreatedUtc { get; init; }
}
