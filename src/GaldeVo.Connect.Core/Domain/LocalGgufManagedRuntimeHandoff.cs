namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// GaldeVo-owned source evidence for the managed GGUF runtime handoff.
/// </summary>
public sealed record LocalGgufManagedRuntimeHandoff(
    LocalGgufSessionContext SessionContext,
    LocalGgufFileExpectation ModelExpectation,
    LocalWorkerProtocolRuntimeOffload RuntimeOffload)
{
    /// <summary>
    /// An empty handoff used when evidence is not accepted.
    /// </summary>
    public static LocalGgufManagedRuntimeHandoff Empty { get; } = new(
        new LocalGgufSessionContext(),
        LocalGgufFileExpectation.Empty,
        LocalWorkerProtocolRuntimeOffload.Empty);

    /// <summary>
    /// Gets the local session id.
    /// </summary>
    public string SessionId => SessionContext.SessionId;

    /// <summary>
    /// Gets the local turn id.
    /// </summary>
    public string TurnId => SessionContext.TurnId;

    /// <summary>
    /// Gets the runtime evidence receipt SHA-256.
    /// </summary>
    public string RuntimeEvidenceReceiptSha256 => SessionContext.RuntimeEvidenceReceiptSha256;

    /// <summary>
    /// Gets the worker engine manifest evidence receipt SHA-256.
    /// </summary>
    public string WorkerEngineManifestEvidenceReceiptSha256 => SessionContext.WorkerEngineManifestEvidenceReceiptSha256;

    /// <summary>
    /// Gets the reviewed SOLVELIA runtime context.
    /// </summary>
    public LocalChatSolveliaRuntimeContext SolveliaRuntimeContext => SessionContext.SolveliaRuntimeContext;

    /// <summary>
    /// Creates accepted managed runtime evidence from already-reviewed GaldeVo evidence.
    /// </summary>
    public static LocalGgufManagedRuntimeHandoffEvidence Create(
        LocalGgufSessionContextEvidence sessionContextEvidence,
        LocalGgufFileExpectationEvidence modelExpectationEvidence,
        LocalWorkerProtocolRuntimeOffloadEvidence runtimeOffloadEvidence,
        string findingPrefix)
    {
        // Every argument is checked for null before findings are read, so a null argument throws
        // and never becomes a rejected result.
        ArgumentNullException.ThrowIfNull(sessionContextEvidence);
        ArgumentNullException.ThrowIfNull(modelExpectationEvidence);
        ArgumentNullException.ThrowIfNull(runtimeOffloadEvidence);

        // Findings from all three inputs are collected first, so a rejection reports every
        // upstream problem at once, not just the first.
        var findings = new List<string>();
        findings.AddRange(sessionContextEvidence.Findings);
        findings.AddRange(modelExpectationEvidence.Findings);
        findings.AddRange(runtimeOffloadEvidence.Findings);

        if (!sessionContextEvidence.IsAccepted)
        {
            findings.Add($"{findingPrefix}: local GGUF session context must be accepted before managed runtime handoff.");
        }

        if (!modelExpectationEvidence.IsAccepted)
        {
            findings.Add($"{findingPrefix}: reviewed GGUF file expectation must be accepted before managed runtime handoff.");
        }

        if (!runtimeOffloadEvidence.IsAccepted)
        {
            findings.Add($"{findingPrefix}: runtime offload protocol evidence must be accepted before managed runtime handoff.");
        }

        // Any finding rejects the handoff, even if all three inputs are accepted, and duplicates
        // from the three sources are removed by ordinal comparison.
        if (findings.Count > 0)
        {
            // A rejected result always carries the shared Empty handoff, never one built from
            // partly accepted inputs.
            return new(
                false,
                LocalGgufManagedRuntimeHandoff.Empty,
                findings.Distinct(StringComparer.Ordinal).ToList());
        }

        // Only this path builds a handoff from the reviewed context, expectation and offload.
        return new(
            true,
            new(sessionContextEvidence.Context, modelExpectationEvidence.Expectation, runtimeOffloadEvidence.RuntimeOffload),
            Array.Empty<string>());
    }

    /// <summary>
    /// Verifies the actual mapped GGUF loader file digest matches the reviewed expectation.
    /// </summary>
    public LocalWorkerProtocolRuleEvidence ValidateMappedModelDigest(
        string mappedModelSha256,
        string findingPrefix)
    {
        var findings = new List<string>();
        // Null is checked as an empty string, so it yields a format finding instead of throwing.
        LocalWorkerProtocolEvidenceRules.ValidateSha256(mappedModelSha256 ?? string.Empty, "mapped GGUF loader", findingPrefix, findings);
        // The match runs only after the format check passes, so a malformed digest gives one
        // finding, not two; the hex comparison ignores case.
        if (findings.Count == 0 && !string.Equals(mappedModelSha256, ModelExpectation.Sha256, StringComparison.OrdinalIgnoreCase))
        {
            findings.Add($"{findingPrefix}: mapped GGUF loader SHA-256 does not match the reviewed model expectation.");
        }

        return new(findings.Count == 0, findings);
    }
}
