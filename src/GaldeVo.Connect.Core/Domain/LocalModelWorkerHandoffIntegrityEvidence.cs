/*
 * Builds pass/fail flags and finding messages for two handoff points. CreateStart checks a
 * prepared turn envelope against runtime readiness before a worker session starts. CreateStream
 * checks the started session result, readiness and envelope before streaming begins. All checks
 * compare ids, contract names and SHA-256 strings, never content. The envelope is optional: when
 * it is null, the checks that need it are skipped, but the checks on readiness and session still
 * run. Each flag starts true and is cleared by any of its checks, so several failed checks can
 * clear one flag while each adds its own finding.
 */
namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Builds bounded integrity facts before worker start or stream handoff without carrying prompt
/// text, model bytes, worker payloads, endpoint secrets, or chat content.
/// </summary>
public static class LocalModelWorkerHandoffIntegrityEvidence
{
    /// <summary>
    /// These two strings are the only contracts IsSupportedWorkerContract accepts.
    /// ExpectedWorkerContract maps each supported runtime kind to one of them.
    /// </summary>
    public const string GgufChatInstructWorkerContract = "galdevo.runtime.gguf.chat-instruct.v1";
    public const string OnnxPortableInferenceWorkerContract =
        "galdevo.runtime.onnx.portable-inference.v1";

    /// <summary>
    /// Null readiness throws, while a null envelope is allowed. A blank promptSha256 skips the
    /// prompt comparison entirely, unlike CreateStream, where a blank request hash blocks.
    /// </summary>
    public static LocalModelWorkerStartHandoffIntegrityEvidence CreateStart(
        string promptSha256,
        LocalModelRuntimeReadiness readiness,
        LocalChatWorkerTurnEnvelope? envelope)
    {
        ArgumentNullException.ThrowIfNull(readiness);

        // The flags default to true, so with a null envelope the flags that only envelope checks
        // can clear stay passing.
        var findings = new List<string>();
        var sessionIdentityPresent = true;
        var turnIdentityPresent = true;
        var promptMatchesEnvelope = true;
        var workerContractAccepted = true;
        var modelEntryMatchesReadiness = true;
        var runtimeEvidenceReceiptMatchesReadiness = true;

        if (envelope is not null && string.IsNullOrWhiteSpace(envelope.SessionId))
        {
            sessionIdentityPresent = false;
            findings.Add("Worker start blocked: worker envelope is missing session identity.");
        }

        if (envelope is not null && string.IsNullOrWhiteSpace(envelope.TurnId))
        {
            turnIdentityPresent = false;
            findings.Add("Worker start blocked: worker envelope is missing turn identity.");
        }

        if (envelope is not null
            && !string.IsNullOrWhiteSpace(promptSha256)
            && !string.Equals(promptSha256, envelope.PromptSha256, StringComparison.Ordinal))
        {
            promptMatchesEnvelope = false;
            findings.Add("Worker start blocked: in-memory prompt text does not match the prepared turn envelope.");
        }

        // This if/else chain tests the runtime kind first. When the kind is unsupported, the
        // envelope contract checks in the else branches never run, so the chain adds at most one
        // finding. For example, GGUF readiness with the ONNX contract in the envelope passes the
        // first two branches and fails the third.
        if (readiness.RuntimeKind is not (LocalModelRuntimeKind.GgufChatInstruct or LocalModelRuntimeKind.OnnxPortableInference))
        {
            workerContractAccepted = false;
            findings.Add("Worker start blocked: only GGUF chat/instruct and ONNX portable inference worker sessions are enabled in this phase.");
        }
        else if (envelope is not null && !IsSupportedWorkerContract(envelope.WorkerContract))
        {
            workerContractAccepted = false;
            findings.Add("Worker start blocked: worker contract is not supported by the local host.");
        }
        else if (envelope is not null && !string.Equals(
                     ExpectedWorkerContract(readiness.RuntimeKind),
                     envelope.WorkerContract,
                     StringComparison.Ordinal))
        {
            workerContractAccepted = false;
            findings.Add("Worker start blocked: runtime kind does not match the prepared worker contract.");
        }

        // Model entry ids compare without regard to case, while contracts and hashes compare
        // ordinally.
        if (envelope is not null
            && !string.Equals(envelope.ModelEntryId, readiness.ActiveEntryId, StringComparison.OrdinalIgnoreCase))
        {
            modelEntryMatchesReadiness = false;
            findings.Add("Worker start blocked: worker envelope model entry does not match the active runtime model.");
        }

        // This check runs apart from the chain above, so one wrong envelope contract can add a
        // second finding here against the contract readiness declares. Both findings clear the
        // same flag.
        if (envelope is not null && !string.Equals(
                envelope.WorkerContract,
                readiness.WorkerContract,
                StringComparison.Ordinal))
        {
            workerContractAccepted = false;
            findings.Add("Worker start blocked: worker envelope contract does not match runtime readiness.");
        }

        // Rebuilds the expected receipt from the readiness fields and validates the receipt that
        // readiness stores. A malformed value gives the "missing" finding, and a well-formed but
        // different value gives the "does not match" finding, never both. This runs even with a
        // null envelope.
        var expectedReadinessReceipt =
            LocalModelRuntimeEvidenceReceipt.FromReadiness(readiness);
        var readinessReceiptValidation = expectedReadinessReceipt.Validate(
            readiness.RuntimeEvidenceReceiptSha256);
        if (!readinessReceiptValidation.HasValidSha256Shape)
        {
            runtimeEvidenceReceiptMatchesReadiness = false;
            findings.Add("Worker start blocked: runtime readiness is missing a valid evidence receipt.");
        }
        else if (!readinessReceiptValidation.MatchesExpectedSha256)
        {
            runtimeEvidenceReceiptMatchesReadiness = false;
            findings.Add("Worker start blocked: runtime evidence receipt does not match the readiness evidence fields.");
        }

        // With the readiness receipt checked, the envelope must carry that exact receipt string.
        if (envelope is not null
            && !string.Equals(
                envelope.RuntimeEvidenceReceiptSha256,
                readiness.RuntimeEvidenceReceiptSha256,
                StringComparison.Ordinal))
        {
            runtimeEvidenceReceiptMatchesReadiness = false;
            findings.Add("Worker start blocked: worker envelope runtime evidence receipt does not match runtime readiness.");
        }

        return new LocalModelWorkerStartHandoffIntegrityEvidence
        {
            SessionIdentityPresent = sessionIdentityPresent,
            TurnIdentityPresent = turnIdentityPresent,
            PromptMatchesEnvelope = promptMatchesEnvelope,
            WorkerContractAccepted = workerContractAccepted,
            ModelEntryMatchesReadiness = modelEntryMatchesReadiness,
            RuntimeEvidenceReceiptMatchesReadiness = runtimeEvidenceReceiptMatchesReadiness,
            Findings = findings,
        };
    }

