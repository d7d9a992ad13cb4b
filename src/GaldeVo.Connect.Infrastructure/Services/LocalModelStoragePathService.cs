/*
 * Resolves where local model data lives: a storage root, a download staging directory, and fixed
 * catalog, intake, content-store and registry paths beneath the root. Every public path call
 * reloads settings synchronously, so a changed configured root is picked up on the next call.
 * Configured directories are trimmed, environment-expanded and made absolute, while blank ones
 * fall back to defaults.
 */
namespace GaldeVo.Connect.Infrastructure.Services;

using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;

/// <summary>本地模型按路径区分的存储服务。</summary>
public sealed class LocalModelStoragePathService : ILocalModelStoragePathService
{
    private readonly IAppDataPathProvider pathProvider;
    private readonly ISettingsStore settingsStore;

    public LocalModelStoragePathService(IAppDataPathProvider pathProvider, ISettingsStore settingsStore)
    {
        this.pathProvider = pathProvider;
        this.settingsStore = settingsStore;
    }

    /// <inheritdoc />
    public string GetDefaultModelStorageRootDirectory() => Path.Combine(this.pathProvider.GetRootDirectory(), "Models");

    /// <inheritdoc />
    public string GetModelStorageRootDirectory()
    {
        var settings = this.LoadSettingsOrDefault();
        return this.ResolveStorageRoot(settings);
    }

    /// <inheritdoc />
    public string GetCatalogPath() =>
        Path.Combine(this.GetModelStorageRootDirectory(), "Catalog", "local-model-catalog.json");

    /// <inheritdoc />
    public string GetDownloadStageDirectory()
    {
        var settings = this.LoadSettingsOrDefault();
        var root = this.ResolveStorageRoot(settings);
        // A relative download directory is joined to the resolved storage root, not to the app
        // data root; a blank one becomes root\Downloads.
        return ResolveDirectory(settings.ModelDownloadDirectory, root, Path.Combine(root, "Downloads"));
    }

    /// <inheritdoc />
    public string GetIntakeDirectory() => Path.Combine(this.GetModelStorageRootDirectory(), "Intake");

    /// <inheritdoc />
    public string GetContentStoreDirectory() =>
        Path.Combine(this.GetModelStorageRootDirectory(), "Store", "sha256");

    /// <inheritdoc />
    public string GetRegistryPath() =>
        Path.Combine(this.GetModelStorageRootDirectory(), "Registry", "local-model-registry.json");

    /// <inheritdoc />
    public string GetIntakeLedgerPath() =>
        Path.Combine(this.GetModelStorageRootDirectory(), "Registry", "local-model-intake-ledger.json");

    /// <inheritdoc />
    public string GetRegistryDatabasePath() =>
        Path.Combine(this.GetModelStorageRootDirectory(), "Registry", "local-model-registry.db.json");

    private GaldeVo.Connect.Core.Domain.AppSettings
        LoadSettingsOrDefault()
    {
        // Only IO, access and invalid-operation failures are swallowed and replaced by default
        // settings, so path lookups still return a path; other exceptions propagate.
        try
        {
            // Blocks on the async load with no cancellation.
            return this.settingsStore.LoadAsync(default).ConfigureAwait(false).GetAwaiter().GetResult();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            return new GaldeVo.Connect.Core.Domain.AppSettings();
        }
    }

    /// <summary>
    /// For example, with app root C:\App a configured "Models2" gives C:\App\Models2, and a blank
    /// setting gives C:\App\Models.
    /// </summary>
    private string ResolveStorageRoot(GaldeVo.Connect.Core.Domain.AppSettings settings) =>
        ResolveDirectory(
            settings.ModelStorageRootDirectory,
            this.pathProvider.GetRootDirectory(),
            this.GetDefaultModelStorageRootDirectory());

    private static string
        ResolveDirectory(string? configuredPath, string relativeBaseDirectory, string defaultDirectory)
    {
        // A null setting is treated like an empty one and takes the default.
        var normalized = (configuredPath ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(normalized))
        {
            return Path.GetFullPath(defaultDirectory);
        }

        // Variables are expanded before the qualification check, so "%LOCALAPPDATA%\Models" counts
        // as absolute; GetFullPath then collapses "." and ".." segments.
        var expanded = Environment.ExpandEnvironmentVariables(normalized);
        return Path.GetFullPath(Path.IsPathFullyQualified(expanded)
            ? expanded
            : Path.Combine(relativeBaseDirectory, expanded));
    }
}
