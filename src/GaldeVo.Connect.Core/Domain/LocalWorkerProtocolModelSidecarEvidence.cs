/*
 * Validates the relative paths and SHA-256 digests recorded for a model artifact and its license
 * and inventory sidecars. It uses the shared rule helpers and gathers every failure into one
 * evidence result.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalWorkerProtocolModelSidecarEvidence(
    string ModelArtifactRelativePath,
    string ModelArtifactSha256,
    string LicenseSidecarRelativePath,
    string LicenseSidecarSha256,
    string InventorySidecarRelativePath,
    string InventorySidecarSha256)
{
    public LocalWorkerProtocolRuleEvidence Validate(string findingPrefix, string modelSha256Label)
    {
        var findings = new List<string>();
        // All three paths are checked before any digest, which fixes the order of findings in the
        // result.
        LocalWorkerProtocolEvidenceRules.ValidateRequiredRelativePath(
            ModelArtifactRelativePath,
            "model artifact",
            findingPrefix,
            findings);
        LocalWorkerProtocolEvidenceRules.ValidateRequiredRelativePath(
            LicenseSidecarRelativePath,
            "license sidecar",
            findingPrefix,
            findings);
        LocalWorkerProtocolEvidenceRules.ValidateRequiredRelativePath(
            InventorySidecarRelativePath,
            "inventory sidecar",
            findingPrefix,
            findings);
        // Only the model digest takes a caller-supplied label, so the caller decides how that
        // finding names the model; the sidecar labels are fixed.
        LocalWorkerProtocolEvidenceRules.ValidateSha256(
            ModelArtifactSha256,
            modelSha256Label,
            findingPrefix,
            findings);
        LocalWorkerProtocolEvidenceRules.ValidateSha256(
            LicenseSidecarSha256,
            "license sidecar",
            findingPrefix,
            findings);
        LocalWorkerProtocolEvidenceRules.ValidateSha256(
            InventorySidecarSha256,
            "inventory sidecar",
            findingPrefix,
            findings);

        return new LocalWorkerProtocolRuleEvidence(findings.Count == 0, findings);
    }
}
