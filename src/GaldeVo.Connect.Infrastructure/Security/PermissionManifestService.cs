using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Security;

/// <summary>
/// Creates, decides and revokes local permission requests over the manifest store. Requests live
/// fifteen minutes and a grant ends with its request; every change is audited. Trusted-machine auto
/// approval applies only when the owner's settings make the policy active, and never to command
/// execution, which always waits for the owner.
/// </summary>
public sealed class PermissionManifestService : IPermissionManifestService
{
    private const string Actor = "GaldeVo Connect Permissions";
    private const string AutoApprovalActor = "Trusted-machine auto approval";
    private static readonly TimeSpan RequestLifetime = TimeSpan.FromMinutes(15);

    private readonly IPermissionManifestStore store;
    private readonly ISettingsStore settingsStore;
    private readonly IAuditLog auditLog;
    private readonly IUtcClock clock;
    private readonly SemaphoreSlim gate = new(1, 1);

    public PermissionManifestService(
        IPermissionManifestStore store,
        ISettingsStore settingsStore,
        IAuditLog auditLog,
        IUtcClock clock)
    {
        this.store = store;
        this.settingsStore = settingsStore;
        this.auditLog = auditLog;
        this.clock = clock;
    }

    public Task<LocalPermissionRequest> CreateFolderReadRequestAsync(
        string folderPath,
        string requestedBy,
        CancellationToken cancellationToken = default,
        LocalTrustedAutoApprovalRequestTarget? trustedAutoApprovalTarget = null) =>
        CreateRequestAsync(
            PermissionRequestTypes.FolderRead,
            new FolderReadScope { FolderPath = folderPath?.Trim() ?? string.Empty },
            requestedBy,
            "Read access to one local folder; metadata only, nothing leaves this computer.",
            trustedAutoApprovalTarget,
            clock.UtcNow(),
            cancellationToken);

    public Task<LocalPermissionRequest> CreateLocalhostFetchRequestAsync(
        string host,
        int port,
        string path,
        string requestedBy,
        CancellationToken cancellationToken = default,
        LocalTrustedAutoApprovalRequestTarget? trustedAutoApprovalTarget = null) =>
        CreateRequestAsync(
            PermissionRequestTypes.LocalhostFetch,
            new LocalhostFetchScope { Host = host?.Trim() ?? string.Empty, Port = port, Path = path?.Trim() ?? string.Empty },
            requestedBy,
            "HTTP fetch from one loopback address and path prefix on this computer.",
            trustedAutoApprovalTarget,
            clock.UtcNow(),
            cancellationToken);

    public Task<LocalPermissionRequest> CreateCommandExecutionRequestAsync(
        string loadSessionId,
        string wikiRootId,
        string actionId,
        string gateReceiptSha256,
        string requestedBy,
        CancellationToken cancellationToken = default,
        LocalTrustedAutoApprovalRequestTarget? trustedAutoApprovalTarget = null) =>
        CreateRequestAsync(
            PermissionRequestTypes.CommandExecution,
            new CommandExecutionScope
            {
                LoadSessionId = loadSessionId?.Trim() ?? string.Empty,
                WikiRootId = wikiRootId?.Trim() ?? string.Empty,
                ActionId = actionId?.Trim() ?? string.Empty,
                GateReceiptSha256 = gateReceiptSha256?.Trim() ?? string.Empty
            },
            requestedBy,
            "One scoped local action for a named load session and wiki root; requires explicit owner approval.",
            trustedAutoApprovalTarget,
            clock.UtcNow(),
            cancellationToken);

