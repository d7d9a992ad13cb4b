/*
 * Decides whether a started provider turn may begin streaming, and records why not if it may not.
 * Create runs every check on the turn's outcome and flags, its worker session, its prepared chat
 * turn and readiness, and its prompt and handoff hashes. It does not stop at the first failure:
 * each failed check adds one finding. Accepted is true only when no finding was added.
 */
using System.Runtime.CompilerServices;
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// When built by Create, Accepted is true exactly when Findings is empty, and SessionId is an empty
/// string rather than null when no session id was given.
/// </summary>
internal sealed record LocalModelProviderStreamStartEvidence(
    bool Accepted,
    string SessionId,
    IReadOnlyList<string> Findings)
{
    public static LocalModelProviderStreamStartEvidence Create(
        LocalModelProviderTurnStartResult startedTurn)
    {
        ArgumentNullException.ThrowIfNull(startedTurn);

        var findings = new List<string>();
        // The ?? covers both a missing worker session and a null id, so the record's SessionId is
        // never null.
        var sessionId = startedTurn.WorkerSession?.SessionId ?? string.Empty;
        if (startedTurn.Outcome != LocalModelProviderTurnOutcome.StreamingReady)
        {
            findings.Add("Provider SDK stream blocked: provider turn outcome must be StreamingReady.");
        }

        // The outcome and the StreamingReady flag are checked separately, so a turn where both
        // disagree yields two findings.
        if (!startedTurn.StreamingReady)
        {
            findings.Add("Provider SDK stream blocked: provider turn streamingReady evidence must be true.");
        }

        if (!startedTurn.RuntimeExecutionAllowed)
        {
            findings.Add("Provider SDK stream blocked: provider turn runtimeExecutionAllowed evidence must be true.");
        }

        if (startedTurn.WorkerSession is null)
        {
            findings.Add("Provider SDK stream blocked: worker session evidence is missing.");
        }
        else
        {
            // Session checks run only inside this branch, which keeps a missing session from being
            // dereferenced.
            var workerSession = startedTurn.WorkerSession;
            if (workerSession.State is not (
                LocalModelWorkerSessionState.Ready or
                LocalModelWorkerSessionState.Streaming))
            {
                findings.Add("Provider SDK stream blocked: worker session state must be Ready or Streaming.");
            }

            if (!workerSession.StreamingEnabled)
            {
                findings.Add("Provider SDK stream blocked: worker session streamingEnabled evidence must be true.");
            }

            if (string.IsNullOrWhiteSpace(workerSession.SessionId))
            {
                findings.Add("Provider SDK stream blocked: worker session id evidence is missing.");
            }
        }

        if (startedTurn.ChatTurn.Outcome != LocalChatTurnOutcome.ReadyForWorker)
        {
            findings.Add("Provider SDK stream blocked: prepared chat turn must remain ReadyForWorker.");
        }

        var readiness = startedTurn.ChatTurn.RuntimeReadiness;
        // Readiness fails if either the gate state or the execution flag is wrong, but only one
        // combined finding is added.
        if (readiness.GateState != LocalModelRuntimeGateState.ReadyForWorker ||
            !readiness.RuntimeExecutionAllowed)
        {
            findings.Add("Provider SDK stream blocked: runtime readiness must remain ReadyForWorker with runtime execution allowed.");
        }

        if (!LocalModelRuntimeEvidenceReceipt.IsSha256(startedTurn.PromptSha256))
        {
            findings.Add("Provider SDK stream blocked: provider prompt SHA-256 evidence is missing.");
        }

        if (!LocalModelRuntimeEvidenceReceipt.IsSha256(startedTurn.RequestHandoffSha256))
        {
            findings.Add("Provider SDK stream blocked: provider request handoff SHA-256 evidence is missing.");
        }

        // Accepted is computed from the raw count, before Distinct drops exact duplicate messages
        // under ordinal comparison.
        return new LocalModelProviderStreamStartEvidence(
            findings.Count == 0,
            sessionId,
            findings.Distinct(StringComparer.Ordinal).ToList());
    }
}
