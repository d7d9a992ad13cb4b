/*
 * Judges whether a local GGUF smoke run is acceptable by checking one completed turn, one
 * cancellation turn and a refreshed evidence packet. Create derives eight pass/fail checks from
 * these three inputs and accepts the run only if all eight hold. It then records one finding
 * sentence per check in a fixed order. The records are immutable through init-only properties, and
 * no state is shared between calls.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// One streamed turn's result as consumed by Create; unset strings default to empty, the terminal
/// kind to "None", the counts to zero and the findings to an empty list.
/// </summary>
public sealed record LocalGgufSmokeTestRunTurnResult
{
    [Display(Name = "Display Name")] public string DisplayName { get; init; } = string.Empty;
    [Display(Name = "Outcome")] public LocalModelProviderTurnOutcome Outcome { get; init; }
    [Display(Name = "Worker Contract")] public string WorkerContract { get; init; } = string.Empty;
    [Display(Name = "Worker Session ID")] public string WorkerSessionId { get; init; } = string.Empty;
    /// <summary>
    /// Create compares this string ordinally with the enum names Completed and Cancelled, so casing
    /// must match exactly; the default "None" satisfies neither terminal check.
    /// </summary>
    [Display(Name = "Terminal Kind")] public string TerminalKind { get; init; } = "None";
    [Display(Name = "Token Event Count")] public int TokenEventCount { get; init; }
    [Display(Name = "Streamed Content Character Count")] public int StreamedContentCharacterCount { get; init; }
    [Display(Name = "Terminal Event Count")] public int TerminalEventCount { get; init; }
    [Display(Name = "Runtime Execution Allowed")] public bool RuntimeExecutionAllowed { get; init; }
    [Display(Name = "Streaming Ready")] public bool StreamingReady { get; init; }
    [Display(Name = "Cancellation Enabled")] public bool CancellationEnabled { get; init; }
    [Display(Name = "Findings")] public IReadOnlyList<string> Findings { get; init; } = [];
}

/// <summary>
/// Verdict for the current run, with each individual check kept as its own flag so a blocked state
/// can be traced to the checks that failed.
/// </summary>
public sealed record LocalGgufSmokeCurrentRunEvidence
{
    [Display(Name = "Is Accepted")] public bool IsAccepted { get; init; }
    /// <summary>
    /// Create only ever produces Passed or Blocked, so Pending appears only on an instance built
    /// directly without Create.
    /// </summary>
    [Display(Name = "State")] public LocalGgufSmokeTestEvidenceState State { get; init; } = LocalGgufSmokeTestEvidenceState.Pending;
    /// <summary>
    /// Create never assigns this property, so every created instance carries this default text.
    /// </summary>
    [Display(Name = "Required For")] public string RequiredFor { get; init; } = "Required For Current GGUF Smoke Run Evidence";
    [Display(Name = "Completed Turn Token Evidence Present")] public bool CompletedTurnTokenEvidencePresent { get; init; }
    [Display(Name = "Completed Turn Terminal Evidence Present")] public bool CompletedTurnTerminalEvidencePresent { get; init; }
    [Display(Name = "Cancellation Turn Evidence Present")] public bool CancellationTurnEvidencePresent { get; init; }
    [Display(Name = "Packet Passed")] public bool PacketPassed { get; init; }
    [Display(Name = "Packet Completed Session Matched")] public bool PacketCompletedSessionMatched { get; init; }
    [Display(Name = "Packet Cancellation Session Matched")] public bool PacketCancellationSessionMatched { get; init; }
    [Display(Name = "Completed Session ID")] public string CompletedSessionId { get; init; } = string.Empty;
    [Display(Name = "Cancellation Session ID")] public string CancellationSessionId { get; init; } = string.Empty;
    [Display(Name = "Findings")] public IReadOnlyList<string> Findings { get; init; } = [];

    /// <summary>
    /// Throws on any null argument and otherwise always returns an instance; failed checks produce
    /// a Blocked result rather than an exception.
    /// </summary>
    public static LocalGgufSmokeCurrentRunEvidence Create(
        LocalGgufSmokeTestRunTurnResult completedTurn,
        LocalGgufSmokeTestRunTurnResult cancellationTurn,
        LocalGgufSmokeTestEvidencePacket packet)
    {
        ArgumentNullException.ThrowIfNull(completedTurn);
        ArgumentNullException.ThrowIfNull(cancellationTurn);
        ArgumentNullException.ThrowIfNull(packet);

        // A blank or whitespace-only session ID counts as absent. The two session-match checks
        // below then fail even if the packet's ID is also blank, so two empty IDs can never count
        // as a match.
        var hasCompletedSession = !string.IsNullOrWhiteSpace(completedTurn.WorkerSessionId);
        var hasCancellationSession = !string.IsNullOrWhiteSpace(cancellationTurn.WorkerSessionId);
        // Requires all three conditions. For example, an outcome of StreamingReady with the flag
        // set but TokenEventCount 0 yields false.
        var completedTokenEvidencePresent =
            completedTurn.Outcome == LocalModelProviderTurnOutcome.StreamingReady &&
            completedTurn.StreamingReady &&
            completedTurn.TokenEventCount > 0;
        // This check ignores the completed turn's Outcome and relies only on the terminal kind
        // text and a positive terminal event count.
        var completedTerminalEvidencePresent =
            string.Equals(completedTurn.TerminalKind, LocalModelWorkerStreamEventKind.Completed.ToString(), StringComparison.Ordinal) &&
            completedTurn.TerminalEventCount > 0;
        // The cancellation turn must have streamed successfully, had cancellation enabled and
        // ended with at least one Cancelled terminal event.
        var cancellationEvidencePresent =
            cancellationTurn.Outcome == LocalModelProviderTurnOutcome.StreamingReady &&
            cancellationTurn.StreamingReady &&
            cancellationTurn.CancellationEnabled &&
            string.Equals(cancellationTurn.TerminalKind, LocalModelWorkerStreamEventKind.Cancelled.ToString(), StringComparison.Ordinal) &&
            cancellationTurn.TerminalEventCount > 0;
        var packetPassed = packet.OverallState == LocalGgufSmokeTestEvidenceState.Passed;
        // The packet's latest completed session must be this run's session, compared
        // case-sensitively, so a packet that passed for an earlier session still fails here.
        var packetCompletedSessionMatched =
            hasCompletedSession &&
            string.Equals(packet.LatestCompletedWorkerSessionId, completedTurn.WorkerSessionId, StringComparison.Ordinal);
        var packetCancellationSessionMatched =
            hasCancellationSession &&
            string.Equals(packet.LatestCancelledWorkerSessionId, cancellationTurn.WorkerSessionId, StringComparison.Ordinal);
        // The packet's own token and cancellation flags are taken as given, not recomputed, and
        // join the six checks derived here, making eight conditions that must all be true.
        var isAccepted =
            completedTokenEvidencePresent &&
            completedTerminalEvidencePresent &&
            cancellationEvidencePresent &&
            packetPassed &&
            packet.TokenStreamingEvidencePresent &&
            packet.CancellationEvidencePresent &&
            packetCompletedSessionMatched &&
            packetCancellationSessionMatched;

        // The session IDs are copied as they are even when the run is blocked, so blank IDs can
        // appear in a Blocked result.
        return new LocalGgufSmokeCurrentRunEvidence
        {
            IsAccepted = isAccepted,
            State = isAccepted ? LocalGgufSmokeTestEvidenceState.Passed : LocalGgufSmokeTestEvidenceState.Blocked,
            CompletedTurnTokenEvidencePresent = completedTokenEvidencePresent,
            CompletedTurnTerminalEvidencePresent = completedTerminalEvidencePresent,
            CancellationTurnEvidencePresent = cancellationEvidencePresent,
            PacketPassed = packetPassed,
            PacketCompletedSessionMatched = packetCompletedSessionMatched,
            PacketCancellationSessionMatched = packetCancellationSessionMatched,
            CompletedSessionId = completedTurn.WorkerSessionId,
            CancellationSessionId = cancellationTurn.WorkerSessionId,
            Findings = CreateFindings(
                completedTokenEvidencePresent,
                completedTerminalEvidencePresent,
                cancellationEvidencePresent,
                packetPassed,
                packet.TokenStreamingEvidencePresent,
                packet.CancellationEvidencePresent,
                packetCompletedSessionMatched,
                packetCancellationSessionMatched)
        };
    }

    /// <summary>
    /// Always returns exactly eight findings, one per check, in the same order as the acceptance
    /// conditions. Each entry is either that check's accepted sentence or its blocked sentence.
    /// </summary>
    private static IReadOnlyList<string> CreateFindings(
        bool completedTokenEvidencePresent,
        bool completedTerminalEvidencePresent,
        bool cancellationEvidencePresent,
        bool packetPassed,
        bool packetTokenEvidencePresent,
        bool packetCancellationEvidencePresent,
        bool packetCompletedSessionMatched,
        bool packetCancellationSessionMatched)
    {
        var findings = new List<string>();

        AddFinding(
            findings,
            completedTokenEvidencePresent,
            "Current completed turn produced token streaming evidence.",
            "Current completed turn did not produce token streaming evidence.");
        AddFinding(
            findings,
            completedTerminalEvidencePresent,
            "Current completed turn reached a completed terminal event.",
            "Current completed turn did not reach a completed terminal event.");
        AddFinding(
            findings,
            cancellationEvidencePresent,
            "Current cancellation turn produced cancellation evidence.",
            "Current cancellation turn did not produce cancellation evidence.");
        AddFinding(
            findings,
            packetPassed,
            "Refreshed GGUF smoke packet passed.",
            "Refreshed GGUF smoke packet did not pass.");
        AddFinding(
            findings,
            packetTokenEvidencePresent,
            "Refreshed packet contains token streaming evidence.",
            "Refreshed packet does not contain token streaming evidence.");
        AddFinding(
            findings,
            packetCancellationEvidencePresent,
            "Refreshed packet contains cancellation evidence.",
            "Refreshed packet does not contain cancellation evidence.");
        AddFinding(
            findings,
            packetCompletedSessionMatched,
            "Refreshed packet completed-session identity matched the current run.",
            "Refreshed packet completed-session identity did not match the current run.");
        AddFinding(
            findings,
            packetCancellationSessionMatched,
            "Refreshed packet cancellation-session identity matched the current run.",
            "Refreshed packet cancellation-session identity did not match the current run.");

        return findings;
    }

    /// <summary>
    /// Appends exactly one message per call, so the findings count stays fixed whatever the check
    /// results are.
    /// </summary>
    private static void AddFinding(List<string> findings, bool accepted, string acceptedFinding, string blockedFinding)
    {
        findings.Add(accepted ? acceptedFinding : blockedFinding);
    }
}
