/*
 * Declares a review snapshot read and a call that writes a local capture plan. Both take a
 * generatedUtc and return the same snapshot type.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IRealDesktopFeatureReviewService
{
    Task<RealDesktopFeatureReviewSnapshot> GetSnapshotAsync(
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);

    Task<RealDesktopFeatureReviewSnapshot> WriteLocalCapturePlanAsync(
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
}
