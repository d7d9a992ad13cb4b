using System.Runtime.CompilerServices;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// The app's local model provider: a turn is prepared by the chat session, started on the worker
/// that serves its contract and streamed from that worker process. A stream runs only for the
/// request its turn was started with, on a turn that is still ready, with the prompt pinned at
/// start; every other case ends in one Blocked terminal event. No provider API, hosted inference
/// or telemetry is used.
/// </summary>
public sealed class LocalModelProviderSdk : ILocalModelProviderSdk
{
    /// <summary>The fixed prompt of a smoke turn (UseDeterministicSmokePromptForWorker).</summary>
    internal const string DeterministicSmokePrompt = "Say hello in one short sentence.";

    private readonly ILocalChatSessionService chatSessions;
    private readonly ILocalModelWorkerHostManager workerHost;

    public LocalModelProviderSdk(ILocalChatSessionService chatSessions, ILocalModelWorkerHostManager workerHost)
    {
        this.chatSessions = chatSessions;
        this.workerHost = workerHost;
    }

    public LocalModelProviderBoundary GetBoundary() => new();

    public async Task<LocalModelProviderTurnStartResult> StartTurnAsync(LocalModelProviderTurnRequest request, DateTimeOffset generatedUtc, CancellationToken cancellationToken = default)
    {
        var chatTurn = await chatSessions.PrepareTurnAsync(new LocalChatTurnRequest
        {
            PromptText = request.UseDeterministicSmokePromptForWorker ? DeterministicSmokePrompt : request.PromptText,
            Sampling = request.Sampling,
            ContextWindowTokens = request.ContextWindowTokens,
            StructuredOutputRequired = request.StructuredOutputRequired,
            StructuredOutputSchemaJson = request.StructuredOutputSchemaJson,
            IncludeLoadedSolveliaProfileMemory = request.IncludeLoadedSolveliaProfileMemory,
            IncludeLongTermWikiMemory = request.IncludeLongTermWikiMemory,
            IncludeRegisteredLocalFileContext = request.IncludeRegisteredLocalFileContext,
            PersistPreparedTurnEvidence = request.PersistPreparedTurnEvidence,
            PromptAssemblyBudgetCharacters = request.PromptAssemblyBudgetCharacters,
            RequestedModelEntryId = request.RequestedModelEntryId,
            UserApprovedRuntimeStart = request.UserApprovedRuntimeStart,
            UserApprovedLocalApi = request.UserApprovedLocalApi,
            RequestedLocalApiBinding = request.RequestedLocalApiBinding,
            RuntimeOffloadPreference = request.RuntimeOffloadPreference,
            RuntimePreferredBackendId = request.RuntimePreferredBackendId,
            RuntimePreferredDeviceId = request.RuntimePreferredDeviceId,
            CancellationRequestedByUser = request.CancellationRequestedByUser
        }, generatedUtc, cancellationToken).ConfigureAwait(false);
        var readiness = chatTurn.RuntimeReadiness;
        var result = new LocalModelProviderTurnStartResult
        {
            GeneratedUtc = generatedUtc,
            Boundary = GetBoundary(),
            ChatTurn = chatTurn,
            ActiveEntryId = readiness.ActiveEntryId,
            WorkerContract = readiness.WorkerContract,
            PromptSha256 = chatTurn.PromptAssembly?.AssembledPromptSha256 ?? string.Empty,
            RequestHandoffSha256 = LocalModelProviderTurnRequestFingerprint.Create(request).Sha256,
            RuntimeExecutionAllowed = readiness.RuntimeExecutionAllowed,
            LocalApiEnabled = readiness.LocalApiEnabled,
            LocalApiBinding = readiness.LocalApiBinding,
            Findings = chatTurn.Findings
        };
        if (chatTurn.Outcome != LocalChatTurnOutcome.ReadyForWorker)
        {
            return result with
            {
                Outcome = chatTurn.Outcome == LocalChatTurnOutcome.RuntimeApprovalRequired
                    ? LocalModelProviderTurnOutcome.RuntimeApprovalRequired
                    : LocalModelProviderTurnOutcome.Blocked
            };
        }

        if (!request.UserApprovedWorkerStart)
        {
            return result with
            {
                Outcome = LocalModelProviderTurnOutcome.WorkerApprovalRequired,
                Findings = [.. result.Findings, "Provider SDK: the user must approve the worker start."]
            };
        }

        var session = await workerHost.StartSessionAsync(CreateSessionRequest(chatTurn, request.UserApprovedWorkerStart), generatedUtc, cancellationToken).ConfigureAwait(false);
        var ready = session.State == LocalModelWorkerSessionState.Ready;
        return result with
        {
            Outcome = ready ? LocalModelProviderTurnOutcome.StreamingReady : LocalModelProviderTurnOutcome.WorkerStartBlocked,
            WorkerSession = session,
            StreamingReady = ready && session.StreamingEnabled,
            CancellationEnabled = ready && session.CancellationEnabled,
            Findings = [.. result.Findings, .. session.Findings]
        };
    }

    public async IAsyncEnumerable<LocalModelWorkerStreamEvent> StreamTurnAsync(
        LocalModelProviderTurnStartResult startedTurn,
        LocalModelProviderTurnRequest request,
        DateTimeOffset generatedUtc,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var workerPrompt = startedTurn.ChatTurn.PromptAssembly?.AssembledPromptText ?? string.Empty;
        var findings = LocalModelProviderStreamRequestConsistencyEvidence.Create(startedTurn, request).Findings
            .Concat(LocalModelProviderStreamStartEvidence.Create(startedTurn).Findings)
            .Concat(LocalModelProviderPromptEvidence.ForStreamHandoff(startedTurn, workerPrompt).Findings)
            .Distinct(StringComparer.Ordinal)
            .ToList();
        if (findings.Count > 0)
        {
            yield return new LocalModelWorkerStreamEvent
            {
                SessionId = startedTurn.WorkerSession?.SessionId ?? string.Empty,
                Kind = LocalModelWorkerStreamEventKind.Blocked,
                Terminal = true,
                GeneratedUtc = generatedUtc,
                Findings = findings
            };
            yield break;
        }

        await foreach (var workerEvent in workerHost.StreamSessionAsync(
                           startedTurn.WorkerSession!,
                           CreateSessionRequest(startedTurn.ChatTurn, request.UserApprovedWorkerStart),
                           generatedUtc,
                           cancellationToken).ConfigureAwait(false))
        {
            yield return workerEvent;
        }
    }

    private static LocalModelWorkerSessionRequest CreateSessionRequest(LocalChatTurnResult chatTurn, bool userApprovedWorkerStart) => new()
    {
        PromptText = chatTurn.PromptAssembly?.AssembledPromptText ?? string.Empty,
        PreparedTurn = chatTurn,
        RuntimeArtifactExpectation = chatTurn.RuntimeReadiness.RuntimeArtifactExpectation,
        RuntimeOffloadPlan = chatTurn.RuntimeReadiness.RuntimeOffloadPlan,
        UserApprovedWorkerStart = userApprovedWorkerStart
    };
}
