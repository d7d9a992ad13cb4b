/*
 * Declares read access to the connector secret: a status report and a workspace key whose result
 * is nullable, so callers must handle it being absent.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IMemoryEndpointsConnectorSecretProvider
{
    Task<MemoryEndpointsConnectorSecretStatus> GetStatusAsync(CancellationToken cancellationToken = default);

    Task<string?> TryGetWorkspaceKeyAsync(CancellationToken cancellationToken = default);
}
