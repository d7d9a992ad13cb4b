using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Redaction;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Validates chat-control action plans pasted from an agent or the local chatbox against the
/// allowlist and the desktop action policy, and hashes them into evidence packets. Validation is a
/// dry run: nothing here touches the desktop.
/// </summary>
public sealed class ChatControlPlanService : IChatControlPlanService
{
    /// <summary>
    /// Entries are compared with == to the normalized action type, so each ActionType must be in
    /// the form NormalizeActionType returns. Entries that do not set MaximumCountPerPlan use the
    /// property's default limit.
    /// </summary>
    private static readonly ChatControlAllowedAction[] AllowedActions =
    [
        new() { ActionType = "read_active_window_title", Description = "Read the title of the active window.", RequiresLocalOperatorApproval = false },
        new() { ActionType = "list_windows", Description = "Count the visible top-level windows.", RequiresLocalOperatorApproval = false },
        new() { ActionType = "focus_window", Description = "Bring the window whose title contains the target text to the front." },
        new() { ActionType = "open_app", Description = "Open a desktop app by its executable name; shells and terminals are refused." },
        new() { ActionType = "open_url", Description = "Open an http or https address in the default browser." },
        new() { ActionType = "type_text", Description = "Type plain text into the foreground app." },
        new() { ActionType = "hotkey", Description = "Press one allowlisted hotkey." },
        new() { ActionType = "move_pointer", Description = "Move the pointer to screen coordinates." },
        new() { ActionType = "mouse_click", Description = "Click once at screen coordinates." },
        new() { ActionType = "wait", Description = "Wait up to 30 seconds." }
    ];

    /// <summary>
    /// Always a fresh default descriptor; the timestamp is not used.
    /// </summary>
    public ChatControlSessionDescriptor GetSessionDescriptor(DateTimeOffset generatedUtc) => new();

    public IReadOnlyList<ChatControlAllowedAction> GetAllowedActions() => [.. AllowedActions];

    public ChatControlPlanValidationResult ValidatePlan(string planJson, DateTimeOffset generatedUtc)
    {
        var errors = new List<string>();
        var warnings = new List<string>();
        var redactionHits = new List<string>();
        var plan = LocalActionQueueService.TryParsePastedJson<ChatControlActionPlan>(planJson);
        if (plan is null)
        {
            errors.Add("Plan JSON is missing or is not a chat-control action plan.");
        }
        else
        {
            // The mode must equal one of the descriptor's approval modes exactly, case included.
            if (!new ChatControlSessionDescriptor().ApprovalModes.Contains(plan.ApprovalMode, StringComparer.Ordinal))
            {
                errors.Add($"Approval mode '{plan.ApprovalMode}' is not a local approval mode.");
            }

            if (plan.Actions.Count == 0)
            {
                errors.Add("Plan must contain at least one action.");
            }

            // Every action is checked and its errors are collected, so one bad action does not
            // hide problems in later ones.
            for (var index = 0; index < plan.Actions.Count; index++)
            {
                ValidateAction(plan, index, errors, warnings);
            }

            foreach (var allowed in AllowedActions)
            {
                // Types are normalized the same way as in ValidateAction, so different spellings
                // of one type count toward the same limit.
                if (plan.Actions.Count(action => DorteRioDesktopActionPolicy.NormalizeActionType(action.ActionType) == allowed.ActionType) > allowed.MaximumCountPerPlan)
                {
                    errors.Add($"Plan holds more than {allowed.MaximumCountPerPlan} '{allowed.ActionType}' actions.");
                }
            }
        }

        // The secret scan reads the raw text even when parsing failed, so a secret in an
        // unparseable paste is still reported. Null text is scanned as empty.
        if (SecretRedactor.ContainsRuntimeToken(planJson ?? string.Empty))
        {
            redactionHits.Add("Plan JSON holds a token, key, password or connection secret.");
            errors.Add("Plan contains secret-like text; remove it before validation.");
        }

        return new ChatControlPlanValidationResult
        {
            Valid = errors.Count == 0,
            Errors = errors,
            Warnings = warnings,
            AllowedActions = [.. AllowedActions],
            GeneratedUtc = generatedUtc,
            RedactionHits = redactionHits
        };
    }

