/*
 * Creates a diagnostics snapshot asynchronously.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IDiagnosticsSnapshotService
{
    Task<DiagnosticSnapshot> CreateSnapshotAsync(CancellationToken cancellationToken = default);
}
