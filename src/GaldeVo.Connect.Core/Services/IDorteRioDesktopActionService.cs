/*
 * Declares a synchronous Validate step and an asynchronous ExecuteAsync for a single desktop
 * action. Both take the same DorteRioDesktopAction.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IDorteRioDesktopActionService
{
    DorteRioDesktopActionValidationResult Validate(DorteRioDesktopAction action);

    Task<DorteRioDesktopActionResult> ExecuteAsync(
        DorteRioDesktopAction action,
        CancellationToken cancellationToken = default);
}
