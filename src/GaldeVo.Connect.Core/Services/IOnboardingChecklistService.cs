/*
 * Declares one call that returns an onboarding checklist snapshot.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IOnboardingChecklistService
{
    Task<OnboardingChecklistSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default);
}
