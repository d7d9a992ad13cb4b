/*
 * Validates the set of associated artifacts a worker must load, together with the contract string
 * naming how they are loaded, and returns acceptance plus every finding. Create checks the
 * contract first, then branches on whether any artifacts exist. When they do, it runs the
 * per-artifact rules in AddArtifactFindings and then checks that relative paths are unique.
 * Findings accumulate rather than short-circuit, so one call reports all problems at once.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalWorkerProtocolAssociatedArtifactSetEvidence(
    bool IsAccepted,
    IReadOnlyList<string> Findings)
{
    public static LocalWorkerProtocolAssociatedArtifactSetEvidence Create(
        string? artifactLoadContract,
        IReadOnlyList<LocalWorkerProtocolAssociatedArtifact>? associatedArtifacts,
        string findingPrefix)
    {
        // A null list is treated as empty, which routes it to the single-file branch below.
        var artifacts = associatedArtifacts ?? Array.Empty<LocalWorkerProtocolAssociatedArtifact>();
        var findings = new List<string>();
        if (string.IsNullOrWhiteSpace(artifactLoadContract))
        {
            findings.Add($"{findingPrefix}: artifact load contract is required.");
        }
        else if (!string.Equals(
                     artifactLoadContract,
                     "galdevo.worker.artifact-load.single-file.v1",
                     StringComparison.Ordinal)
                 && !string.Equals(
                     artifactLoadContract,
                     "galdevo.worker.artifact-load.multi-file.v1",
                     StringComparison.Ordinal))
        {
            findings.Add($"{findingPrefix}: artifact load contract is not supported.");
        }

        if (artifacts.Count == 0)
        {
            // With no associated artifacts only the single-file contract is accepted. A blank
            // contract was already reported above and is not reported again here, but a non-blank
            // unknown value gets both the "not supported" finding and this one.
            if (!string.IsNullOrWhiteSpace(artifactLoadContract)
                && !string.Equals(
                    artifactLoadContract,
                    "galdevo.worker.artifact-load.single-file.v1",
                    StringComparison.Ordinal))
            {
                findings.Add($"{findingPrefix}: single primary artifacts must use the single-file worker load contract.");
            }

            return new LocalWorkerProtocolAssociatedArtifactSetEvidence(findings.Count == 0, findings);
        }

        // Once any artifact is listed the contract must be multi-file, so a null or blank contract
        // gets this finding in addition to the "required" one.
        if (!string.Equals(
                artifactLoadContract,
                "galdevo.worker.artifact-load.multi-file.v1",
                StringComparison.Ordinal))
        {
            findings.Add($"{findingPrefix}: associated artifacts must use the multi-file worker load contract.");
        }

        // Paths are compared ignoring case, so "a/B.bin" and "A/b.bin" count as duplicates; blank
        // paths are skipped so they never register as duplicates of each other.
        var seenRelativePaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        for (var index = 0; index < artifacts.Count; index++)
        {
            var artifact = artifacts[index];
            AddArtifactFindings(artifact, index, findingPrefix, findings);
            if (!string.IsNullOrWhiteSpace(artifact.RelativePath)
                && !seenRelativePaths.Add(artifact.RelativePath))
            {
                // Each repeat adds the same text, and nothing here deduplicates, so three copies
                // of one path produce two identical findings.
                findings.Add($"{findingPrefix}: associated artifact relative paths must be unique.");
            }
        }

        return new LocalWorkerProtocolAssociatedArtifactSetEvidence(findings.Count == 0, findings);
    }

    private static void AddArtifactFindings(
        LocalWorkerProtocolAssociatedArtifact artifact,
        int index,
        string findingPrefix,
        ICollection<string> findings)
    {
        // Labels are one-based and culture-invariant, so index 0 becomes "associated artifact 1".
        var label = $"associated artifact {(index + 1).ToString(System.Globalization.CultureInfo.InvariantCulture)}";
        // Path must be a fully qualified local path: anything containing a scheme separator, or a
        // relative form such as "models/x.bin", fails with the same "required" finding.
        if (string.IsNullOrWhiteSpace(artifact.Path)
            || artifact.Path.Contains("://", StringComparison.Ordinal)
            || !Path.IsPathFullyQualified(artifact.Path))
        {
            findings.Add($"{findingPrefix}: {label} local path is required.");
        }

        LocalWorkerProtocolEvidenceRules.ValidateRequiredRelativePath(
            artifact.RelativePath,
            label,
            findingPrefix,
            findings);
        // FileName must be a bare name: "model.bin" passes, but "dir/model.bin" fails because
        // GetFileName reduces it to "model.bin", which no longer equals the input.
        if (string.IsNullOrWhiteSpace(artifact.FileName)
            || !string.Equals(Path.GetFileName(artifact.FileName), artifact.FileName, StringComparison.Ordinal))
        {
            findings.Add($"{findingPrefix}: {label} file name is required.");
        }

        if (string.IsNullOrWhiteSpace(artifact.Role))
        {
            findings.Add($"{findingPrefix}: {label} role is required.");
        }

        LocalWorkerProtocolEvidenceRules.ValidateSha256(
            artifact.Sha256,
            label,
            findingPrefix,
            findings);
        // Zero-length files are rejected along with negative counts.
        if (artifact.ByteCount <= 0)
        {
            findings.Add($"{findingPrefix}: {label} byte count must be greater than zero.");
        }
    }
}
