/*
 * Checks a worker's engine manifest evidence against the contract of the prepared turn and against
 * fixed shape rules. It collects readable findings instead of throwing, and marks the result
 * accepted only when there are none. A separate snapshot type pins the three manifest hashes,
 * taken either from manifest evidence or from a started session. It compares them field by field
 * with another snapshot and returns a comparison record. Callers pass a prefix that starts each
 * finding, which tells apart the stage that raised it.
 */
namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Validates the content-neutral engine manifest evidence that worker start carries forward.
/// </summary>
public sealed record LocalModelWorkerEngineManifestEvidenceValidation(
    bool IsAccepted,
    IReadOnlyList<string> Findings)
{
    /// <summary>
    /// Every check runs on its own, so one call reports all problems at once. For example,
    /// unverified evidence with a malformed executable hash gives two findings and IsAccepted
    /// false. The contract and protocol comparisons are ordinal, so a difference only in case still
    /// counts as a mismatch.
    /// </summary>
    public static LocalModelWorkerEngineManifestEvidenceValidation Create(
        string workerContract,
        LocalModelWorkerEngineManifestEvidence manifestEvidence,
        string findingPrefix)
    {
        var findings = new List<string>();
        if (!manifestEvidence.IsVerified)
        {
            findings.Add($"{findingPrefix}: worker engine manifest evidence is not verified.");
        }

        if (!string.Equals(manifestEvidence.WorkerContract, workerContract, StringComparison.Ordinal))
        {
            findings.Add(
                $"{findingPrefix}: verified worker engine manifest contract does not match the prepared turn.");
        }

        // The receipt hash, manifest hash and executable hash must each pass the shared SHA-256
        // shape check. Each one that fails adds its own finding.
        if (!LocalModelRuntimeEvidenceReceipt.IsSha256(manifestEvidence.ManifestEvidenceReceiptSha256))
        {
            findings.Add(
                $"{findingPrefix}: worker engine manifest evidence receipt is missing or invalid.");
        }

        if (!LocalModelRuntimeEvidenceReceipt.IsSha256(manifestEvidence.ManifestSha256))
        {
            findings.Add(
                $"{findingPrefix}: worker engine manifest SHA-256 is missing or invalid.");
        }

        if (!LocalModelRuntimeEvidenceReceipt.IsSha256(manifestEvidence.ExecutableSha256))
        {
            findings.Add(
                $"{findingPrefix}: worker engine executable SHA-256 is missing or invalid.");
        }

        if (string.IsNullOrWhiteSpace(manifestEvidence.ExecutableRelativePath))
        {
            findings.Add(
                $"{findingPrefix}: worker engine executable relative path is missing.");
        }

        // The required protocol is read from a new boundary instance on each call. The expected
        // value is whatever that type yields when default-constructed.
        if (!string.Equals(
                manifestEvidence.AdapterProtocol,
                new LocalModelWorkerExecutableBoundary().RequiredAdapterProtocol,
                StringComparison.Ordinal))
        {
            findings.Add(
                $"{findingPrefix}: worker engine adapter protocol is missing or invalid.");
        }

        // Acceptance is computed from the count before de-duplication. Distinct with ordinal
        // comparison drops identical messages and keeps the order in which they were added.
        return new LocalModelWorkerEngineManifestEvidenceValidation(
            findings.Count == 0,
            findings.Distinct(StringComparer.Ordinal).ToList());
    }
}

/// <summary>
/// Pinned engine manifest evidence facts used by the host to reject session, worker, and stream
/// responses that disagree with the selected engine profile.
/// </summary>
public sealed record LocalModelWorkerEngineManifestEvidenceSnapshot(
    string ManifestEvidenceReceiptSha256,
    string ManifestSha256,
    string ExecutableSha256)
{
    /// <summary>
    /// Only the three hashes are copied. The verified flag, contract, executable path and adapter
    /// protocol play no part in snapshot comparisons.
    /// </summary>
    public static LocalModelWorkerEngineManifestEvidenceSnapshot FromEvidence(
        LocalModelWorkerEngineManifestEvidence evidence) =>
        new(
            evidence.ManifestEvidenceReceiptSha256,
            evidence.ManifestSha256,
            evidence.ExecutableSha256);

    /// <summary>
    /// Puts the hashes reported by a started session into the same shape, so they can be compared
    /// with the pinned evidence.
    /// </summary>
    public static LocalModelWorkerEngineManifestEvidenceSnapshot FromSessionStart(
        LocalModelWorkerSessionStartResult session) =>
        new(
            session.WorkerEngineManifestEvidenceReceiptSha256,
            session.WorkerEngineManifestSha256,
            session.WorkerEngineExecutableSha256);

    /// <summary>
    /// This instance is the actual side and expected is the reference, and all three fields compare
    /// ordinally. The labels only fill the message text: actualLabel "session" and expectedLabel
    /// "selected profile" give "prefix: session manifest SHA-256 does not match selected profile."
    /// </summary>
    public LocalModelWorkerEngineManifestEvidenceComparison CompareTo(
        LocalModelWorkerEngineManifestEvidenceSnapshot expected,
        string findingPrefix,
        string actualLabel,
        string expectedLabel)
    {
        var findings = new List<string>();

        if (!string.Equals(
                ManifestEvidenceReceiptSha256,
                expected.ManifestEvidenceReceiptSha256,
                StringComparison.Ordinal))
        {
            findings.Add(
                $"{findingPrefix}: {actualLabel} manifest evidence receipt does not match {expectedLabel}.");
        }

        if (!string.Equals(ManifestSha256, expected.ManifestSha256, StringComparison.Ordinal))
        {
            findings.Add(
                $"{findingPrefix}: {actualLabel} manifest SHA-256 does not match {expectedLabel}.");
        }

        if (!string.Equals(ExecutableSha256, expected.ExecutableSha256, StringComparison.Ordinal))
        {
            findings.Add(
                $"{findingPrefix}: {actualLabel} executable SHA-256 does not match {expectedLabel}.");
        }

        // At most three findings, one per mismatched field, and they are not de-duplicated.
        return new LocalModelWorkerEngineManifestEvidenceComparison(
            findings.Count == 0,
            findings);
    }
}

/// <summary>
/// Result of CompareTo, in which IsAccepted is true exactly when Findings is empty.
/// </summary>
public sealed record LocalModelWorkerEngineManifestEvidenceComparison(
    bool IsAccepted,
    IReadOnlyList<string> Findings);