    /// <summary>
    /// Approved when an active grant covers this exact scope, or when the active trusted-machine
    /// policy approves every target app and category of a fully resolved scope (a grant is then
    /// recorded). Otherwise the scope waits for the owner as a pending request, made once per
    /// scope. A scope that fails validation is blocked.
    /// </summary>
    public async Task<DorteRioActionAuthorizationResult> AuthorizeRemoteDesktopActionAsync(
        RemoteDesktopActionScope scope,
        DateTimeOffset observedUtc,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(scope);
        var validation = PermissionRequestValidator.ValidateRemoteDesktopActionScope(scope);
        if (!validation.IsValid)
        {
            return new DorteRioActionAuthorizationResult
            {
                Status = "blocked",
                DisplayMessage = "The protected remote action was rejected: " + string.Join(" ", validation.Errors),
                Scope = scope
            };
        }

        var document = await store.LoadAsync(cancellationToken).ConfigureAwait(false);
        var grant = document.Grants.FirstOrDefault(candidate =>
            candidate.Scope is RemoteDesktopActionScope granted && SameScope(granted, scope) && candidate.IsActiveAt(observedUtc));
        if (grant is not null)
        {
            return Result("approved", grant.RequestId, false, "The owner approved this protected remote action.", scope);
        }

        var pending = document.Requests.FirstOrDefault(candidate =>
            IsPendingAt(candidate, observedUtc) && candidate.Scope is RemoteDesktopActionScope requested && SameScope(requested, scope));
        if (pending is not null)
        {
            return Result("pending", pending.RequestId, false, "Waiting for the owner to approve this protected remote action.", scope);
        }

        var policy = LocalTrustedAutoApprovalPolicy.Create(await settingsStore.LoadAsync(cancellationToken).ConfigureAwait(false));
        var autoApproved = scope.AllTargetsResolved
            && scope.TargetAppIds.All(appId => policy.IsAppAutoApproved(appId).IsAutoApproved)
            && scope.TargetCategoryIds.All(categoryId => policy.IsCategoryAutoApproved(categoryId).IsAutoApproved);
        var request = await CreateRequestAsync(
            PermissionRequestTypes.RemoteDesktopAction,
            scope,
            "DorteRio protected remote session",
            "Protected remote desktop steps bound to one exact instruction; they act on local apps as the signed-in user.",
            null,
            observedUtc,
            cancellationToken,
            autoApproved).ConfigureAwait(false);
        return request.Status == PermissionRequestStatus.Approved
            ? Result("approved", request.RequestId, true, "Approved by the trusted-machine auto approval policy.", scope)
            : Result("pending", request.RequestId, false, "Waiting for the owner to approve this protected remote action.", scope);
    }

    public async Task<IReadOnlyList<LocalPermissionRequest>> ListPendingRequestsAsync(CancellationToken cancellationToken = default)
    {
        var now = clock.UtcNow();
        var document = await store.LoadAsync(cancellationToken).ConfigureAwait(false);
        return document.Requests.Where(request => IsPendingAt(request, now)).ToArray();
    }

    /// <summary>
    /// Every grant ever approved, revoked and expired ones included.
    /// </summary>
    public async Task<IReadOnlyList<LocalPermissionGrant>> ListApprovedGrantsAsync(CancellationToken cancellationToken = default)
    {
        var document = await store.LoadAsync(cancellationToken).ConfigureAwait(false);
        return document.Grants;
    }

    /// <summary>
    /// Only a pending, unexpired request can be decided; approving it records a grant.
    /// </summary>
    public async Task<ApprovalDecisionEnvelope> SubmitDecisionAsync(
        string requestId,
        ApprovalDecision decision,
        string decidedBy,
        CancellationToken cancellationToken = default)
    {
        var status = decision switch
        {
            ApprovalDecision.Approved => PermissionRequestStatus.Approved,
            ApprovalDecision.Denied => PermissionRequestStatus.Denied,
            ApprovalDecision.Revoked => PermissionRequestStatus.Revoked,
            ApprovalDecision.Blocked => PermissionRequestStatus.Blocked,
            _ => throw new ArgumentException("A permission decision must approve, deny, revoke or block.", nameof(decision))
        };
        var now = clock.UtcNow();
        LocalPermissionRequest decided;
        LocalPermissionGrant? grant = null;
        await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var document = await store.LoadAsync(cancellationToken).ConfigureAwait(false);
            var request = FindRequest(document, requestId);
            if (!IsPendingAt(request, now))
            {
                throw new InvalidOperationException($"Permission request {request.RequestId} is no longer pending.");
            }

            decided = request.WithDecision(status, decision);
            grant = decision == ApprovalDecision.Approved ? LocalPermissionGrant.FromRequest(decided, now) : null;
            await store.SaveAsync(Replace(document, decided, grant), cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            gate.Release();
        }

        await AuditDecisionAsync(decided, decidedBy, now, cancellationToken).ConfigureAwait(false);
        return new ApprovalDecisionEnvelope
        {
            RequestId = decided.RequestId,
            DecidedBy = decidedBy,
            DecidedUtc = now,
            Decision = decision,
            Reason = grant is null
                ? $"{decision} locally; no grant was recorded."
                : $"Approved locally; grant {grant.GrantId} ends {grant.ExpiresUtc:O}."
        };
    }

