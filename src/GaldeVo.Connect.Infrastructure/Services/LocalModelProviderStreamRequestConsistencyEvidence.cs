/*
 * Checks that the request about to be streamed matches the one recorded when the provider turn
 * started, by fingerprinting the stream request and comparing its SHA-256 with the started turn's
 * hash. Fingerprint findings, a missing hash or a mismatch each produce a rejected record that
 * lists the reasons.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Infrastructure.Services;

internal sealed record LocalModelProviderStreamRequestConsistencyEvidence(
    bool Accepted,
    string? StartedRequestHandoffSha256,
    string? StreamRequestHandoffSha256,
    IReadOnlyList<string> Findings)
{
    public static LocalModelProviderStreamRequestConsistencyEvidence Create(
        LocalModelProviderTurnStartResult startedTurn,
        LocalModelProviderTurnRequest streamRequest)
    {
        ArgumentNullException.ThrowIfNull(startedTurn);
        ArgumentNullException.ThrowIfNull(streamRequest);

        var fingerprint = LocalModelProviderTurnRequestFingerprint.Create(streamRequest);
        var findings = fingerprint.Findings.ToList();
        // When the started hash fails this check, the comparison is skipped, so only the
        // missing-fingerprint finding is added.
        if (!LocalModelRuntimeEvidenceReceipt.IsSha256(startedTurn.RequestHandoffSha256))
        {
            findings.Add("Provider SDK stream blocked: started provider turn request fingerprint is missing.");
        }
        else if (!string.Equals(
                     fingerprint.Sha256,
                     startedTurn.RequestHandoffSha256,
                     StringComparison.Ordinal))
        {
            findings.Add("Provider SDK stream blocked: stream request fingerprint does not match the started provider turn.");
        }

        // Acceptance needs zero findings, including any from the fingerprint itself; removing
        // duplicates afterwards cannot change that count from zero.
        return new LocalModelProviderStreamRequestConsistencyEvidence(
            Accepted: findings.Count == 0,
            StartedRequestHandoffSha256: startedTurn.RequestHandoffSha256,
            StreamRequestHandoffSha256: fingerprint.Sha256,
            Findings: findings.Distinct(StringComparer.Ordinal).ToList());
    }
}
