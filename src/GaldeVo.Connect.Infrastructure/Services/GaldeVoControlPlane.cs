using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// The in-process control plane that the agent's gRPC service answers from: agent status,
/// permission requests, grants, decisions and revocations through the permission manifest service,
/// audit events from the audit log, and feature flags.
/// </summary>
public sealed class GaldeVoControlPlane : IGaldeVoControlPlane
{
    private readonly IPermissionManifestService permissionService;
    private readonly IPermissionManifestStore manifestStore;
    private readonly IAuditLog auditLog;
    private readonly IFeatureFlagService featureFlagService;
    private readonly IUtcClock clock;

    public GaldeVoControlPlane(
        IPermissionManifestService permissionService,
        IPermissionManifestStore manifestStore,
        IAuditLog auditLog,
        IFeatureFlagService featureFlagService,
        IUtcClock clock)
    {
        this.permissionService = permissionService;
        this.manifestStore = manifestStore;
        this.auditLog = auditLog;
        this.featureFlagService = featureFlagService;
        this.clock = clock;
    }

    public Task<AgentStatus> GetAgentStatusAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(AgentStatus.CreateSafeDefault(clock.UtcNow()));
    }

    public async Task<IReadOnlyList<LocalPermissionRequest>> ListPermissionRequestsAsync(bool pendingOnly, CancellationToken cancellationToken = default)
    {
        if (pendingOnly)
        {
            return await permissionService.ListPendingRequestsAsync(cancellationToken).ConfigureAwait(false);
        }

        var document = await manifestStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        return document.Requests;
    }

    public Task<IReadOnlyList<LocalPermissionGrant>> ListApprovedGrantsAsync(CancellationToken cancellationToken = default) =>
        permissionService.ListApprovedGrantsAsync(cancellationToken);

    public Task<ApprovalDecisionEnvelope> SubmitPermissionDecisionAsync(string requestId, ApprovalDecision decision, string decidedBy, CancellationToken cancellationToken = default) =>
        permissionService.SubmitDecisionAsync(requestId, decision, decidedBy, cancellationToken);

    public Task<IReadOnlyList<AuditEvent>> ListAuditEventsAsync(AuditEventType? eventType = null, DateTimeOffset? fromUtc = null, DateTimeOffset? toUtc = null, CancellationToken cancellationToken = default) =>
        auditLog.ListAsync(eventType, fromUtc, toUtc, cancellationToken);

    public Task<RevocationEventEnvelope> RevokePermissionAsync(string grantId, string revokedBy, CancellationToken cancellationToken = default) =>
        permissionService.RevokeGrantAsync(grantId, revokedBy, cancellationToken);

    public Task<IReadOnlyList<AppFeatureFlag>> GetFeatureFlagsAsync(CancellationToken cancellationToken = default) =>
        featureFlagService.ListAsync(cancellationToken);
}