    /// <summary>
    /// Revoking a grant that is already revoked returns its first revocation and audits nothing new.
    /// </summary>
    public async Task<RevocationEventEnvelope> RevokeGrantAsync(
        string grantId,
        string revokedBy,
        CancellationToken cancellationToken = default)
    {
        var now = clock.UtcNow();
        LocalPermissionGrant grant;
        await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var document = await store.LoadAsync(cancellationToken).ConfigureAwait(false);
            grant = document.Grants.FirstOrDefault(candidate => string.Equals(candidate.GrantId, grantId, StringComparison.Ordinal))
                ?? throw new KeyNotFoundException($"Permission grant {grantId} was not found.");
            if (grant.RevokedUtc is not null)
            {
                return Revocation(grant, grant.RevokedUtc.Value, revokedBy);
            }

            grant = grant with { RevokedUtc = now };
            await store.SaveAsync(Revoke(document, [grant]), cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            gate.Release();
        }

        await AuditRevocationAsync(grant, revokedBy, now, cancellationToken).ConfigureAwait(false);
        return Revocation(grant, now, revokedBy);
    }

    /// <summary>
    /// Revokes every grant still active now.
    /// </summary>
    public async Task<int> RevokeAllAsync(string revokedBy, CancellationToken cancellationToken = default)
    {
        var now = clock.UtcNow();
        IReadOnlyList<LocalPermissionGrant> revoked;
        await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var document = await store.LoadAsync(cancellationToken).ConfigureAwait(false);
            revoked = document.Grants.Where(grant => grant.IsActiveAt(now)).Select(grant => grant with { RevokedUtc = now }).ToArray();
            if (revoked.Count > 0)
            {
                await store.SaveAsync(Revoke(document, revoked), cancellationToken).ConfigureAwait(false);
            }
        }
        finally
        {
            gate.Release();
        }

        foreach (var grant in revoked)
        {
            await AuditRevocationAsync(grant, revokedBy, now, cancellationToken).ConfigureAwait(false);
        }

