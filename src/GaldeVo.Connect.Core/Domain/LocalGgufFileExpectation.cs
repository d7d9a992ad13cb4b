/*
 * Holds the reviewed identity of a local GGUF file (relative path, SHA-256 and byte size) and
 * checks observed files against it. Create runs the shared path and hash rules plus its own size
 * and extension checks, gathering every finding instead of stopping at the first. Only input that
 * passes every check yields a real expectation; otherwise the Empty value is returned. A built
 * expectation then compares an observed size and hash through ValidateObservedFile, returning pass
 * or fail evidence whose messages start with the caller's prefix.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalGgufFileExpectation(string RelativePath, string Sha256, long ByteCount)
{
    /// <summary>
    /// Blank path, blank hash and zero size; returned with rejected evidence so that Expectation is
    /// never null.
    /// </summary>
    public static LocalGgufFileExpectation Empty { get; } = new(string.Empty, string.Empty, 0L);

    public static LocalGgufFileExpectationEvidence Create(string relativePath, string sha256, long byteCount, string findingPrefix)
    {
        var findings = new List<string>();
        LocalWorkerProtocolEvidenceRules.ValidateRequiredRelativePath(relativePath, "reviewed GGUF artifact", findingPrefix, findings);
        LocalWorkerProtocolEvidenceRules.ValidateSha256(sha256, "reviewed GGUF artifact", findingPrefix, findings);
        if (byteCount <= 0)
        {
            findings.Add($"{findingPrefix}: reviewed GGUF byte count must be greater than zero.");
        }

        // The extension check runs only for a non-blank path, so a blank path gets no extension
        // finding from this step.
        if (!string.IsNullOrWhiteSpace(relativePath)
            && !string.Equals(Path.GetExtension(relativePath), ".gguf", StringComparison.OrdinalIgnoreCase))
        {
            findings.Add($"{findingPrefix}: reviewed GGUF relative path must reference a .gguf artifact.");
        }

        if (findings.Count > 0)
        {
            return new LocalGgufFileExpectationEvidence(false, Empty, findings);
        }

        // The hash is stored lowercased, so "AB12…" is kept as "ab12…".
        return new LocalGgufFileExpectationEvidence(true, new LocalGgufFileExpectation(relativePath, sha256.ToLowerInvariant(), byteCount), Array.Empty<string>());
    }

    public LocalWorkerProtocolRuleEvidence ValidateObservedFile(
        long observedByteCount,
        string observedSha256,
        string findingPrefix)
    {
        var findings = new List<string>();
        // Both checks always run, so a file that differs in both size and hash produces two
        // findings.
        if (observedByteCount != ByteCount)
        {
            findings.Add($"{findingPrefix}: reviewed GGUF byte count does not match the local file.");
        }

        // The case-insensitive comparison lets an uppercase observed hash match the lowercased
        // stored one.
        if (!string.Equals(observedSha256, Sha256, StringComparison.OrdinalIgnoreCase))
        {
            findings.Add($"{findingPrefix}: reviewed GGUF SHA-256 does not match the local file.");
        }

        return new LocalWorkerProtocolRuleEvidence(findings.Count == 0, findings);
    }

    public LocalWorkerProtocolRuleEvidence ValidateObservedFile(LocalWorkerObservedFileIdentity observedFile, string findingPrefix)
    {
        // A null observed file throws ArgumentNullException instead of producing a finding.
        ArgumentNullException.ThrowIfNull(observedFile);
        return ValidateObservedFile(observedFile.ByteCount, observedFile.Sha256, findingPrefix);
    }
}

public sealed record LocalGgufFileExpectationEvidence(
    bool IsAccepted,
    LocalGgufFileExpectation Expectation,
    IReadOnlyList<string> Findings);
