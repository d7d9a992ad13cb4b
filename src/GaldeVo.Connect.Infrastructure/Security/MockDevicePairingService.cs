using System.Security.Cryptography;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Security;

/// <summary>
/// Walks the device pairing states locally: no device, relay or network is contacted, and approval
/// is simulated by the owner. Every state change is saved to the pairing store and audited without
/// the user code.
/// </summary>
public sealed class MockDevicePairingService : IDevicePairingService
{
    private const string Actor = "GaldeVo Connect Mock Pairing";
    private const string UserCodeAlphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
    private static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(10);

    private readonly IDevicePairingStore store;
    private readonly IAuditLog auditLog;
    private readonly IUtcClock clock;

    public MockDevicePairingService(IDevicePairingStore store, IAuditLog auditLog, IUtcClock clock)
    {
        this.store = store;
        this.auditLog = auditLog;
        this.clock = clock;
    }

    /// <summary>
    /// Starts over from any state with a new session and a new code.
    /// </summary>
    public async Task<DevicePairingSession> StartMockPairingAsync(CancellationToken cancellationToken = default)
    {
        var now = clock.UtcNow();
        var code = RandomNumberGenerator.GetString(UserCodeAlphabet, 8);
        var session = new DevicePairingSession
        {
            DevicePairingSessionId = $"mock-pairing-{Guid.NewGuid():N}",
            State = DevicePairingState.CodeIssued,
            UserCode = $"{code[..4]}-{code[4..]}",
            CreatedUtc = now,
            ExpiresUtc = now + CodeLifetime,
            UpdatedUtc = now,
            StatusReason = "Mock pairing code issued locally; no device or network is contacted."
        };
        await SaveAsync(session, cancellationToken).ConfigureAwait(false);
        return session;
    }

    public Task<DevicePairingSession> MarkWaitingForUserAsync(CancellationToken cancellationToken = default) =>
        MoveAsync(DevicePairingState.WaitingForUser, "Waiting for the owner to approve the mock pairing.", cancellationToken, DevicePairingState.CodeIssued);

    public Task<DevicePairingSession> SimulateApprovalAsync(CancellationToken cancellationToken = default) =>
        MoveAsync(DevicePairingState.Approved, "Mock pairing approved by the owner.", cancellationToken, DevicePairingState.CodeIssued, DevicePairingState.WaitingForUser);

    public Task<DevicePairingSession> CancelAsync(CancellationToken cancellationToken = default) =>
        MoveAsync(DevicePairingState.Cancelled, "Mock pairing cancelled by the owner.", cancellationToken, DevicePairingState.CodeIssued, DevicePairingState.WaitingForUser);

    public Task<DevicePairingSession> RevokeAsync(CancellationToken cancellationToken = default) =>
        MoveAsync(DevicePairingState.Revoked, "Mock paired device revoked by the owner.", cancellationToken, DevicePairingState.Approved);

    public Task ClearAsync(CancellationToken cancellationToken = default) => store.ClearAsync(cancellationToken);

    /// <summary>
    /// A session not in one of the allowed states comes back unchanged and unsaved, its reason
    /// saying why; a code past its expiry moves to Expired instead of the requested state.
    /// </summary>
    private async Task<DevicePairingSession> MoveAsync(
        DevicePairingState target,
        string reason,
        CancellationToken cancellationToken,
        params DevicePairingState[] allowedFrom)
    {
        var now = clock.UtcNow();
        var current = await store.GetAsync(cancellationToken).ConfigureAwait(false) ?? DevicePairingSession.CreateInitial(now);
        if (!allowedFrom.Contains(current.State))
        {
            return current with { StatusReason = $"Mock pairing cannot move from {current.State} to {target}." };
        }

        var next = now >= current.ExpiresUtc && current.State is DevicePairingState.CodeIssued or DevicePairingState.WaitingForUser
            ? current with { State = DevicePairingState.Expired, UpdatedUtc = now, StatusReason = "Mock pairing code expired before it was used." }
            : current with { State = target, UpdatedUtc = now, StatusReason = reason };
        await SaveAsync(next, cancellationToken).ConfigureAwait(false);
        return next;
    }

    private async Task SaveAsync(DevicePairingSession session, CancellationToken cancellationToken)
    {
        await store.SaveAsync(session, cancellationToken).ConfigureAwait(false);
        await auditLog.AppendAsync(
            AuditEvent.Create(
                AuditEventType.DevicePairing,
                Actor,
                session.UpdatedUtc,
                requestId: session.DevicePairingSessionId,
                scopeSummary: $"Mock device pairing {session.State}.",
                redactionStatus: "User code not persisted in audit.",
                details: new Dictionary<string, string> { ["state"] = session.State.ToString() }),
            cancellationToken).ConfigureAwait(false);
    }
}
