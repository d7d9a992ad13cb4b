/*
 * Extends the secret provider with writes. It can store a workspace key and delete it, and both
 * report a mutation result. One object can therefore read, set and clear the key.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IMemoryEndpointsConnectorSecretStore : IMemoryEndpointsConnectorSecretProvider
{
    Task<MemoryEndpointsConnectorSecretMutationResult> StoreWorkspaceKeyAsync(string workspaceKey, CancellationToken cancellationToken = default);

    Task<MemoryEndpointsConnectorSecretMutationResult> DeleteWorkspaceKeyAsync(CancellationToken cancellationToken = default);
}
