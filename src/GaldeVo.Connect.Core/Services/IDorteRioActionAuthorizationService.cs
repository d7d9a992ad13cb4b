/*
 * Declares how desktop actions get permission: AuthorizeAsync judges a list of actions against one
 * instruction in a remote session. RevalidateAsync checks a single action against a
 * RemoteDesktopActionScope. Both return the same result type.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IDorteRioActionAuthorizationService
{
    Task<DorteRioActionAuthorizationResult> AuthorizeAsync(
        string remoteSessionId,
        DorteRioInstruction instruction,
        IReadOnlyList<DorteRioDesktopAction> actions,
        DateTimeOffset observedUtc,
        CancellationToken cancellationToken = default);

    Task<DorteRioActionAuthorizationResult> RevalidateAsync(
        RemoteDesktopActionScope scope,
        DorteRioDesktopAction action,
        DateTimeOffset observedUtc,
        CancellationToken cancellationToken = default);
}
