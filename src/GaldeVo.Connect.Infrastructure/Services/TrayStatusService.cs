using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// The tray icon's read-only status: how many inbox requests and permission requests wait for the
/// owner, and that runtime endpoint access stays disabled.
/// </summary>
public sealed class TrayStatusService : ITrayStatusService
{
    private readonly IAgentInboxService inboxService;
    private readonly IPermissionManifestService permissionService;
    private readonly IUtcClock clock;

    public TrayStatusService(IAgentInboxService inboxService, IPermissionManifestService permissionService, IUtcClock clock)
    {
        ArgumentNullException.ThrowIfNull(inboxService);
        ArgumentNullException.ThrowIfNull(permissionService);
        ArgumentNullException.ThrowIfNull(clock);
        this.inboxService = inboxService;
        this.permissionService = permissionService;
        this.clock = clock;
    }

    public async Task<TrayStatusSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default)
    {
        // Inbox and permission requests are summed into one number and cannot be told apart
        // afterwards. The two lists are read one after the other, so the total may mix two
        // moments.
        var pending = (await inboxService.ListPendingAsync(cancellationToken).ConfigureAwait(false)).Count
            + (await permissionService.ListPendingRequestsAsync(cancellationToken).ConfigureAwait(false)).Count;
        // ObservedUtc is taken after both lists are read. The tooltip shows a count only when it
        // is above zero.
        return new TrayStatusSnapshot
        {
            ObservedUtc = clock.UtcNow(),
            PendingReviewCount = pending,
            RuntimeEndpointAccess = "Disabled",
            Tooltip = pending > 0
                ? $"GaldeVo Connect Preview — {pending} waiting — Runtime Disabled"
                : "GaldeVo Connect Preview — Runtime Disabled",
            StatusLabel = "Runtime endpoint access: Disabled"
        };
    }
}
