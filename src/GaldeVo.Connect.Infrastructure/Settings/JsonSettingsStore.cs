using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Settings;

/// <summary>
/// Keeps the whole AppSettings record in settings.json under the app data root; before the first
/// save, loading gives the record's defaults.
/// </summary>
public sealed class JsonSettingsStore : ISettingsStore
{
    private const string SettingsFileName = "settings.json";

    private readonly IAppDataPathProvider pathProvider;
    private readonly AtomicJsonFileStore<AppSettings> store;

    public JsonSettingsStore(IAppDataPathProvider pathProvider, IFileSystem fileSystem)
    {
        this.pathProvider = pathProvider;
        store = new AtomicJsonFileStore<AppSettings>(
            fileSystem,
            GaldeVoJsonContext.Default.AppSettings,
            () => new AppSettings());
    }

    public Task<AppSettings> LoadAsync(CancellationToken cancellationToken = default) =>
        store.ReadAsync(pathProvider.GetFilePath(SettingsFileName), cancellationToken);

    public Task SaveAsync(AppSettings settings, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(settings);
        return store.WriteAsync(pathProvider.GetFilePath(SettingsFileName), settings, cancellationToken);
    }
}
