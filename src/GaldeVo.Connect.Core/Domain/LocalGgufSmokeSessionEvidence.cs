/*
 * Picks the worker session records that count as smoke-test evidence of token streaming and of
 * cancellation. Create trims the contract, keeps the sessions registered under exactly that
 * contract and sorts them newest first. It then narrows them to sessions whose four recorded
 * hashes equal the current runtime receipt and engine status, and takes the first
 * completed-with-output session and the first cancelled session. The counts, both picks (as
 * projections) and a list of findings are stored. The findings include how many otherwise
 * qualifying sessions were skipped because their hashes are stale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalGgufSmokeSessionEvidence
{
    public string WorkerContract { get; init; } = string.Empty;

    public int CandidateSessionCount { get; init; }

    public int CurrentEvidenceSessionCount { get; init; }

    public LocalModelWorkerSessionProjection LatestCompletedWithTokenOutputSession { get; init; }
        = LocalModelWorkerSessionProjection.Empty;

    public LocalModelWorkerSessionProjection LatestCancelledSession { get; init; }
        = LocalModelWorkerSessionProjection.Empty;

    /// <summary>
    /// True only when the latest completed-with-output projection holds a session.
    /// </summary>
    public bool TokenStreamingEvidencePresent => LatestCompletedWithTokenOutputSession.HasSession;

    public bool CancellationEvidencePresent => LatestCancelledSession.HasSession;

    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    public static LocalGgufSmokeSessionEvidence Create(
        LocalModelWorkerSessionRegistryDocument registry,
        string workerContract,
        LocalModelRuntimeReadiness runtime,
        LocalModelWorkerEngineStatus engine)
    {
        // A null contract becomes empty, and surrounding whitespace is removed before the ordinal
        // match.
        var normalizedWorkerContract = (workerContract ?? string.Empty).Trim();
        // Sessions are sorted by LastUpdatedUtc descending, with ties broken by StartedUtc and
        // then SessionId (ordinal), both descending. Because of this fixed order, the later
        // FirstOrDefault calls pick the most recent matching session.
        var candidateSessions = registry.Sessions
            .Where(session => string.Equals(
                session.WorkerContract,
                normalizedWorkerContract,
                StringComparison.Ordinal))
            .OrderByDescending(session => session.LastUpdatedUtc)
            .ThenByDescending(session => session.StartedUtc)
            .ThenByDescending(session => session.SessionId, StringComparer.Ordinal)
            .ToList();
        // This filter keeps the newest-first order, so the two picks below are the latest
        // current-evidence sessions.
        var currentEvidenceSessions = candidateSessions
            .Where(session => MatchesCurrentEvidence(session, runtime, engine))
            .ToList();
        // Yields null when no current-evidence session qualifies. Both the pending finding and the
        // projection are then based on that null.
        var latestCompletedWithTokenOutput = currentEvidenceSessions
            .FirstOrDefault(IsCompletedWithTokenOutput);
        var latestCancelled = currentEvidenceSessions
            .FirstOrDefault(IsCancelledWithTerminalEvidence);

        return new LocalGgufSmokeSessionEvidence
        {
            WorkerContract = normalizedWorkerContract,
            CandidateSessionCount = candidateSessions.Count,
            CurrentEvidenceSessionCount = currentEvidenceSessions.Count,
            LatestCompletedWithTokenOutputSession =
                LocalModelWorkerSessionProjection.FromRecord(latestCompletedWithTokenOutput),
            LatestCancelledSession = LocalModelWorkerSessionProjection.FromRecord(latestCancelled),
            Findings = CreateFindings(
                normalizedWorkerContract,
                candidateSessions,
                currentEvidenceSessions,
                latestCompletedWithTokenOutput,
                latestCancelled)
        };
    }

    /// <summary>
    /// A session counts as current only if all four hashes equal their current values, compared
    /// ordinally. For example, a rebuilt engine executable changes EngineExecutableSha256, so every
    /// earlier session drops out.
    /// </summary>
    private static bool MatchesCurrentEvidence(
        LocalModelWorkerSessionRecord session,
        LocalModelRuntimeReadiness runtime,
        LocalModelWorkerEngineStatus engine)
    {
        return string.Equals(
                session.RuntimeEvidenceReceiptSha256,
                runtime.RuntimeEvidenceReceiptSha256,
                StringComparison.Ordinal)
            && string.Equals(
                session.WorkerEngineManifestEvidenceReceiptSha256,
                engine.ManifestEvidenceReceiptSha256,
                StringComparison.Ordinal)
            && string.Equals(
                session.WorkerEngineManifestSha256,
                engine.EngineManifestSha256,
                StringComparison.Ordinal)
            && string.Equals(
                session.WorkerEngineExecutableSha256,
                engine.EngineExecutableSha256,
                StringComparison.Ordinal);
    }

    /// <summary>
    /// A completed session must have at least one token event, at least one streamed content
    /// character and at least one terminal event. A completed run with zero tokens does not count.
    /// </summary>
    private static bool IsCompletedWithTokenOutput(LocalModelWorkerSessionRecord session)
        => session.TerminalKind == LocalModelWorkerStreamEventKind.Completed
            && session.State == LocalModelWorkerSessionState.Completed
            && session.TokenEventCount > 0
            && session.StreamedContentCharacterCount > 0
            && session.TerminalEventCount > 0;

    /// <summary>
    /// Cancellation needs a terminal event but has no token-output requirement.
    /// </summary>
    private static bool IsCancelledWithTerminalEvidence(LocalModelWorkerSessionRecord session)
        => session.TerminalKind == LocalModelWorkerStreamEventKind.Cancelled
            && session.State == LocalModelWorkerSessionState.Cancelled
            && session.TerminalEventCount > 0;

    private static IReadOnlyList<string> CreateFindings(
        string workerContract,
        IReadOnlyList<LocalModelWorkerSessionRecord> candidateSessions,
        IReadOnlyList<LocalModelWorkerSessionRecord> currentEvidenceSessions,
        LocalModelWorkerSessionRecord? latestCompletedWithTokenOutput,
        LocalModelWorkerSessionRecord? latestCancelled)
    {
        // Counts candidates that would qualify but are absent from the current-evidence list. For
        // example, if three completed-with-output candidates exist and one matches current hashes,
        // two are reported as ignored.
        var ignoredCompletedWithTokenOutputCount = candidateSessions.Count(session =>
            IsCompletedWithTokenOutput(session)
            && !currentEvidenceSessions.Contains(session));
        var ignoredCancelledCount = candidateSessions.Count(session =>
            IsCancelledWithTerminalEvidence(session)
            && !currentEvidenceSessions.Contains(session));
        // Counts are formatted with the invariant culture, so the finding text does not vary by
        // locale.
        var findings = new List<string>
        {
            "GGUF smoke session evidence source: app-local worker session registry filtered by current runtime and worker package evidence.",
            $"GGUF smoke session evidence contract: {workerContract}.",
            $"GGUF smoke candidate session count: {candidateSessions.Count.ToString(CultureInfo.InvariantCulture)}.",
            $"GGUF smoke current-evidence session count: {currentEvidenceSessions.Count.ToString(CultureInfo.InvariantCulture)}.",
        };

        if (latestCompletedWithTokenOutput is null)
        {
            findings.Add("GGUF smoke token streaming evidence pending: no completed token-output session matches the current runtime receipt and worker package evidence.");
        }
        else
        {
            findings.Add($"GGUF smoke token streaming evidence matched session {latestCompletedWithTokenOutput.SessionId}.");
        }

        if (latestCancelled is null)
        {
            findings.Add("GGUF smoke cancellation evidence pending: no cancelled session matches the current runtime receipt and worker package evidence.");
        }
        else
        {
            findings.Add($"GGUF smoke cancellation evidence matched session {latestCancelled.SessionId}.");
        }

        // Lines about ignored sessions appear only when the count is non-zero.
        if (ignoredCompletedWithTokenOutputCount > 0)
        {
            findings.Add(
                $"GGUF smoke ignored {ignoredCompletedWithTokenOutputCount.ToString(CultureInfo.InvariantCulture)} completed token-output session(s) because they did not match current evidence.");
        }

        if (ignoredCancelledCount > 0)
        {
            findings.Add(
                $"GGUF smoke ignored {ignoredCancelledCount.ToString(CultureInfo.InvariantCulture)} cancelled session(s) because they did not match current evidence.");
        }

        return findings;
    }
}
