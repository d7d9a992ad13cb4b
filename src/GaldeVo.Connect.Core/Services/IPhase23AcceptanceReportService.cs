/*
 * Declares one call that generates the acceptance report, returned as a Phase23AcceptanceReport.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IPhase23AcceptanceReportService
{
    Task<Phase23AcceptanceReport> GenerateMarkdownAsync(CancellationToken cancellationToken = default);
}
