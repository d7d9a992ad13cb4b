/*
 * Moves a device pairing session through its states. No session id is passed, so each call acts on
 * the current session, and each returns the session afterwards. ClearAsync returns nothing.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IDevicePairingService
{
    Task<DevicePairingSession> StartMockPairingAsync(CancellationToken cancellationToken = default);

    Task<DevicePairingSession> MarkWaitingForUserAsync(CancellationToken cancellationToken = default);

    Task<DevicePairingSession> SimulateApprovalAsync(CancellationToken cancellationToken = default);

    Task<DevicePairingSession> CancelAsync(CancellationToken cancellationToken = default);

    Task<DevicePairingSession> RevokeAsync(CancellationToken cancellationToken = default);

    Task ClearAsync(CancellationToken cancellationToken = default);
}
