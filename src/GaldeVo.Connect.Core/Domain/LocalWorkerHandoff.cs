/*
 * Decides whether a worker may receive a set of associated artifacts, and checks the hashes,
 * prompt and structured-output schema that the worker protocol reports. The artifact-set evidence
 * combines the protocol verdict with findings about local files. It accepts the set only when
 * neither source reports a problem. Each Validate method gathers findings into one list and is
 * accepted only if that list stays empty.
 */
using System.Linq;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalWorkerVerifiedAssociatedArtifactSet(
    string ArtifactLoadContract,
    IReadOnlyList<LocalWorkerProtocolAssociatedArtifact> Artifacts)
{
    /// <summary>
    /// Rejected evidence carries this set, so consumers see the single-file contract and no
    /// artifacts instead of a partial set.
    /// </summary>
    public static LocalWorkerVerifiedAssociatedArtifactSet Empty { get; } = new(
        "galdevo.worker.artifact-load.single-file.v1",
        Array.Empty<LocalWorkerProtocolAssociatedArtifact>());

    public int ArtifactCount => Artifacts.Count;

    /// <summary>
    /// Any artifact at all switches the worker to a multi-file load; zero artifacts keeps the
    /// single-file path.
    /// </summary>
    public bool RequiresMultiFileWorkerLoadContract => Artifacts.Count > 0;
}

