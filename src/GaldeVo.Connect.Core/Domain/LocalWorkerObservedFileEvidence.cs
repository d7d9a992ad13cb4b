/*
 * Turns raw facts about an observed file (byte count, hash text, reparse-point flag) into an
 * accept-or-reject record with prefixed finding messages. Create checks the reparse flag first,
 * then size and hash format, collecting every failure. Only input with no findings yields a real
 * identity; every rejection carries the Empty identity of zero bytes and an empty hash instead.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalWorkerObservedFileIdentity(long ByteCount, string Sha256)
{
    public static LocalWorkerObservedFileIdentity Empty { get; } = new(0, string.Empty);
}

public sealed record LocalWorkerObservedFileEvidence(
    bool IsAccepted,
    LocalWorkerObservedFileIdentity ObservedFile,
    IReadOnlyList<string> Findings)
{
    public static LocalWorkerObservedFileEvidence Create(
        long byteCount,
        string sha256,
        bool isReparsePoint,
        string label,
        string findingPrefix)
    {
        var findings = new List<string>();
        // A reparse point is rejected at once, so size and hash are not checked and this single
        // finding is the only one reported.
        if (isReparsePoint)
        {
            findings.Add($"{findingPrefix}: {label} must not be a reparse-point file.");
            return new LocalWorkerObservedFileEvidence(false, LocalWorkerObservedFileIdentity.Empty, findings);
        }

        if (byteCount <= 0)
        {
            findings.Add($"{findingPrefix}: {label} byte count must be greater than zero.");
        }

        LocalWorkerProtocolEvidenceRules.ValidateSha256(sha256, label, findingPrefix, findings);
        if (findings.Count > 0)
        {
            return new LocalWorkerObservedFileEvidence(false, LocalWorkerObservedFileIdentity.Empty, findings);
        }

        return new LocalWorkerObservedFileEvidence(
            true,
            new LocalWorkerObservedFileIdentity(byteCount, sha256.ToLowerInvariant()),
            Array.Empty<string>());
    }

    public static LocalWorkerObservedFileEvidence CreateInspectionFailure(
        string label,
        string findingPrefix)
    {
        return new LocalWorkerObservedFileEvidence(
            false,
            LocalWorkerObservedFileIdentity.Empty,
            [$"{findingPrefix}: {label} could not be inspected for reparse-point status."]);
    }
}
