using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Represents a security audit event of galdevo access without secret material.
/// </summary>
public sealed record AuditEvent
{
    /// <summary>
    /// Gets or initializes the unique event identifier.
    /// </summary>
    [Display(Name = "Event")]
    public string EventId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the event Type.
    /// </summary>
    [Display(Name = "Event Type")]
    public AuditEventType EventType { get; init; }

    /// <summary>
    /// Gets the text Actor.
    /// </summary>
    [Display(Name = "Actor")]
    public string Actor { get; init; } = "GaldeVo Connect";

    /// <summary>
    /// Gets the Utc Timestamp.
    /// </summary>
    [Display(Name = "Utc Timestamp")]
    public DateTimeOffset UtcTimestamp { get; init; }

    /// <summary>
    /// Gets or sets the request id.
    /// </summary>
    [Display(Name = "Request")]
    public string? RequestId { get; init; }

    /// <summary>
    /// Gets the decision.
    /// </summary>
    [Display(Name = "Decision")]
    public ApprovalDecision Decision { get; init; }

    /// <summary>
    /// Gets the scope Summary.
    /// </summary>
    [Display(Name = "Scope Summary")]
    public string ScopeSummary { get; init; } = string.Empty;

    /// <summary>
    /// Gets the redaction Status.
    /// </summary>
    [Display(Name = "Redaction Status")]
    public string RedactionStatus { get; init; } = "No sensitive data persisted.";

    /// <summary>
    /// Gets the details.
    /// </summary>
    [Display(Name = "Details")]
    public Dictionary<string, string> Details { get; init; } = new();

    /// <summary>
    /// Creates create.
    /// </summary>
    /// <returns>Creates a new result value.</returns>
    public static AuditEvent Create(
        AuditEventType eventType,
        string actor,
        DateTimeOffset utcTimestamp,
        string? requestId = null,
        ApprovalDecision decision = ApprovalDecision.None,
        string scopeSummary = "",
        string redactionStatus = "No sensitive data persisted.",
        Dictionary<string, string>? details = null)
    {
        // The check is on the offset, not on whether the instant is correct. A local time with a
        // nonzero offset is rejected even when it names the same instant.
        if (utcTimestamp.Offset != TimeSpan.Zero)
        {
            throw new ArgumentException("Audit timestamps must use UTC offsets.", nameof(utcTimestamp));
        }

        // Each call creates a new "evt-" id from a GUID in 32-digit format, so calling Create
        // twice for one change records two separate events.
        return new AuditEvent
        {
            EventId = $"evt-{Guid.NewGuid():N}",
            EventType = eventType,
            Actor = actor,
            UtcTimestamp = utcTimestamp,
            RequestId = requestId,
            Decision = decision,
            ScopeSummary = scopeSummary,
            RedactionStatus = redactionStatus,
            Details = details ?? new Dictionary<string, string>()
        };
    }
}
