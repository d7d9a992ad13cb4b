using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.Services;

/// <summary>
/// Handles a galdevo link that opened the app: the link is parsed against the scenario
/// allowlist, a rejected link is audited and files nothing, and an accepted one files a pending
/// inbox request with its request room. A DorteRio handoff link also claims its remote session
/// for that request; a claim the broker refuses denies that request and is audited as a rejected
/// link is.
/// </summary>
public sealed class ProtocolActivationService
{
    private const string Actor = "GaldeVo Connect Protocol Activation";
    private readonly IProtocolActivationParser parser;
    private readonly IAgentInboxService inboxService;
    private readonly IRequestRoomService requestRoomService;
    private readonly IDorteRioActiveSessionService dorteRioSessionService;
    private readonly ISettingsStore settingsStore;
    private readonly IAuditLog auditLog;
    private readonly IUtcClock clock;

    public ProtocolActivationService(
        IProtocolActivationParser parser,
        IAgentInboxService inboxService,
        IRequestRoomService requestRoomService,
        IDorteRioActiveSessionService dorteRioSessionService,
        ISettingsStore settingsStore,
        IAuditLog auditLog,
        IUtcClock clock)
    {
        this.parser = parser;
        this.inboxService = inboxService;
        this.requestRoomService = requestRoomService;
        this.dorteRioSessionService = dorteRioSessionService;
        this.settingsStore = settingsStore;
        this.auditLog = auditLog;
        this.clock = clock;
    }

    public async Task<ProtocolActivationResult> HandleAsync(string activationUri, CancellationToken cancellationToken = default)
    {
        var activation = parser.Parse(activationUri);
        // The time is read once and reused for the inbox request, the room, the audit events and
        // any deny decision, so every record of this activation shares one timestamp.
        var now = clock.UtcNow();
        // An accepted parse that carries no request is treated as a rejection, so the code below
        // can rely on a non-null request.
        if (!activation.IsAccepted || activation.Request is null)
        {
            return await RejectAsync(activation.RejectionReason, now, cancellationToken).ConfigureAwait(false);
        }

        var handoff = activation.Request.DorteRioHandoff;
        var request = await inboxService.CreateFromScenarioAsync(
            activation.Request.ScenarioKey,
            handoff?.Origin ?? string.Empty,
            AgentInboxRequestSource.ProtocolActivation,
            now,
            cancellationToken).ConfigureAwait(false);
        await requestRoomService.GetOrCreateAsync(request.RequestId, now, cancellationToken).ConfigureAwait(false);
        await auditLog.AppendAsync(AuditEvent.Create(
            AuditEventType.PreviewRequestReceived,
            Actor,
            now,
            request.RequestId,
            ApprovalDecision.Required,
            request.ScopeSummary,
            details: new Dictionary<string, string>
            {
                ["scenario"] = request.ScenarioKey,
                ["source"] = activation.Request.Source,
                ["dorteRioHandoff"] = (handoff is not null).ToString().ToLowerInvariant(),
            }), cancellationToken).ConfigureAwait(false);

        // The request, its room and the received audit event already exist at this point. A
        // refused claim therefore denies the filed request rather than undoing it.
        if (handoff is not null)
        {
            // Settings are loaded only when a handoff needs them.
            var settings = await settingsStore.LoadAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await dorteRioSessionService.StartSessionAsync(handoff, request, settings, now, cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException exception)
            {
                // Only HttpRequestException counts as a refusal. Any other exception from the
                // claim reaches the caller and leaves the request pending.
                var reason = "DorteRio refused the session claim: " + exception.Message;
                await inboxService.SubmitDecisionAsync(request.RequestId, AgentInboxRequestDecision.Deny, Actor, now, reason, cancellationToken).ConfigureAwait(false);
                // The result carries no request even though one was filed and then denied.
                return await RejectAsync(reason, now, cancellationToken).ConfigureAwait(false);
            }
        }

        return new ProtocolActivationResult { Request = request };
    }

    /// <summary>
    /// The rejected link itself is not recorded, only the reason.
    /// </summary>
    private async Task<ProtocolActivationResult> RejectAsync(string reason, DateTimeOffset now, CancellationToken cancellationToken)
    {
        await auditLog.AppendAsync(AuditEvent.Create(
            AuditEventType.PreviewProtocolActivationRejected,
            Actor,
            now,
            decision: ApprovalDecision.Blocked,
            scopeSummary: reason), cancellationToken).ConfigureAwait(false);
        return new ProtocolActivationResult();
    }
}