    /// <summary>
    /// Both session and readiness are required, and a null envelope again only skips the envelope
    /// checks. Every comparison here is made against the started session rather than only against
    /// readiness.
    /// </summary>
    public static LocalModelWorkerStreamHandoffIntegrityEvidence CreateStream(
        string promptSha256,
        LocalModelWorkerSessionStartResult session,
        LocalModelRuntimeReadiness readiness,
        LocalChatWorkerTurnEnvelope? envelope)
    {
        ArgumentNullException.ThrowIfNull(session);
        ArgumentNullException.ThrowIfNull(readiness);

        var findings = new List<string>();
        var sessionIdentityMatchesStartedSession = true;
        var turnIdentityPresent = true;
        var promptMatchesStartedSession = true;
        var modelEntryMatchesStartedSession = true;
        var workerContractMatchesStartedSession = true;
        var runtimeEvidenceReceiptMatchesStartedSession = true;

        // A blank session id blocks even without an envelope. The envelope's session id must also
        // match it exactly, with case counting.
        if (string.IsNullOrWhiteSpace(session.SessionId))
        {
            sessionIdentityMatchesStartedSession = false;
            findings.Add("Worker stream blocked: started session is missing session identity.");
        }

        if (envelope is not null
            && !string.Equals(envelope.SessionId, session.SessionId, StringComparison.Ordinal))
        {
            sessionIdentityMatchesStartedSession = false;
            findings.Add("Worker stream blocked: worker envelope session id does not match started session.");
        }

        if (envelope is not null && string.IsNullOrWhiteSpace(envelope.TurnId))
        {
            turnIdentityPresent = false;
            findings.Add("Worker stream blocked: worker envelope is missing turn identity.");
        }

        // Only checks that the session contract is one of the two supported ones. Agreement with
        // the readiness contract is checked further down.
        if (!IsSupportedWorkerContract(session.WorkerContract))
        {
            workerContractMatchesStartedSession = false;
            findings.Add("Worker stream blocked: worker contract is not supported by the local host.");
        }

        // The session's prompt hash must have SHA-256 shape and equal the request hash. Two equal
        // blank values still block, because the shape check fails first in the condition.
        if (!LocalModelRuntimeEvidenceReceipt.IsSha256(session.PromptSha256)
            || !string.Equals(promptSha256, session.PromptSha256, StringComparison.Ordinal))
        {
            promptMatchesStartedSession = false;
            findings.Add("Worker stream blocked: request prompt hash does not match started session.");
        }

        if (envelope is not null
            && !string.Equals(envelope.PromptSha256, session.PromptSha256, StringComparison.Ordinal))
        {
            promptMatchesStartedSession = false;
            findings.Add("Worker stream blocked: worker envelope prompt hash does not match started session.");
        }

        // A blank session model entry blocks even when readiness's active entry is blank too.
        // Otherwise the ids compare without regard to case.
        if (string.IsNullOrWhiteSpace(session.ModelEntryId)
            || !string.Equals(readiness.ActiveEntryId, session.ModelEntryId, StringComparison.OrdinalIgnoreCase))
        {
            modelEntryMatchesStartedSession = false;
            findings.Add("Worker stream blocked: runtime readiness model entry does not match started session.");
        }

        if (envelope is not null
            && !string.Equals(envelope.ModelEntryId, session.ModelEntryId, StringComparison.OrdinalIgnoreCase))
        {
            modelEntryMatchesStartedSession = false;
            findings.Add("Worker stream blocked: worker envelope model entry does not match started session.");
        }

        if (!string.Equals(readiness.WorkerContract, session.WorkerContract, StringComparison.Ordinal))
        {
            workerContractMatchesStartedSession = false;
            findings.Add("Worker stream blocked: runtime readiness worker contract does not match started session.");
        }

        if (envelope is not null
            && !string.Equals(envelope.WorkerContract, session.WorkerContract, StringComparison.Ordinal))
        {
            workerContractMatchesStartedSession = false;
            findings.Add("Worker stream blocked: worker envelope contract does not match started session.");
        }

        // The session receipt must be well-formed and identical to the one readiness holds.
        if (!LocalModelRuntimeEvidenceReceipt.IsSha256(session.RuntimeEvidenceReceiptSha256)
            || !string.Equals(
                readiness.RuntimeEvidenceReceiptSha256,
                session.RuntimeEvidenceReceiptSha256,
                StringComparison.Ordinal))
        {
            runtimeEvidenceReceiptMatchesStartedSession = false;
            findings.Add("Worker stream blocked: runtime readiness evidence receipt does not match started session.");
        }

        // Unlike CreateStart, a readiness receipt with a bad shape adds no finding here and is
        // left to the equality check above. Only a well-formed receipt that disagrees with the
        // readiness fields is reported.
        var expectedReadinessReceipt =
            LocalModelRuntimeEvidenceReceipt.FromReadiness(readiness);
        var readinessReceiptValidation = expectedReadinessReceipt.Validate(
            readiness.RuntimeEvidenceReceiptSha256);
        if (readinessReceiptValidation.HasValidSha256Shape
            && !readinessReceiptValidation.MatchesExpectedSha256)
        {
            runtimeEvidenceReceiptMatchesStartedSession = false;
            findings.Add("Worker stream blocked: runtime evidence receipt does not match the readiness evidence fields.");
        }

        if (envelope is not null
            && !string.Equals(
                envelope.RuntimeEvidenceReceiptSha256,
                session.RuntimeEvidenceReceiptSha256,
                StringComparison.Ordinal))
        {
            runtimeEvidenceReceiptMatchesStartedSession = false;
            findings.Add("Worker stream blocked: worker envelope runtime evidence receipt does not match started session.");
        }

        return new LocalModelWorkerStreamHandoffIntegrityEvidence
        {
            SessionIdentityMatchesStartedSession = sessionIdentityMatchesStartedSession,
            TurnIdentityPresent = turnIdentityPresent,
            PromptMatchesStartedSession = promptMatchesStartedSession,
            ModelEntryMatchesStartedSession = modelEntryMatchesStartedSession,
            WorkerContractMatchesStartedSession = workerContractMatchesStartedSession,
            RuntimeEvidenceReceiptMatchesStartedSession = runtimeEvidenceReceiptMatchesStartedSession,
            Findings = findings,
        };
    }

    /// <summary>
    /// Exact ordinal equality, so a null or differently cased contract returns false.
    /// </summary>
    public static bool IsSupportedWorkerContract(
        string workerContract) =>
        workerContract == GgufChatInstructWorkerContract
        || workerContract == OnnxPortableInferenceWorkerContract;

    /// <summary>
    /// Runtime kinds without a worker contract map to an empty string.
    /// </summary>
    public static string ExpectedWorkerContract(LocalModelRuntimeKind runtimeKind) =>
        runtimeKind switch
        {
            LocalModelRuntimeKind.GgufChatInstruct => GgufChatInstructWorkerContract,
            LocalModelRuntimeKind.OnnxPortableInference => OnnxPortableInferenceWorkerContract,
            _ => string.Empty,
        };
}
