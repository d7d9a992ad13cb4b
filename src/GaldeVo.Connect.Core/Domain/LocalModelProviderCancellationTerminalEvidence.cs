/*
 * Builds the cancelled terminal event for a provider turn whose stream ended by cancellation. It
 * first marks the lifecycle as cancelled before a terminal event and reuses that lifecycle's
 * findings on the event. It then fills the event and its generated-output evidence with counts
 * taken from the lifecycle. Finally it returns the event together with the ended lifecycle after
 * it has observed that event.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelProviderCancellationTerminalEvidence(
    LocalModelWorkerStreamEvent TerminalEvent,
    LocalModelWorkerStreamLifecycleProjection Lifecycle,
    string Finding)
{
    /// <summary>
    /// The default label can be replaced through an init assignment.
    /// </summary>
    public string RequiredFor { get; init; } = "Required For Provider Cancellation Terminal Evidence";

    public static LocalModelProviderCancellationTerminalEvidence Create(
        LocalModelProviderTurnStartResult startedTurn,
        LocalModelWorkerStreamLifecycleProjection lifecycle,
        DateTimeOffset generatedUtc,
        string finding)
    {
        ArgumentNullException.ThrowIfNull(startedTurn);
        ArgumentNullException.ThrowIfNull(lifecycle);

        // Only a zero offset is accepted. A timestamp with a +02:00 offset throws even if it
        // denotes the same instant as a UTC one.
        if (generatedUtc.Offset != TimeSpan.Zero)
        {
            throw new ArgumentException(
                "Provider cancellation terminal timestamps must use UTC offsets.",
                nameof(generatedUtc));
        }

        var endedLifecycle = lifecycle.MarkCancellationEndedBeforeTerminal(finding);
        // The worker session may be null. In that case the session ids and receipt hash become
        // empty strings instead of throwing.
        var session = startedTurn.WorkerSession;
        // The sequence number comes right after the token events: 5 token events give sequence 6.
        // A negative count is clamped to 0, which gives sequence 1. Generated and emitted token
        // counts both copy the clamped token event count, and text is marked as not persisted.
        var terminalEvent = new LocalModelWorkerStreamEvent
        {
            SessionId = session?.SessionId ?? string.Empty,
            Kind = LocalModelWorkerStreamEventKind.Cancelled,
            Sequence = Math.Max(lifecycle.TokenEventCount, 0) + 1,
            Terminal = true,
            GeneratedUtc = generatedUtc,
            Findings = endedLifecycle.Findings,
            GeneratedOutputEvidence = new LocalModelWorkerGeneratedOutputEvidence
            {
                SessionId = session?.SessionId ?? string.Empty,
                TerminalKind = LocalModelWorkerStreamEventKind.Cancelled,
                RuntimeEvidenceReceiptSha256 = session?.RuntimeEvidenceReceiptSha256 ?? string.Empty,
                GeneratedTokenCount = Math.Max(lifecycle.TokenEventCount, 0),
                EmittedTokenEventCount = Math.Max(lifecycle.TokenEventCount, 0),
                StreamedContentCharacterCount = Math.Max(lifecycle.StreamedContentCharacterCount, 0),
                TerminalEventCount = 1,
                Completed = false,
                Cancelled = true,
                PromptTextPersisted = false,
                GeneratedTextPersisted = false
            }
        };

        // The returned lifecycle is the ended lifecycle observing the terminal event.
        return new LocalModelProviderCancellationTerminalEvidence(
            terminalEvent,
            endedLifecycle.Observe(terminalEvent),
            finding);
    }
}
