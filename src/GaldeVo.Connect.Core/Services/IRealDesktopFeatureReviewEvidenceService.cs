/*
 * Declares the evidence gate for the real desktop feature review. It lists the required screenshot
 * pages and command ids, and evaluates a packet into a gate decision. That decision is returned
 * either synchronously by Evaluate or by WriteLocalGateDecisionAsync. A screenshot index can also
 * be imported from a staged directory whose path GetStagedScreenshotImportDirectory gives.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IRealDesktopFeatureReviewEvidenceService
{
    IReadOnlyList<string> RequiredScreenshotPages();

    IReadOnlyList<string> RequiredCommandIds();

    RealDesktopFeatureReviewGateDecision Evaluate(RealDesktopFeatureReviewEvidencePacket packet);

    Task<RealDesktopFeatureReviewGateDecision> WriteLocalGateDecisionAsync(
        RealDesktopFeatureReviewEvidencePacket packet,
        CancellationToken cancellationToken = default);

    string GetStagedScreenshotImportDirectory();

    Task<RealDesktopScreenshotImportSummary> ImportStagedScreenshotIndexAsync(
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
}