public sealed record LocalWorkerVerifiedAssociatedArtifactSetEvidence(
    bool IsAccepted,
    LocalWorkerVerifiedAssociatedArtifactSet ArtifactSet,
    IReadOnlyList<string> Findings)
{
    /// <summary>
    /// Treats null artifacts as an empty list and builds the protocol evidence from the same inputs
    /// before delegating.
    /// </summary>
    public static LocalWorkerVerifiedAssociatedArtifactSetEvidence Create(
        string? artifactLoadContract,
        IReadOnlyList<LocalWorkerProtocolAssociatedArtifact>? associatedArtifacts,
        IReadOnlyList<string> observedFileFindings,
        string findingPrefix)
    {
        ArgumentNullException.ThrowIfNull(observedFileFindings);

        var artifacts = associatedArtifacts ?? Array.Empty<LocalWorkerProtocolAssociatedArtifact>();
        var protocolEvidence = LocalWorkerProtocolAssociatedArtifactSetEvidence.Create(
            artifactLoadContract,
            artifacts,
            findingPrefix);

        return Create(
            protocolEvidence,
            artifactLoadContract,
            artifacts,
            observedFileFindings,
            findingPrefix);
    }

    public static LocalWorkerVerifiedAssociatedArtifactSetEvidence Create(
        LocalWorkerProtocolAssociatedArtifactSetEvidence protocolEvidence,
        string? artifactLoadContract,
        IReadOnlyList<LocalWorkerProtocolAssociatedArtifact>? associatedArtifacts,
        IReadOnlyList<string> observedFileFindings,
        string findingPrefix)
    {
        ArgumentNullException.ThrowIfNull(protocolEvidence);
        ArgumentNullException.ThrowIfNull(observedFileFindings);

        var artifacts = associatedArtifacts ?? Array.Empty<LocalWorkerProtocolAssociatedArtifact>();
        // Protocol findings come first, then local file findings; the summary findings below are
        // appended after both.
        var findings = new List<string>(protocolEvidence.Findings.Concat(observedFileFindings));

        // Rejects the set even when the protocol reports no findings but is still not accepted.
        if (!protocolEvidence.IsAccepted)
        {
            findings.Add(findingPrefix + ": associated artifact protocol evidence must be accepted before worker artifact-set handoff.");
        }

        // For example, an accepted protocol plus one file finding gives that finding and this
        // summary, so the set is rejected.
        if (observedFileFindings.Count > 0)
        {
            findings.Add(findingPrefix + ": associated artifact local files must be verified before worker artifact-set handoff.");
        }

        if (findings.Count > 0)
        {
            return new LocalWorkerVerifiedAssociatedArtifactSetEvidence(
                false,
                LocalWorkerVerifiedAssociatedArtifactSet.Empty,
                findings.Distinct(StringComparer.Ordinal).ToList());
        }

        return new LocalWorkerVerifiedAssociatedArtifactSetEvidence(
            true,
            new LocalWorkerVerifiedAssociatedArtifactSet(
                artifactLoadContract!,
                artifacts
                    .OrderBy(static artifact => artifact.Role, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(static artifact => artifact.FileName, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(static artifact => artifact.RelativePath, StringComparer.OrdinalIgnoreCase)
                    .ToList()),
            Array.Empty<string>());
    }
}

public sealed record LocalWorkerProtocolRuntimeReceiptEvidence(
    string RuntimeEvidenceReceiptSha256,
    string WorkerEngineManifestEvidenceReceiptSha256,
    string WorkerEngineManifestSha256,
    string WorkerEngineExecutableSha256)
{
    public LocalWorkerProtocolRuleEvidence Validate(
        string findingPrefix,
        string workerManifestEvidenceReceiptLabel,
        string workerManifestLabel,
        string workerExecutableLabel)
    {
        var findings = new List<string>();
        // The runtime receipt label is fixed, while the three worker labels come from the caller
        // so findings can name them.
        LocalWorkerProtocolEvidenceRules.ValidateSha256(RuntimeEvidenceReceiptSha256, "runtime evidence receipt", findingPrefix, findings);
        LocalWorkerProtocolEvidenceRules.ValidateSha256(WorkerEngineManifestEvidenceReceiptSha256, workerManifestEvidenceReceiptLabel, findingPrefix, findings);
        LocalWorkerProtocolEvidenceRules.ValidateSha256(WorkerEngineManifestSha256, workerManifestLabel, findingPrefix, findings);
        LocalWorkerProtocolEvidenceRules.ValidateSha256(WorkerEngineExecutableSha256, workerExecutableLabel, findingPrefix, findings);

        return new LocalWorkerProtocolRuleEvidence(findings.Count == 0, findings);
    }
}

public sealed record LocalWorkerProtocolPromptEvidence(
    string PromptText,
    string PromptSha256,
    int PromptCharacterCount)
{
    public LocalWorkerProtocolRuleEvidence Validate(
        string findingPrefix,
        string hashMismatchFinding,
        string countMismatchFinding,
        bool compareWhenHashMissing)
    {
        var findings = new List<string>();
        // A null prompt is treated as empty, so the character-count check below still runs and
        // expects zero.
        var effectivePromptText = PromptText ?? string.Empty;
        LocalWorkerProtocolEvidenceRules.ValidateSha256(PromptSha256, "prompt", findingPrefix, findings);

        if (string.IsNullOrWhiteSpace(effectivePromptText))
        {
            findings.Add(findingPrefix + ": prompt text is required in memory.");
        }
        else if (compareWhenHashMissing || !string.IsNullOrWhiteSpace(PromptSha256))
        {
            if (!string.Equals(
                    LocalWorkerProtocolEvidenceRules.ComputeSha256(effectivePromptText),
                    PromptSha256,
                    StringComparison.OrdinalIgnoreCase))
            {
                findings.Add(hashMismatchFinding);
            }
        }

        // Compares against the string's UTF-16 length. For example, "abc" needs a count of 3.
        if (PromptCharacterCount != effectivePromptText.Length)
        {
            findings.Add(countMismatchFinding);
        }

        return new LocalWorkerProtocolRuleEvidence(findings.Count == 0, findings);
    }
}

public sealed record LocalWorkerProtocolStructuredOutputEvidence(
    bool Required,
    string? SchemaSha256)
{
    public LocalWorkerProtocolRuleEvidence Validate(string findingPrefix)
    {
        var findings = new List<string>();

        // An optional structured output needs no schema hash, so it is always accepted.
        if (Required)
        {
            LocalWorkerProtocolEvidenceRules.ValidateSha256(
                SchemaSha256,
                "structured-output schema",
                findingPrefix,
                findings);
        }

        return new LocalWorkerProtocolRuleEvidence(findings.Count == 0, findings);
    }
}
