/*
 * Describes one file a worker loads alongside its primary artifact. It checks a locally observed
 * size and SHA-256 against the recorded values, adding one finding per mismatch instead of
 * stopping at the first.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalWorkerProtocolAssociatedArtifact
{
    public string Path { get; init; } = string.Empty;

    public string RelativePath { get; init; } = string.Empty;

    public string FileName { get; init; } = string.Empty;

    public string Role { get; init; } = string.Empty;

    public string Sha256 { get; init; } = string.Empty;

    public long ByteCount { get; init; }

    public LocalWorkerProtocolRuleEvidence ValidateObservedFile(
        long observedByteCount,
        string observedSha256,
        string findingPrefix,
        string label)
    {
        var findings = new List<string>();
        if (observedByteCount != ByteCount)
        {
            findings.Add($"{findingPrefix}: {label} byte count does not match the local file.");
        }

        // Hex case is ignored, so an uppercase digest matches its lowercase form; both checks run,
        // so a file wrong in size and digest yields two findings.
        if (!string.Equals(observedSha256, Sha256, StringComparison.OrdinalIgnoreCase))
        {
            findings.Add($"{findingPrefix}: {label} SHA-256 does not match the local file.");
        }

        return new LocalWorkerProtocolRuleEvidence(findings.Count == 0, findings);
    }

    public LocalWorkerProtocolRuleEvidence ValidateObservedFile(
        LocalWorkerObservedFileIdentity observedFile,
        string findingPrefix,
        string label)
    {
        ArgumentNullException.ThrowIfNull(observedFile);

        // Delegates to the scalar overload so both entry points produce identical finding wording
        // and acceptance.
        return ValidateObservedFile(
            observedFile.ByteCount,
            observedFile.Sha256,
            findingPrefix,
            label);
    }
}
