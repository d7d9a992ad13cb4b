/*
 * Reads feature flags, pending permission requests, approved grants and the audit log, one after
 * another, then returns a new DiagnosticSnapshot stamped with a single clock reading.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

/// <summary>
/// Builds a display-safe diagnostics snapshot from counts only: feature flags, pending permission
/// requests, active grants and audit events. No request, grant or event content is copied.
/// </summary>
public sealed class DiagnosticsSnapshotService : IDiagnosticsSnapshotService
{
    private readonly IUtcClock clock;
    private readonly IFeatureFlagService featureFlagService;
    private readonly IPermissionManifestService permissionService;
    private readonly IAuditLog auditLog;

    public DiagnosticsSnapshotService(
        IUtcClock clock,
        IFeatureFlagService featureFlagService,
        IPermissionManifestService permissionService,
        IAuditLog auditLog)
    {
        this.clock = clock;
        this.featureFlagService = featureFlagService;
        this.permissionService = permissionService;
        this.auditLog = auditLog;
    }

    public async Task<DiagnosticSnapshot> CreateSnapshotAsync(CancellationToken cancellationToken = default)
    {
        // Read once, so CreatedUtc, the agent status default and the grant activity test all use
        // the same instant.
        var now = clock.UtcNow();
        var featureFlags = await featureFlagService.ListAsync(cancellationToken).ConfigureAwait(false);
        // Each await finishes before the next read starts. The counts come from consecutive reads,
        // not one combined read.
        var pendingRequests = await permissionService.ListPendingRequestsAsync(cancellationToken).ConfigureAwait(false);
        var grants = await permissionService.ListApprovedGrantsAsync(cancellationToken).ConfigureAwait(false);
        // Called with no filters, so every audit event is loaded just to be counted.
        var auditEvents = await auditLog.ListAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
        // SnapshotId is "snapshot-" plus 32 hex digits. ActiveGrantCount keeps only grants for
        // which IsActiveAt(now) is true, so an approved grant that is not active at that instant
        // is left out.
        return new DiagnosticSnapshot
        {
            SnapshotId = $"snapshot-{Guid.NewGuid():N}",
            CreatedUtc = now,
            AgentStatus = AgentStatus.CreateSafeDefault(now),
            FeatureFlags = featureFlags,
            PermissionRequestCount = pendingRequests.Count,
            ActiveGrantCount = grants.Count(grant => grant.IsActiveAt(now)),
            AuditEventCount = auditEvents.Count,
        };
    }
}
