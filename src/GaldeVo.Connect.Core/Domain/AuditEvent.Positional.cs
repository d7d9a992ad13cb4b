/*
 * Positional audit event. Event type, actor and summary are required, and every other field is an
 * optional string that defaults to null.
 */
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

public sealed record AuditEvent(
    AuditEventType EventType,
    string Actor,
    string Summary,
    string? IpAddress = null,
    string? Method = null,
    string? RequestPath = null,
    string? RequestedPath = null,
    string? Outcome = null,
    string? Reason = null,
    string? RequestId = null,
    string? CorrelationId = null,
    string? PolicyVersion = null,
    string? AppVersion = null,
    string? ProjectSessionId = null);
