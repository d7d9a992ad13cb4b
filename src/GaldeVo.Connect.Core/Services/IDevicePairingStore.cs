/*
 * Keyless store for a device pairing session. Get returns the session or null, and neither save
 * nor clear takes a key.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IDevicePairingStore
{
    Task<DevicePairingSession?> GetAsync(CancellationToken cancellationToken = default);

    Task SaveAsync(DevicePairingSession session, CancellationToken cancellationToken = default);

    Task ClearAsync(CancellationToken cancellationToken = default);
}
