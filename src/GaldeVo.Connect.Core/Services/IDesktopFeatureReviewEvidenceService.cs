/*
 * Two methods take identical inputs, a time and two optional evidence sequences that default to
 * null, and both return a DesktopFeatureReviewEvidenceSnapshot. WriteLocalSnapshotAsync is named
 * for also writing the snapshot locally.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IDesktopFeatureReviewEvidenceService
{
    Task<DesktopFeatureReviewEvidenceSnapshot> CreateSnapshotAsync(
        DateTimeOffset generatedUtc,
        IEnumerable<DesktopFeatureReviewCommandEvidence>? commandEvidence = null,
        IEnumerable<DesktopFeatureReviewScreenshotObservation>? screenshotObservations = null,
        CancellationToken cancellationToken = default);

    Task<DesktopFeatureReviewEvidenceSnapshot> WriteLocalSnapshotAsync(
        DateTimeOffset generatedUtc,
        IEnumerable<DesktopFeatureReviewCommandEvidence>? commandEvidence = null,
        IEnumerable<DesktopFeatureReviewScreenshotObservation>? screenshotObservations = null,
        CancellationToken cancellationToken = default);
}
