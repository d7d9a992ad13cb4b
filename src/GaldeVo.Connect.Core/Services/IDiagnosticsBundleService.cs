/*
 * Creates a diagnostic bundle asynchronously.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IDiagnosticsBundleService
{
    Task<DiagnosticBundleResult> CreateBundleAsync(CancellationToken cancellationToken = default);
}
