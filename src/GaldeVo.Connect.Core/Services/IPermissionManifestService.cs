/*
 * Declares the local permission workflow. Three factory calls create LocalPermissionRequest
 * records for folder reads, localhost fetches and command executions. A decision on a request id
 * yields an approval envelope. Approved grants can be listed and revoked one at a time or all at
 * once. Remote desktop action scopes are authorized through this same service.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IPermissionManifestService
{
    /// <summary>
    /// Each Create call puts its CancellationToken before the optional trustedAutoApprovalTarget. A
    /// caller that sets the target but not the token must name the argument or pass default.
    /// </summary>
    Task<LocalPermissionRequest> CreateFolderReadRequestAsync(
        string folderPath,
        string requestedBy,
        CancellationToken cancellationToken = default,
        LocalTrustedAutoApprovalRequestTarget? trustedAutoApprovalTarget = null);

    Task<LocalPermissionRequest> CreateLocalhostFetchRequestAsync(
        string host,
        int port,
        string path,
        string requestedBy,
        CancellationToken cancellationToken = default,
        LocalTrustedAutoApprovalRequestTarget? trustedAutoApprovalTarget = null);

    Task<LocalPermissionRequest> CreateCommandExecutionRequestAsync(
        string loadSessionId,
        string wikiRootId,
        string actionId,
        string gateReceiptSha256,
        string requestedBy,
        CancellationToken cancellationToken = default,
        LocalTrustedAutoApprovalRequestTarget? trustedAutoApprovalTarget = null);

    /// <summary>
    /// Returns the same result type as IDorteRioActionAuthorizationService but takes only a scope
    /// and an observation time.
    /// </summary>
    Task<DorteRioActionAuthorizationResult> AuthorizeRemoteDesktopActionAsync(
        RemoteDesktopActionScope scope,
        DateTimeOffset observedUtc,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<LocalPermissionRequest>> ListPendingRequestsAsync(CancellationToken cancellationToken = default);

    Task<IReadOnlyList<LocalPermissionGrant>> ListApprovedGrantsAsync(CancellationToken cancellationToken = default);

    Task<ApprovalDecisionEnvelope> SubmitDecisionAsync(
        string requestId,
        ApprovalDecision decision,
        string decidedBy,
        CancellationToken cancellationToken = default);

    Task<RevocationEventEnvelope> RevokeGrantAsync(
        string grantId,
        string revokedBy,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns an int, not the per-grant RevocationEventEnvelope that RevokeGrantAsync gives.
    /// </summary>
    Task<int> RevokeAllAsync(string revokedBy, CancellationToken cancellationToken = default);
}
