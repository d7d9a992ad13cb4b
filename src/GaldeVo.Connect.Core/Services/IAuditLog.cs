/*
 * Append and query contract for audit events. ListAsync and ExportJsonAsync take the same optional
 * type and time-range filters; in JsonFileAuditLog, null means no filter.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IAuditLog
{
    Task AppendAsync(AuditEvent auditEvent, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<AuditEvent>> ListAsync(
        AuditEventType? eventType = null,
        DateTimeOffset? fromUtc = null,
        DateTimeOffset? toUtc = null,
        CancellationToken cancellationToken = default);

    Task<string> ExportJsonAsync(
        AuditEventType? eventType = null,
        DateTimeOffset? fromUtc = null,
        DateTimeOffset? toUtc = null,
        CancellationToken cancellationToken = default);
}
