/*
 * Turns a batch of remote desktop actions into a scope naming the local apps and categories they
 * will touch, then asks the permission manifest service to authorize that scope. AuthorizeAsync
 * walks the actions in order and carries a current application or category between steps, so
 * typing, hotkeys and clicks inherit the target set by an earlier open or focus step. When there
 * is no such target, it asks the platform for the foreground app or the app under a point. Targets
 * that cannot be resolved to a safe app id clear AllTargetsResolved instead of throwing.
 * RevalidateAsync later re-resolves one action's live target through the platform and blocks it
 * locally if it falls outside the approved scope, before deferring to the same permission call.
 */
using System.Security.Cryptography;
using System.Text;

using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed class DorteRioActionAuthorizationService :
    IDorteRioActionAuthorizationService
{
    private readonly IPermissionManifestService permissionService;
    /// <summary>
    /// Maps window targets, screen points and the foreground window to app ids, both while building
    /// a scope and when revalidating a single action.
    /// </summary>
    private readonly ILocalDesktopAutomationPlatform platform;

    public DorteRioActionAuthorizationService(
        IPermissionManifestService permissionService,
        ILocalDesktopAutomationPlatform platform)
    {
        ArgumentNullException.ThrowIfNull(permissionService);
        ArgumentNullException.ThrowIfNull(platform);
        this.permissionService = permissionService;
        this.platform = platform;
    }

    /// <summary>
    /// Throws on a null instruction, null actions or an empty list, but tolerates a null session
    /// id, which becomes an empty string in the scope. The result is the permission service's task,
    /// returned without awaiting.
    /// </summary>
    public Task<DorteRioActionAuthorizationResult> AuthorizeAsync(
        string remoteSessionId,
        DorteRioInstruction instruction,
        IReadOnlyList<DorteRioDesktopAction> actions,
        DateTimeOffset observedUtc,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(instruction);
        ArgumentNullException.ThrowIfNull(actions);
        if (actions.Count == 0)
        {
            throw new ArgumentException(
                "At least one validated remote desktop action is required.",
                nameof(actions));
        }

        // Ordinal sets drop duplicate targets, and the arrays built from them are sorted
        // ordinally, so the same set of targets yields the same scope whatever order they first
        // appeared in.
        var targetApplications = new HashSet<string>(StringComparer.Ordinal);
        var targetCategories = new HashSet<string>(StringComparer.Ordinal);
        // Starts true, and any one unresolvable step sets it false for the whole batch; nothing
        // sets it back to true.
        var allTargetsResolved = true;
        // The current app, current category and switch flag are shared across loop iterations and
        // describe where the next input-style action will land.
        var currentApplicationId = string.Empty;
        var currentCategoryId = string.Empty;
        // Set after an application-switch hotkey, because the window that then has focus is
        // unknown. Only open_url, open_app and focus_window clear it again.
        var terminalShortcutRequired = false;
        foreach (var action in actions)
        {
            var actionType = DorteRioDesktopActionPolicy.NormalizeActionType(
                action.ActionType);
            switch (actionType)
            {
                // Observation actions add their category but leave the current input target
                // unchanged.
                case "list_windows":
                case "move_pointer":
                case "wait":
                    targetCategories.Add("desktop-observation");
                    break;

                case "open_url":
                    targetCategories.Add("browser");
                    currentApplicationId = string.Empty;
                    currentCategoryId = "browser";
                    terminalShortcutRequired = false;
                    break;

                // An id that is not safe still marks the batch unresolved rather than failing the
                // call.
                case "open_app":
                    currentApplicationId = LocalTrustedAutoApprovalPolicy.NormalizeAppId(
                        action.Target);
                    currentCategoryId = string.Empty;
                    terminalShortcutRequired = false;
                    if (LocalTrustedAutoApprovalPolicy.IsSafeAppId(
                        currentApplicationId))
                    {
                        targetApplications.Add(currentApplicationId);
                    }
                    else
                    {
                        allTargetsResolved = false;
                    }
                    break;

                case "focus_window":
                    currentCategoryId = string.Empty;
                    terminalShortcutRequired = false;
                    // The window's owning app becomes the current target only if the platform
                    // resolves it and it passes the safety check; otherwise the current app is
                    // cleared.
                    if (platform.TryResolveWindowApplicationId(
                        action.Target,
                        out var focusedApplicationId) &&
                        LocalTrustedAutoApprovalPolicy.IsSafeAppId(
                            focusedApplicationId))
                    {
                        currentApplicationId =
                            LocalTrustedAutoApprovalPolicy.NormalizeAppId(
                                focusedApplicationId);
                        targetApplications.Add(currentApplicationId);
                    }
                    else
                    {
                        currentApplicationId = string.Empty;
                        allTargetsResolved = false;
                    }
                    break;

                case "type_text":
                case "hotkey":
                    // Resolution order: after a switch the step is unresolved; then the current
                    // app; then the current category; then the live foreground app, which also
                    // becomes the current app; otherwise unresolved.
                    if (terminalShortcutRequired)
                    {
                        allTargetsResolved = false;
                    }
                    else if (currentApplicationId.Length > 0)
                    {
                        targetApplications.Add(currentApplicationId);
                    }
                    else if (currentCategoryId.Length > 0)
                    {
                        targetCategories.Add(currentCategoryId);
                    }
                    else if (platform.TryGetForegroundApplicationId(
                        out var foregroundApplicationId) &&
                             LocalTrustedAutoApprovalPolicy.IsSafeAppId(
                                 foregroundApplicationId))
                    {
                        currentApplicationId =
                            LocalTrustedAutoApprovalPolicy.NormalizeAppId(
                                foregroundApplicationId);
                        targetApplications.Add(currentApplicationId);
                    }
                    else
                    {
                        allTargetsResolved = false;
                    }

                    // A null hotkey stays null and never matches. For example, " Alt+Tab " trims
                    // and lowercases to "alt+tab", while type_text never counts as a switch
                    // because of the action-type check.
                    var normalizedHotkey = action.Hotkey?.Trim().ToLowerInvariant();
                    var isApplicationSwitch =
                        actionType == "hotkey" &&
                        (normalizedHotkey == "alt+tab" ||
                         normalizedHotkey == "win+d");
                    if (!isApplicationSwitch)
                    {
                        break;
                    }

                    // Clearing both targets makes the next type_text or hotkey unresolved through
                    // the switch flag, and makes a click fall through to the point lookup.
                    currentApplicationId = string.Empty;
                    currentCategoryId = string.Empty;
                    terminalShortcutRequired = true;
                    break;

                case "mouse_click":
                    // Follows the same fallback chain as typing but ignores the switch flag. The
                    // live lookup needs both X and Y, so a click with a missing coordinate is
                    // unresolved.
                    if (currentApplicationId.Length > 0)
                    {
                        targetApplications.Add(currentApplicationId);
                    }
                    else if (currentCategoryId.Length > 0)
                    {
                        targetCategories.Add(currentCategoryId);
                    }
                    else if (action.X is { } x &&
                        action.Y is { } y &&
                        platform.TryResolvePointApplicationId(
                            x,
                            y,
                            out var clickedApplicationId) &&
                        LocalTrustedAutoApprovalPolicy.IsSafeAppId(
                            clickedApplicationId))
                    {
                        currentApplicationId =
                            LocalTrustedAutoApprovalPolicy.NormalizeAppId(
                                clickedApplicationId);
                        targetApplications.Add(currentApplicationId);
                    }
                    else
                    {
                        allTargetsResolved = false;
                    }
                    break;

                default:
                    // Unknown action types add no target but still appear in ActionTypes and
                    // StepCount.
                    allTargetsResolved = false;
                    break;
            }
        }

        // A null instruction text hashes as the empty string. The lowercase hex SHA-256 ties the
        // scope to the exact instruction text.
        var instructionText = instruction.InstructionText ?? string.Empty;
        // ActionTypes keeps the original order and any duplicates, one entry per action, so its
        // length equals StepCount.
        var scope = new RemoteDesktopActionScope
        {
            RemoteSessionId = remoteSessionId?.Trim() ?? string.Empty,
            InstructionId = instruction.Id?.Trim() ?? string.Empty,
            InstructionSha256 = Convert.ToHexString(
                    SHA256.HashData(Encoding.UTF8.GetBytes(instructionText)))
                .ToLowerInvariant(),
            ActionTypes = actions
                .Select(action =>
                    DorteRioDesktopActionPolicy.NormalizeActionType(
                        action.ActionType))
                .ToArray(),
            TargetAppIds = targetApplications.OrderBy(
                value => value,
                StringComparer.Ordinal).ToArray(),
            TargetCategoryIds = targetCategories.OrderBy(
                value => value,
                StringComparer.Ordinal).ToArray(),
            AllTargetsResolved = allTargetsResolved,
            StepCount = actions.Count,
        };
        // The allow or deny decision is made entirely by the permission service; this method only
        // builds the scope it judges.
        return permissionService.AuthorizeRemoteDesktopActionAsync(
            scope,
            observedUtc,
            cancellationToken);
    }

    /// <summary>
    /// The local target check runs only when the scope was fully resolved. For a partly resolved
    /// scope, the call goes straight to the permission service. A local mismatch returns a blocked
    /// result without consulting that service.
    /// </summary>
    public Task<DorteRioActionAuthorizationResult> RevalidateAsync(
        RemoteDesktopActionScope scope,
        DorteRioDesktopAction action,
        DateTimeOffset observedUtc,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(scope);
        ArgumentNullException.ThrowIfNull(action);
        if (scope.AllTargetsResolved &&
            !IsExecutionTargetCovered(scope, action))
        {
            return Task.FromResult(new DorteRioActionAuthorizationResult
            {
                Status = "blocked",
                DisplayMessage =
                    "The actual local app target no longer matches the " +
                    "approved protected remote scope.",
                Scope = scope,
            });
        }

        return permissionService.AuthorizeRemoteDesktopActionAsync(
            scope,
            observedUtc,
            cancellationToken);
    }

    /// <summary>
    /// Unlike AuthorizeAsync, this check has no step history: it resolves the target of one action
    /// from the live desktop state alone.
    /// </summary>
    private bool IsExecutionTargetCovered(
        RemoteDesktopActionScope scope,
        DorteRioDesktopAction action)
    {
        var actionType = DorteRioDesktopActionPolicy.NormalizeActionType(
            action.ActionType);
        if (actionType == "list_windows" ||
            actionType == "wait" ||
            actionType == "move_pointer")
        {
            // Observation and open_url steps are covered by their category alone, with no app
            // lookup.
            return scope.TargetCategoryIds.Contains(
                "desktop-observation",
                StringComparer.Ordinal);
        }

        if (actionType == "open_url")
        {
            return scope.TargetCategoryIds.Contains(
                "browser",
                StringComparer.Ordinal);
        }

        var applicationId = string.Empty;
        // A mouse_click without both coordinates, and any unknown type, reaches the default arm
        // and counts as not covered.
        var resolved = actionType switch
        {
            "open_app" =>
                TryNormalizeActionApplicationId(
                    action.Target,
                    out applicationId),
            "focus_window" =>
                platform.TryResolveWindowApplicationId(
                    action.Target,
                    out applicationId),
            "mouse_click" when
                action.X is { } x && action.Y is { } y =>
                platform.TryResolvePointApplicationId(
                    x,
                    y,
                    out applicationId),
            "type_text" or "hotkey" =>
                platform.TryGetForegroundApplicationId(out applicationId),
            _ => false,
        };
        // A target that is unresolved or fails the safety check is never covered.
        if (!resolved ||
            !LocalTrustedAutoApprovalPolicy.IsSafeAppId(applicationId))
        {
            return false;
        }

        var normalizedApplicationId =
            LocalTrustedAutoApprovalPolicy.NormalizeAppId(applicationId);
        if (scope.TargetAppIds.Contains(
            normalizedApplicationId,
            StringComparer.Ordinal))
        {
            return true;
        }

        // If the app is not listed directly, it is classified and covered when its category is in
        // the scope. For example, an app reached after open_url is covered when its category is
        // "browser".
        var candidate = LocalTrustedAutoApprovalPolicy.ClassifyInstalledApp(
            LocalTrustedAutoApprovalInstalledAppCandidate.Create(
                normalizedApplicationId,
                normalizedApplicationId,
                "protected-remote-execution"));
        return scope.TargetCategoryIds.Contains(
            candidate.CategoryId,
            StringComparer.Ordinal);
    }

    /// <summary>
    /// Wraps normalization and the safety check in a Try form so open_app fits the switch alongside
    /// the platform's Try lookups. The safety check runs on the normalized id.
    /// </summary>
    private static bool TryNormalizeActionApplicationId(
        string applicationId,
        out string normalizedApplicationId)
    {
        normalizedApplicationId =
            LocalTrustedAutoApprovalPolicy.NormalizeAppId(applicationId);
        return LocalTrustedAutoApprovalPolicy.IsSafeAppId(
            normalizedApplicationId);
    }
}
