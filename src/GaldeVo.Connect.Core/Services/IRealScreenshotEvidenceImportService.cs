/*
 * Declares screenshot evidence import from an app-local staging directory, whose path
 * GetAppLocalImportDirectory returns. It also reads the last import summary, and both calls take a
 * time given by the caller.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IRealScreenshotEvidenceImportService
{
    string GetAppLocalImportDirectory();

    Task<RealScreenshotEvidenceImportSummary> ImportFromAppLocalStagingAsync(
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);

    Task<RealScreenshotEvidenceImportSummary> GetLastImportSummaryAsync(
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
}
