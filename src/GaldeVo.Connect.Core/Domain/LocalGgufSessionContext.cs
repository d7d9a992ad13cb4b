/*
 * Holds the identifiers and receipt hashes for one local GGUF session turn, and validates them
 * into an evidence record. Create gathers findings from its own blank checks, the shared SHA-256
 * rule and the Solvelia runtime context evidence. It builds the context whether or not findings
 * exist, and marks it accepted only when none were raised.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalGgufSessionContext
{
    public string SessionId { get; init; } = string.Empty;

    public string TurnId { get; init; } = string.Empty;

    public string RuntimeEvidenceReceiptSha256 { get; init; } = string.Empty;

    public string WorkerEngineManifestEvidenceReceiptSha256 { get; init; } = string.Empty;

    public LocalChatSolveliaRuntimeContext SolveliaRuntimeContext { get; init; } = new();
}

public sealed record LocalGgufSessionContextEvidence(
    bool IsAccepted,
    LocalGgufSessionContext Context,
    IReadOnlyList<string> Findings)
{
    /// <summary>
    /// Every finding starts with the caller's findingPrefix, so messages from several validators
    /// can be told apart.
    /// </summary>
    public static LocalGgufSessionContextEvidence Create(
        string sessionId,
        string turnId,
        string runtimeEvidenceReceiptSha256,
        string workerEngineManifestEvidenceReceiptSha256,
        LocalChatSolveliaRuntimeContext solveliaRuntimeContext,
        bool solveliaRuntimeContextPresent,
        string findingPrefix)
    {
        var findings = new List<string>();

        if (string.IsNullOrWhiteSpace(sessionId))
        {
            findings.Add($"{findingPrefix}: local GGUF session identifier is required.");
        }

        if (string.IsNullOrWhiteSpace(turnId))
        {
            findings.Add($"{findingPrefix}: local GGUF turn identifier is required.");
        }

        // Both receipt hashes go through the same rule, which is handed the findings list to
        // record any problem.
        LocalWorkerProtocolEvidenceRules.ValidateSha256(
            runtimeEvidenceReceiptSha256,
            "runtime evidence receipt",
            findingPrefix,
            findings);
        LocalWorkerProtocolEvidenceRules.ValidateSha256(
            workerEngineManifestEvidenceReceiptSha256,
            "worker manifest evidence receipt",
            findingPrefix,
            findings);

        // Only the nested runtime context evidence's findings are kept. Its own acceptance flag is
        // not read separately.
        findings.AddRange(LocalSolveliaRuntimeContextEvidence.Create(
            solveliaRuntimeContext,
            solveliaRuntimeContextPresent,
            findingPrefix).Findings);

        // The context is built even when findings exist. Identifiers are trimmed, but hashes are
        // stored exactly as given.
        var context = new LocalGgufSessionContext
        {
            SessionId = sessionId.Trim(),
            TurnId = turnId.Trim(),
            RuntimeEvidenceReceiptSha256 = runtimeEvidenceReceiptSha256,
            WorkerEngineManifestEvidenceReceiptSha256 = workerEngineManifestEvidenceReceiptSha256,
            SolveliaRuntimeContext = solveliaRuntimeContext
        };

        // Acceptance is computed from the raw findings list. Distinct with ordinal comparison then
        // drops repeated messages, such as the same runtime-context finding reported twice.
        return new LocalGgufSessionContextEvidence(
            findings.Count == 0,
            context,
            findings.Distinct(StringComparer.Ordinal).ToList());
    }
}
