/*
 * Declares persistence of the whole permission manifest. LoadAsync reads a
 * PermissionManifestDocument, and SaveAsync writes one back.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IPermissionManifestStore
{
    Task<PermissionManifestDocument> LoadAsync(CancellationToken cancellationToken = default);

    Task SaveAsync(PermissionManifestDocument document, CancellationToken cancellationToken = default);
}
