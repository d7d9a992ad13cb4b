using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Security;

/// <summary>
/// Keeps permission requests and grants in permission-manifest.json under the app data root.
/// </summary>
public sealed class JsonPermissionManifestStore : IPermissionManifestStore
{
    private const string ManifestFileName = "permission-manifest.json";

    private readonly IAppDataPathProvider pathProvider;
    private readonly AtomicJsonFileStore<PermissionManifestDocument> store;

    public JsonPermissionManifestStore(IAppDataPathProvider pathProvider, IFileSystem fileSystem)
    {
        this.pathProvider = pathProvider;
        store = new AtomicJsonFileStore<PermissionManifestDocument>(
            fileSystem,
            GaldeVoJsonContext.Default.PermissionManifestDocument,
            () => new PermissionManifestDocument());
    }

    public Task<PermissionManifestDocument> LoadAsync(CancellationToken cancellationToken = default) =>
        store.ReadAsync(pathProvider.GetFilePath(ManifestFileName), cancellationToken);

    public Task SaveAsync(PermissionManifestDocument document, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(document);
        return store.WriteAsync(pathProvider.GetFilePath(ManifestFileName), document, cancellationToken);
    }
}