    /// <summary>
    /// The hash is taken over the text exactly as given, whitespace included, whether or not it
    /// validates.
    /// </summary>
    public ChatControlEvidencePacket BuildEvidencePacket(string planJson, DateTimeOffset generatedUtc) => new()
    {
        GeneratedUtc = generatedUtc,
        ValidationResult = ValidatePlan(planJson, generatedUtc),
        PlanSha256 = LocalModelProviderPromptEvidence.ComputeSha256(planJson)
    };

    /// <summary>
    /// Checks one action's identity, type and reason, then the inputs its type needs against the
    /// desktop action policy.
    /// </summary>
    private static void ValidateAction(ChatControlActionPlan plan, int index, List<string> errors, List<string> warnings)
    {
        var action = plan.Actions[index];
        var actionId = action.ActionId?.Trim() ?? string.Empty;
        var actionType = DorteRioDesktopActionPolicy.NormalizeActionType(action.ActionType);
        var label = $"Action {index + 1}";
        // Ids are trimmed and compared ordinally, so "a" and " a " count as duplicates. Each copy
        // of a duplicated id reports its own error.
        if (actionId.Length == 0)
        {
            errors.Add($"{label}: action id is required.");
        }
        else if (plan.Actions.Count(other => string.Equals(other.ActionId?.Trim(), actionId, StringComparison.Ordinal)) > 1)
        {
            errors.Add($"{label}: action id '{actionId}' appears more than once.");
        }

        if (string.IsNullOrWhiteSpace(action.Reason))
        {
            errors.Add($"{label}: a reason is required.");
        }

        // An unknown type stops here, with no input checks and no approval warning for it.
        var allowed = AllowedActions.FirstOrDefault(candidate => candidate.ActionType == actionType);
        if (allowed is null)
        {
            errors.Add($"{label}: action type '{actionType}' is not in the chat-control allowlist.");
            return;
        }

        // The limits in these messages are written out here, not read from the policy, so they
        // must be kept in step with it by hand. Coordinates the policy rejects get the same
        // message as missing ones.
        var inputError = actionType switch
        {
            "focus_window" when !DorteRioDesktopActionPolicy.IsValidWindowTarget(action.Target) =>
                "a window title fragment of 1 to 160 characters is required",
            "open_app" when !DorteRioDesktopActionPolicy.IsSafeApplicationId(action.Target)
                || DorteRioDesktopActionPolicy.IsKnownCommandHostApplicationId(action.Target) =>
                "the target must be a plain executable name that is not a shell or terminal",
            "open_url" when !DorteRioDesktopActionPolicy.TryCreateBrowserUri(action.Target, out _) =>
                "the target must be an http or https address",
            "type_text" when !DorteRioDesktopActionPolicy.IsValidText(action.Text) =>
                "text of 1 to 4000 characters without control characters is required",
            "hotkey" when !DorteRioDesktopActionPolicy.IsAllowedHotkey(action.Hotkey) =>
                $"hotkey '{action.Hotkey}' is not allowlisted",
            "move_pointer" or "mouse_click" when action.X is not { } x || action.Y is not { } y
                || !DorteRioDesktopActionPolicy.AreCoordinatesAccepted(x, y) =>
                "screen coordinates x and y are required",
            "wait" when !DorteRioDesktopActionPolicy.IsValidWaitSeconds(action.Seconds) =>
                "seconds from 0 to 30 are required",
            _ => null
        };
        if (inputError is not null)
        {
            errors.Add($"{label}: {inputError}.");
        }

        // Missing approval is a warning, not an error, so the plan can still be valid. Approval on
        // either the plan or the action silences it.
        if (allowed.RequiresLocalOperatorApproval && !plan.ApprovedByOperator && !action.ApprovedByOperator)
        {
            warnings.Add($"{label}: '{actionType}' still needs local operator approval before it can run.");
        }
    }
}
