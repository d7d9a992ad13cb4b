using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Persistence;

/// <summary>
/// Keeps every local request room, one per agent inbox request, in request-rooms.json under the
/// app data root. Changes are read, applied and written under one gate, so two writers never
/// lose each other's messages.
/// </summary>
public sealed class JsonRequestRoomStore
{
    private const string RoomsFileName = "request-rooms.json";

    private readonly IAppDataPathProvider pathProvider;
    private readonly AtomicJsonFileStore<List<RequestRoomSnapshot>> store;
    private readonly SemaphoreSlim gate = new(1, 1);

    public JsonRequestRoomStore(IAppDataPathProvider pathProvider, IFileSystem fileSystem)
    {
        this.pathProvider = pathProvider;
        store = new AtomicJsonFileStore<List<RequestRoomSnapshot>>(
            fileSystem,
            GaldeVoJsonContext.Default.ListRequestRoomSnapshot,
            () => []);
    }

    public Task<List<RequestRoomSnapshot>> LoadAsync(CancellationToken cancellationToken = default) =>
        store.ReadAsync(pathProvider.GetFilePath(RoomsFileName), cancellationToken);

    /// <summary>
    /// Runs the change on the stored rooms and writes them back; the change may add, replace or
    /// leave rooms as they are, and its result is returned.
    /// </summary>
    public async Task<T> UpdateAsync<T>(Func<List<RequestRoomSnapshot>, T> change, CancellationToken cancellationToken = default)
    {
        await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var rooms = await LoadAsync(cancellationToken).ConfigureAwait(false);
            var result = change(rooms);
            await store.WriteAsync(pathProvider.GetFilePath(RoomsFileName), rooms, cancellationToken).ConfigureAwait(false);
            return result;
        }
        finally
        {
            gate.Release();
        }
    }
}