        return revoked.Count;
    }

    private async Task<LocalPermissionRequest> CreateRequestAsync(
        string requestType,
        LocalPermissionScope scope,
        string requestedBy,
        string riskSummary,
        LocalTrustedAutoApprovalRequestTarget? target,
        DateTimeOffset createdUtc,
        CancellationToken cancellationToken,
        bool? autoApproved = null)
    {
        var request = new LocalPermissionRequest
        {
            RequestId = $"req-{Guid.NewGuid():N}",
            RequestedBy = string.IsNullOrWhiteSpace(requestedBy) ? new LocalPermissionRequest().RequestedBy : requestedBy.Trim(),
            CreatedUtc = createdUtc,
            ExpiresUtc = createdUtc + RequestLifetime,
            RequestType = requestType,
            Scope = scope,
            RiskSummary = riskSummary,
            TrustedAutoApprovalAppId = target?.AppId ?? string.Empty,
            TrustedAutoApprovalCategoryId = target?.CategoryId ?? string.Empty
        };
        var validation = PermissionRequestValidator.Validate(request);
        if (!validation.IsValid)
        {
            throw new ArgumentException(string.Join(" ", validation.Errors));
        }

        if (autoApproved is null && target is { HasTarget: true } && requestType != PermissionRequestTypes.CommandExecution)
        {
            var settings = await settingsStore.LoadAsync(cancellationToken).ConfigureAwait(false);
            autoApproved = target.Evaluate(LocalTrustedAutoApprovalPolicy.Create(settings)).IsAutoApproved;
        }

        var approved = autoApproved == true ? request.WithDecision(PermissionRequestStatus.Approved, ApprovalDecision.Approved) : null;
        await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var document = await store.LoadAsync(cancellationToken).ConfigureAwait(false);
            var grant = approved is null ? null : LocalPermissionGrant.FromRequest(approved, createdUtc);
            await store.SaveAsync(Replace(document, approved ?? request, grant), cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            gate.Release();
        }

        await auditLog.AppendAsync(
            AuditEvent.Create(
                AuditEventType.PermissionRequested,
                request.RequestedBy,
                createdUtc,
                request.RequestId,
                scopeSummary: request.ScopeSummary,
                details: new Dictionary<string, string> { ["requestType"] = requestType }),
            cancellationToken).ConfigureAwait(false);
        if (approved is not null)
        {
            await AuditDecisionAsync(approved, AutoApprovalActor, createdUtc, cancellationToken).ConfigureAwait(false);
        }

        return approved ?? request;
    }

    private Task AuditDecisionAsync(LocalPermissionRequest request, string decidedBy, DateTimeOffset decidedUtc, CancellationToken cancellationToken) =>
        auditLog.AppendAsync(
            AuditEvent.Create(
                AuditEventType.PermissionDecision,
                string.IsNullOrWhiteSpace(decidedBy) ? Actor : decidedBy,
                decidedUtc,
                request.RequestId,
                request.Decision,
                request.ScopeSummary,
                details: new Dictionary<string, string> { ["requestType"] = request.RequestType, ["status"] = request.Status.ToString() }),
            cancellationToken);

    private Task AuditRevocationAsync(LocalPermissionGrant grant, string revokedBy, DateTimeOffset revokedUtc, CancellationToken cancellationToken) =>
        auditLog.AppendAsync(
            AuditEvent.Create(
                AuditEventType.PermissionRevoked,
                string.IsNullOrWhiteSpace(revokedBy) ? Actor : revokedBy,
                revokedUtc,
                grant.RequestId,
                ApprovalDecision.Revoked,
                grant.ScopeSummary,
                details: new Dictionary<string, string> { ["grantId"] = grant.GrantId }),
            cancellationToken);

    private static bool IsPendingAt(LocalPermissionRequest request, DateTimeOffset observedUtc) =>
        request.Status == PermissionRequestStatus.Pending && request.ExpiresUtc > observedUtc;

    private static LocalPermissionRequest FindRequest(PermissionManifestDocument document, string requestId) =>
        document.Requests.FirstOrDefault(request => string.Equals(request.RequestId, requestId, StringComparison.Ordinal))
        ?? throw new KeyNotFoundException($"Permission request {requestId} was not found.");

    /// <summary>
    /// Puts the request in place of the one with its id (or adds it) and adds the grant, if any,
    /// in place of one with the same grant id.
    /// </summary>
    private static PermissionManifestDocument Replace(PermissionManifestDocument document, LocalPermissionRequest request, LocalPermissionGrant? grant) =>
        document with
        {
            Requests = [.. document.Requests.Where(existing => existing.RequestId != request.RequestId), request],
            Grants = grant is null
                ? document.Grants
                : [.. document.Grants.Where(existing => existing.GrantId != grant.GrantId), grant]
        };

    /// <summary>
    /// Stores the revoked grants and marks the requests they came from revoked.
    /// </summary>
    private static PermissionManifestDocument Revoke(PermissionManifestDocument document, IReadOnlyList<LocalPermissionGrant> revoked)
    {
        var grantsById = revoked.ToDictionary(grant => grant.GrantId, StringComparer.Ordinal);
        var requestIds = revoked.Select(grant => grant.RequestId).ToHashSet(StringComparer.Ordinal);
        return document with
        {
            Grants = document.Grants.Select(grant => grantsById.GetValueOrDefault(grant.GrantId, grant)).ToArray(),
            Requests = document.Requests
                .Select(request => requestIds.Contains(request.RequestId)
                    ? request.WithDecision(PermissionRequestStatus.Revoked, ApprovalDecision.Revoked)
                    : request)
                .ToArray()
        };
    }

    private static RevocationEventEnvelope Revocation(LocalPermissionGrant grant, DateTimeOffset revokedUtc, string revokedBy) =>
        new()
        {
            GrantId = grant.GrantId,
            RequestId = grant.RequestId,
            RevokedBy = revokedBy,
            RevokedUtc = revokedUtc,
            ScopeSummary = grant.ScopeSummary
        };

    /// <summary>
    /// Two remote scopes match when they bind the same session, instruction and hash and name the
    /// same steps and targets.
    /// </summary>
    private static bool SameScope(RemoteDesktopActionScope left, RemoteDesktopActionScope right) =>
        left.RemoteSessionId == right.RemoteSessionId
        && left.InstructionId == right.InstructionId
        && left.InstructionSha256 == right.InstructionSha256
        && left.AllTargetsResolved == right.AllTargetsResolved
        && left.ToScopeSummary() == right.ToScopeSummary();

    private static DorteRioActionAuthorizationResult Result(string status, string requestId, bool autoApproved, string message, RemoteDesktopActionScope scope) =>
        new()
        {
            Status = status,
            PermissionRequestId = requestId,
            AutoApproved = autoApproved,
            DisplayMessage = message,
            Scope = scope
        };
}
