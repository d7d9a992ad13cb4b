/*
 * Declares a verifier that reports its boundary. It checks an intake candidate against the
 * artifact at a given path, with a generatedUtc supplied by the caller.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface ILocalModelVerifier
{
    LocalModelVerificationBoundary GetBoundary();

    Task<LocalModelVerificationResult> VerifyIntakeCandidateAsync(
        string artifactPath,
        LocalModelIntakeCandidate candidate,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
}
