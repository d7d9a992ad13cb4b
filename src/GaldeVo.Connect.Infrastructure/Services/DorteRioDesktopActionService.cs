using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Checks one remote desktop action against DorteRioDesktopActionPolicy and runs it through the
/// desktop automation platform, the browser launcher or the window observer. Results carry
/// metadata only; typed text and targets are never copied into them.
/// </summary>
public sealed class DorteRioDesktopActionService : IDorteRioDesktopActionService
{
    private readonly ILocalDesktopAutomationPlatform platform;
    private readonly ILocalDesktopObservationProvider observationProvider;
    private readonly IExternalBrowserLauncher browserLauncher;

    public DorteRioDesktopActionService(
        ILocalDesktopAutomationPlatform platform,
        ILocalDesktopObservationProvider observationProvider,
        IExternalBrowserLauncher browserLauncher)
    {
        ArgumentNullException.ThrowIfNull(platform);
        ArgumentNullException.ThrowIfNull(observationProvider);
        ArgumentNullException.ThrowIfNull(browserLauncher);
        this.platform = platform;
        this.observationProvider = observationProvider;
        this.browserLauncher = browserLauncher;
    }

    public DorteRioDesktopActionValidationResult Validate(DorteRioDesktopAction action)
    {
        ArgumentNullException.ThrowIfNull(action);
        var actionType = DorteRioDesktopActionPolicy.NormalizeActionType(action.ActionType);
        var finding = actionType switch
        {
            "list_windows" => null,
            "open_url" => DorteRioDesktopActionPolicy.TryCreateBrowserUri(action.Target, out _)
                ? null
                : "open_url needs an absolute http or https URL without credentials.",
            "open_app" => !DorteRioDesktopActionPolicy.IsSafeApplicationId(action.Target)
                ? "open_app needs a plain .exe application id."
                : DorteRioDesktopActionPolicy.IsKnownCommandHostApplicationId(action.Target)
                    ? "open_app refuses command hosts and shells."
                    : null,
            "focus_window" => DorteRioDesktopActionPolicy.IsValidWindowTarget(action.Target)
                ? null
                : "focus_window needs a window title of 1 to 160 characters.",
            "type_text" => DorteRioDesktopActionPolicy.IsValidText(action.Text)
                ? null
                : "type_text needs 1 to 4000 characters without control characters.",
            "hotkey" => DorteRioDesktopActionPolicy.IsAllowedHotkey(action.Hotkey)
                ? null
                : "hotkey is not on the allowlist.",
            "move_pointer" => action.X is { } x && action.Y is { } y && DorteRioDesktopActionPolicy.AreCoordinatesAccepted(x, y)
                ? null
                : "move_pointer needs coordinates within range.",
            "mouse_click" => action.X is { } x && action.Y is { } y && DorteRioDesktopActionPolicy.AreCoordinatesAccepted(x, y)
                    && DorteRioDesktopActionPolicy.IsValidClickCount(action.ClickCount)
                ? null
                : "mouse_click needs coordinates within range and one or two clicks.",
            "wait" => DorteRioDesktopActionPolicy.IsValidWaitSeconds(action.Seconds)
                ? null
                : "wait needs 0 to 30 seconds.",
            _ => "The action type is not supported."
        };
        return new DorteRioDesktopActionValidationResult
        {
            IsValid = finding is null,
            ActionType = actionType,
            Findings = finding is null ? [] : [finding]
        };
    }

    public async Task<DorteRioDesktopActionResult> ExecuteAsync(
        DorteRioDesktopAction action,
        CancellationToken cancellationToken = default)
    {
        var validation = Validate(action);
        if (!validation.IsValid)
        {
            return new DorteRioDesktopActionResult
            {
                ActionType = validation.ActionType,
                DisplayMessage = "The desktop action was not run: " + string.Join(" ", validation.Findings)
            };
        }

        int? visibleWindowCount = null;
        bool executed;
        switch (validation.ActionType)
        {
            case "list_windows":
                var observation = await observationProvider.ObserveVisibleWindowsAsync(cancellationToken).ConfigureAwait(false);
                executed = observation.VisibleWindowCountCaptured;
                visibleWindowCount = executed ? observation.VisibleWindowCount : null;
                break;
            case "open_url":
                DorteRioDesktopActionPolicy.TryCreateBrowserUri(action.Target, out var uri);
                executed = await browserLauncher.LaunchUriAsync(uri!, cancellationToken).ConfigureAwait(false);
                break;
            case "wait":
                await Task.Delay(TimeSpan.FromSeconds(action.Seconds!.Value), cancellationToken).ConfigureAwait(false);
                executed = true;
                break;
            default:
                executed = validation.ActionType switch
                {
                    "open_app" => platform.TryLaunchApplication(action.Target.Trim()),
                    "focus_window" => platform.TryFocusWindow(action.Target.Trim()),
                    "type_text" => platform.TryTypeText(action.Text),
                    "hotkey" => platform.TrySendHotkey(action.Hotkey.Trim().ToLowerInvariant()),
                    "move_pointer" => platform.TryMovePointer(action.X!.Value, action.Y!.Value),
                    _ => platform.TryClickPointer(action.X!.Value, action.Y!.Value, action.ClickCount)
                };
                break;
        }

        return new DorteRioDesktopActionResult
        {
            ActionType = validation.ActionType,
            Executed = executed,
            VisibleWindowCount = visibleWindowCount,
            DisplayMessage = executed
                ? $"The {validation.ActionType} action ran on this desktop."
                : $"The {validation.ActionType} action could not run on this desktop."
        };
    }
}
