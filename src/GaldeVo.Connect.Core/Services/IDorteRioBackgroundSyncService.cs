/*
 * Declares a background sync loop with a Start and StopAsync pair and a Snapshot property for its
 * current state. RunOnceAsync does one pass at a time the caller passes in. The loop is also
 * IAsyncDisposable.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IDorteRioBackgroundSyncService : IAsyncDisposable
{
    DorteRioBackgroundSyncSnapshot Snapshot { get; }

    void Start();

    Task StopAsync(CancellationToken cancellationToken = default);

    Task<DorteRioBackgroundSyncRunResult> RunOnceAsync(
        DateTimeOffset observedUtc,
        CancellationToken cancellationToken = default);
}
