using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Security;

/// <summary>
/// Keeps the one pairing session in device-pairing.json under the app data root. With no file,
/// the session read is the not-started one, stamped with the current time.
/// </summary>
public sealed class JsonDevicePairingStore : IDevicePairingStore
{
    private const string SessionFileName = "device-pairing.json";

    private readonly IAppDataPathProvider pathProvider;
    private readonly IFileSystem fileSystem;
    private readonly AtomicJsonFileStore<DevicePairingSession> store;

    public JsonDevicePairingStore(IAppDataPathProvider pathProvider, IFileSystem fileSystem, IUtcClock clock)
    {
        this.pathProvider = pathProvider;
        this.fileSystem = fileSystem;
        store = new AtomicJsonFileStore<DevicePairingSession>(
            fileSystem,
            GaldeVoJsonContext.Default.DevicePairingSession,
            () => DevicePairingSession.CreateInitial(clock.UtcNow()));
    }

    public async Task<DevicePairingSession?> GetAsync(CancellationToken cancellationToken = default) =>
        await store.ReadAsync(GetSessionPath(), cancellationToken).ConfigureAwait(false);

    public Task SaveAsync(DevicePairingSession session, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(session);
        return store.WriteAsync(GetSessionPath(), session, cancellationToken);
    }

    public Task ClearAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        fileSystem.DeleteFile(GetSessionPath());
        return Task.CompletedTask;
    }

    private string GetSessionPath() => pathProvider.GetFilePath(SessionFileName);
}
