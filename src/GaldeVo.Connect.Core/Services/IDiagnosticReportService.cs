/*
 * Generates a diagnostic report and exports it as JSON or Markdown text.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IDiagnosticReportService
{
    Task<DiagnosticReport> GenerateAsync(CancellationToken cancellationToken = default);

    Task<string> ExportJsonAsync(CancellationToken cancellationToken = default);

    Task<string> ExportMarkdownAsync(CancellationToken cancellationToken = default);
}
