using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Runs the GGUF smoke test through the provider SDK as the chat screen does: one turn streamed to
/// its terminal event and one turn cancelled at its first token, both on the deterministic smoke
/// prompt with the user's runtime and worker approval, then builds the evidence packet and checks
/// that it carries exactly these two sessions.
/// </summary>
public sealed class LocalGgufSmokeTestRunnerService : ILocalGgufSmokeTestRunnerService
{
    /// <summary>
    /// This caps the output of the completed turn at 32 tokens.
    /// </summary>
    private const int SmokeMaximumOutputTokens = 32;

    private readonly ILocalModelProviderSdk providerSdk;
    private readonly ILocalGgufSmokeTestEvidenceService evidenceService;

    public LocalGgufSmokeTestRunnerService(ILocalModelProviderSdk providerSdk, ILocalGgufSmokeTestEvidenceService evidenceService)
    {
        this.providerSdk = providerSdk;
        this.evidenceService = evidenceService;
    }

    public async Task<LocalGgufSmokeTestRunResult> RunSmokeTestAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default)
    {
        // The turns run one after the other with the same timestamp. The packet is built only
        // after both, so the registry it reads already holds both sessions.
        var completed = await RunTurnAsync("Completed turn", cancelAtFirstToken: false, generatedUtc, cancellationToken).ConfigureAwait(false);
        var cancellation = await RunTurnAsync("Cancellation turn", cancelAtFirstToken: true, generatedUtc, cancellationToken).ConfigureAwait(false);
        var packet = await evidenceService.BuildEvidencePacketAsync(generatedUtc, cancellationToken).ConfigureAwait(false);
        var current = LocalGgufSmokeCurrentRunEvidence.Create(completed, cancellation, packet);
        return new LocalGgufSmokeTestRunResult
        {
            GeneratedUtc = generatedUtc,
            CompletedTurn = completed,
            CancellationTurn = cancellation,
            Packet = packet,
            CurrentRunEvidence = current,
            Findings = completed.Findings.Concat(cancellation.Findings).Concat(current.Findings).Distinct(StringComparer.Ordinal).ToList()
        };
    }

    private async Task<LocalGgufSmokeTestRunTurnResult> RunTurnAsync(string displayName, bool cancelAtFirstToken, DateTimeOffset generatedUtc, CancellationToken cancellationToken)
    {
        var request = new LocalModelProviderTurnRequest
        {
            PromptText = LocalModelProviderSdk.DeterministicSmokePrompt,
            UseDeterministicSmokePromptForWorker = true,
            UserApprovedRuntimeStart = true,
            UserApprovedWorkerStart = true,
            Sampling = new LocalChatSamplingOptions { MaximumOutputTokens = SmokeMaximumOutputTokens }
        };
        var started = await providerSdk.StartTurnAsync(request, generatedUtc, cancellationToken).ConfigureAwait(false);
        var result = new LocalGgufSmokeTestRunTurnResult
        {
            DisplayName = displayName,
            Outcome = started.Outcome,
            WorkerContract = started.WorkerContract,
            WorkerSessionId = started.WorkerSession?.SessionId ?? string.Empty,
            RuntimeExecutionAllowed = started.RuntimeExecutionAllowed,
            StreamingReady = started.StreamingReady,
            CancellationEnabled = started.CancellationEnabled,
            Findings = started.Findings
        };
        // A turn that could not stream is returned with zero counts and only the start findings.
        if (!started.StreamingReady)
        {
            return result;
        }

        // A linked source lets the caller's token still stop the stream, while cancelling at the
        // first token does not cancel the caller's token.
        using var streamCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var findings = result.Findings.ToList();
        await foreach (var workerEvent in providerSdk.StreamTurnAsync(started, request, generatedUtc, streamCancellation.Token).ConfigureAwait(false))
        {
            if (workerEvent.Kind == LocalModelWorkerStreamEventKind.Token)
            {
                result = result with
                {
                    TokenEventCount = result.TokenEventCount + 1,
                    StreamedContentCharacterCount = result.StreamedContentCharacterCount + workerEvent.Content.Length
                };
                if (cancelAtFirstToken)
                {
                    // The loop is not left after cancelling, so any later events, including a
                    // terminal one, are still counted.
                    await streamCancellation.CancelAsync().ConfigureAwait(false);
                }
            }

            if (workerEvent.Terminal)
            {
                // Each terminal event overwrites TerminalKind and adds one to the count.
                result = result with { TerminalKind = workerEvent.Kind.ToString(), TerminalEventCount = result.TerminalEventCount + 1 };
                findings.AddRange(workerEvent.Findings);
            }
        }

        return result with { Findings = findings.Distinct(StringComparer.Ordinal).ToList() };
    }
}
