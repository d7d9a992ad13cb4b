/*
 * Decides whether a worker request describes the same model artifacts that runtime readiness
 * expects, and records the result as evidence. Create derives the expected artifacts from
 * readiness and compares them field by field with the request's expectation. It then validates the
 * expected primary and associated artifacts through shared path and hash rules. Every problem
 * becomes a prefixed text finding, and the evidence is accepted only when no finding was added.
 * The reported contract name depends on whether the expected artifacts need the multi-file worker
 * contract.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelWorkerArtifactLoadContractEvidence
{
    /// <summary>
    /// These are the contract identifiers reported in WorkerLoadContract. Create picks the
    /// multi-file one when the expected artifacts require it.
    /// </summary>
    public const string SingleFileWorkerLoadContract = "galdevo.worker.artifact-load.single-file.v1";
    public const string MultiFileWorkerLoadContract = "galdevo.worker.artifact-load.multi-file.v1";

    [Display(Name = "Accepted")]
    public bool IsAccepted { get; init; }

    [Display(Name = "Worker Load Contract")]
    public string WorkerLoadContract { get; init; } = string.Empty;

    [Display(Name = "Expected Artifact Expectation")]
    public LocalModelRuntimeArtifactExpectation ExpectedArtifactExpectation { get; init; } = new();

    [Display(Name = "Request Artifact Expectation")]
    public LocalModelRuntimeArtifactExpectation RequestArtifactExpectation { get; init; } = new();

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// A null readiness throws. A null request does not throw; it becomes a finding. findingPrefix
    /// starts every finding message, so callers can tell which check produced it.
    /// </summary>
    public static LocalModelWorkerArtifactLoadContractEvidence Create(
        LocalModelRuntimeReadiness readiness,
        LocalModelRuntimeArtifactExpectation requestArtifactExpectation,
        string findingPrefix)
    {
        ArgumentNullException.ThrowIfNull(readiness);
        var expected = LocalModelRuntimeArtifactExpectation.FromReadiness(readiness);
        // A null request is replaced by an empty expectation, so the evidence never holds null. If
        // the expected artifacts pass validation, a null request yields exactly one finding and
        // IsAccepted false.
        var request = requestArtifactExpectation ?? new LocalModelRuntimeArtifactExpectation();
        var findings = new List<string>();

        if (requestArtifactExpectation is null)
        {
            findings.Add($"{findingPrefix}: worker request is missing the runtime artifact expectation.");
        }
        else if (!ArtifactExpectationsMatch(expected, request))
        {
            findings.Add($"{findingPrefix}: worker request runtime artifact expectation does not match runtime readiness.");
        }

        // Validation targets the artifacts expected from readiness, not the request. It runs even
        // after a mismatch, so one call can collect several findings.
        AddPrimaryFindings(expected.PrimaryArtifact, findingPrefix, findings);
        AddAssociatedFindings(expected.AssociatedArtifacts, findingPrefix, findings);

        // IsAccepted is true only when the findings list is empty.
        return new LocalModelWorkerArtifactLoadContractEvidence
        {
            IsAccepted = findings.Count == 0,
            WorkerLoadContract = expected.RequiresMultiFileWorkerContract
                ? MultiFileWorkerLoadContract
                : SingleFileWorkerLoadContract,
            ExpectedArtifactExpectation = expected,
            RequestArtifactExpectation = request,
            Findings = findings
        };
    }

    /// <summary>
    /// Passes the primary artifact's relative path and hash to the shared rules together with the
    /// findings list, then requires a positive size. A zero or negative ByteCount adds a finding.
    /// </summary>
    private static void AddPrimaryFindings(
        LocalModelRuntimePrimaryArtifactExpectation primary,
        string findingPrefix,
        ICollection<string> findings)
    {
        LocalWorkerProtocolEvidenceRules.ValidateRequiredRelativePath(
            primary.StoredRelativePath,
            "runtime primary artifact",
            findingPrefix,
            findings);
        LocalWorkerProtocolEvidenceRules.ValidateSha256(primary.Sha256, "runtime primary artifact", findingPrefix, findings);

        if (primary.ByteCount <= 0)
        {
            findings.Add($"{findingPrefix}: runtime primary artifact byte count must be greater than zero.");
        }
    }

    private static void AddAssociatedFindings(
        IReadOnlyList<LocalModelRuntimeAssociatedArtifactExpectation> associatedArtifacts,
        string findingPrefix,
        ICollection<string> findings)
    {
        // Holds the normalized paths seen so far, compared case-insensitively, so
        // "Models\Tok.json" and "models/tok.json" count as duplicates.
        var paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Each check runs independently for every artifact, with no early exit, so one artifact
        // can add several findings. An empty list adds nothing.
        foreach (var artifact in associatedArtifacts)
        {
            if (string.IsNullOrWhiteSpace(artifact.FileName))
            {
                findings.Add($"{findingPrefix}: runtime associated artifact file name is required.");
            }

            if (string.IsNullOrWhiteSpace(artifact.Role))
            {
                findings.Add($"{findingPrefix}: runtime associated artifact role is required.");
            }

            LocalWorkerProtocolEvidenceRules.ValidateRequiredRelativePath(
                artifact.StoredRelativePath,
                "runtime associated artifact",
                findingPrefix,
                findings);
            LocalWorkerProtocolEvidenceRules.ValidateSha256(
                artifact.Sha256,
                "runtime associated artifact",
                findingPrefix,
                findings);

            if (artifact.ByteCount <= 0)
            {
                findings.Add($"{findingPrefix}: runtime associated artifact byte count must be greater than zero.");
            }

            var normalized = NormalizePath(artifact.StoredRelativePath);
            // Blank paths are left out of the uniqueness check. Each repeat after the first adds
            // its own finding, so a path seen three times adds two.
            if (!string.IsNullOrWhiteSpace(normalized) && !paths.Add(normalized))
            {
                findings.Add($"{findingPrefix}: runtime associated artifact relative paths must be unique.");
            }
        }
    }

    private static bool ArtifactExpectationsMatch(
        LocalModelRuntimeArtifactExpectation expected,
        LocalModelRuntimeArtifactExpectation request)
        => PrimaryArtifactsMatch(expected.PrimaryArtifact, request.PrimaryArtifact) &&
           AssociatedArtifactsMatch(expected.AssociatedArtifacts, request.AssociatedArtifacts);

    /// <summary>
    /// FileName and normalized path compare case-sensitively while the hash ignores case. Hashes
    /// "ABC…" and "abc…" therefore match, but the names "Model.gguf" and "model.gguf" do not.
    /// </summary>
    private static bool PrimaryArtifactsMatch(
        LocalModelRuntimePrimaryArtifactExpectation expected,
        LocalModelRuntimePrimaryArtifactExpectation request)
        => string.Equals(expected.FileName, request.FileName, StringComparison.Ordinal) &&
           expected.Format == request.Format &&
           string.Equals(NormalizePath(expected.StoredRelativePath), NormalizePath(request.StoredRelativePath), StringComparison.Ordinal) &&
           string.Equals(expected.Sha256, request.Sha256, StringComparison.OrdinalIgnoreCase) &&
           expected.ByteCount == request.ByteCount;

    private static bool AssociatedArtifactsMatch(
        IReadOnlyList<LocalModelRuntimeAssociatedArtifactExpectation> expected,
        IReadOnlyList<LocalModelRuntimeAssociatedArtifactExpectation> request)
    {
        // Differing counts fail at once, which also keeps the index loop below within the bounds
        // of both lists.
        if (expected.Count != request.Count)
        {
            return false;
        }

        // Both lists are sorted by role, then by file name, so the result does not depend on the
        // order in which either side lists them.
        var expectedOrdered = OrderAssociated(expected).ToList();
        var requestOrdered = OrderAssociated(request).ToList();
        for (var index = 0; index < expectedOrdered.Count; index++)
        {
            if (!AssociatedArtifactMatches(expectedOrdered[index], requestOrdered[index]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Applies the same rules as the primary comparison. Role must also match exactly, and
    /// RuntimeUse must be equal.
    /// </summary>
    private static bool AssociatedArtifactMatches(
        LocalModelRuntimeAssociatedArtifactExpectation expected,
        LocalModelRuntimeAssociatedArtifactExpectation request)
        => string.Equals(expected.FileName, request.FileName, StringComparison.Ordinal) &&
           string.Equals(expected.Role, request.Role, StringComparison.Ordinal) &&
           string.Equals(NormalizePath(expected.StoredRelativePath), NormalizePath(request.StoredRelativePath), StringComparison.Ordinal) &&
           string.Equals(expected.Sha256, request.Sha256, StringComparison.OrdinalIgnoreCase) &&
           expected.ByteCount == request.ByteCount &&
           expected.RuntimeUse == request.RuntimeUse;

    private static IEnumerable<LocalModelRuntimeAssociatedArtifactExpectation> OrderAssociated(
        IReadOnlyList<LocalModelRuntimeAssociatedArtifactExpectation> artifacts)
        => artifacts
            .OrderBy(artifact => artifact.Role, StringComparer.OrdinalIgnoreCase)
            .ThenBy(artifact => artifact.FileName, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Maps null to empty, turns backslashes into forward slashes and trims the ends. For example,
    /// " models\a.gguf " becomes "models/a.gguf". Letter case is kept.
    /// </summary>
    private static string NormalizePath(string value)
        => (value ?? string.Empty).Replace('\\', '/').Trim();
}
