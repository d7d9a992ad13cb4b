/*
 * Declares the lifecycle of active sessions. StartSessionAsync builds a snapshot from a handoff
 * and a local inbox request. RefreshSessionAsync and CheckInAsync then name a session only by a
 * localRequestId string. ListSessionsAsync returns every snapshot it holds.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IDorteRioActiveSessionService
{
    Task<DorteRioActiveSessionSnapshot> StartSessionAsync(
        DorteRioHandoff handoff,
        AgentInboxRequest localRequest,
        AppSettings settings,
        DateTimeOffset observedUtc,
        CancellationToken cancellationToken = default);

    Task<DorteRioActiveSessionRefreshResult> RefreshSessionAsync(
        string localRequestId,
        DateTimeOffset observedUtc,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike RefreshSessionAsync, this call takes AppSettings, as StartSessionAsync does.
    /// </summary>
    Task<DorteRioActiveSessionCheckInResult> CheckInAsync(
        string localRequestId,
        AppSettings settings,
        DateTimeOffset observedUtc,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<DorteRioActiveSessionSnapshot>> ListSessionsAsync(
        CancellationToken cancellationToken = default);
}
