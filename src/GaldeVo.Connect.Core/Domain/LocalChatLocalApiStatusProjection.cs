/*
 * Turns a chat turn, with or without a worker session, or an already started provider turn into a
 * read-only status of local API state. Both paths build stream activation evidence from a provider
 * outcome, runtime readiness and the session. FromEvidence then copies the evidence's flags,
 * bindings, streaming readiness and findings, and adds a summary text. For a chat turn,
 * ResolveProviderOutcome first maps the chat outcome and session state to a provider outcome,
 * while a started turn already carries one.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalChatLocalApiStatusProjection(
    bool RuntimeLocalApiEnabled,
    LocalModelLocalApiBinding RuntimeLocalApiBinding,
    bool LocalApiEnabled,
    LocalModelLocalApiBinding LocalApiBinding,
    bool StreamingReady,
    string StatusSummary,
    IReadOnlyList<string> Findings)
{
    /// <summary>
    /// Shared instance whose summary and single finding match the text BuildStatusSummary returns
    /// when the runtime local API is off.
    /// </summary>
    public static LocalChatLocalApiStatusProjection DisabledByDefault { get; } = new(
        RuntimeLocalApiEnabled: false,
        RuntimeLocalApiBinding: LocalModelLocalApiBinding.Disabled,
        LocalApiEnabled: false,
        LocalApiBinding: LocalModelLocalApiBinding.Disabled,
        StreamingReady: false,
        StatusSummary: "Local API is disabled by default for chat turns.",
        Findings: ["Local API is disabled by default for chat turns."]);

    public static LocalChatLocalApiStatusProjection Create(LocalChatTurnResult turn)
    {
        // With a null session, a ReadyForWorker turn resolves to WorkerApprovalRequired instead of
        // StreamingReady.
        return Create(turn, null);
    }

    public static LocalChatLocalApiStatusProjection Create(
        LocalChatTurnResult turn,
        LocalModelWorkerSessionStartResult? workerSession)
    {
        ArgumentNullException.ThrowIfNull(turn);

        var providerOutcome = ResolveProviderOutcome(turn, workerSession);
        var providerEvidence = LocalModelProviderLocalApiStreamActivationEvidence.Create(
            providerOutcome,
            turn.RuntimeReadiness,
            workerSession);

        return FromEvidence(providerEvidence);
    }

    public static LocalChatLocalApiStatusProjection Create(
        LocalModelProviderTurnStartResult startedTurn)
    {
        ArgumentNullException.ThrowIfNull(startedTurn);

        var providerEvidence = LocalModelProviderLocalApiStreamActivationEvidence.Create(
            startedTurn.Outcome,
            startedTurn.ChatTurn.RuntimeReadiness,
            startedTurn.WorkerSession);

        return FromEvidence(providerEvidence);
    }

    private static LocalChatLocalApiStatusProjection FromEvidence(
        LocalModelProviderLocalApiStreamActivationEvidence evidence)
    {
        ArgumentNullException.ThrowIfNull(evidence);

        return new LocalChatLocalApiStatusProjection(
            evidence.RuntimeLocalApiEnabled,
            evidence.RuntimeLocalApiBinding,
            evidence.ProviderLocalApiEnabled,
            evidence.ProviderLocalApiBinding,
            evidence.StreamingReady,
            BuildStatusSummary(evidence),
            evidence.Findings);
    }

    private static LocalModelProviderTurnOutcome ResolveProviderOutcome(
        LocalChatTurnResult turn,
        LocalModelWorkerSessionStartResult? workerSession)
    {
        // Streaming counts as ready only when the turn is ready for a worker and the session both
        // has streaming enabled and is in Ready or Streaming.
        var workerStreamingReady = turn.Outcome == LocalChatTurnOutcome.ReadyForWorker
            && workerSession?.StreamingEnabled == true
            && workerSession.State is LocalModelWorkerSessionState.Ready or LocalModelWorkerSessionState.Streaming;

        if (workerStreamingReady)
        {
            return LocalModelProviderTurnOutcome.StreamingReady;
        }

        // Without streaming readiness, a ReadyForWorker turn with no session still needs worker
        // approval. One whose session is not streaming-ready is blocked at worker start, and any
        // other outcome maps to Blocked.
        return turn.Outcome switch
        {
            LocalChatTurnOutcome.RuntimeApprovalRequired
                => LocalModelProviderTurnOutcome.RuntimeApprovalRequired,
            LocalChatTurnOutcome.ReadyForWorker when workerSession is null
                => LocalModelProviderTurnOutcome.WorkerApprovalRequired,
            LocalChatTurnOutcome.ReadyForWorker
                => LocalModelProviderTurnOutcome.WorkerStartBlocked,
            _ => LocalModelProviderTurnOutcome.Blocked,
        };
    }

    private static string BuildStatusSummary(
        LocalModelProviderLocalApiStreamActivationEvidence evidence)
    {
        // Rejected evidence overrides any enabled flag, then the provider binding chooses the
        // text, then the runtime flag separates disabled from held closed.
        if (!evidence.IsAccepted)
        {
            return "Local API activation blocked by local binding safety evidence.";
        }

        if (evidence.ProviderLocalApiEnabled)
        {
            return evidence.ProviderLocalApiBinding switch
            {
                LocalModelLocalApiBinding.NamedPipe
                    => "Local API active for this streaming turn via a named pipe.",
                LocalModelLocalApiBinding.Loopback127001
                    => "Local API active for this streaming turn via 127.0.0.1 loopback.",
                _ => "Local API activation blocked by local binding safety evidence.",
            };
        }

        if (!evidence.RuntimeLocalApiEnabled)
        {
            return "Local API is disabled by default for chat turns.";
        }

        // Reached only when the runtime flag is on and the provider flag is off.
        return "Local API selected at the runtime gate and held closed until worker streaming readiness.";
    }
}
