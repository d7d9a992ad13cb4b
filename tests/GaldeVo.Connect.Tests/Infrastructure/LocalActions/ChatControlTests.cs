using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Services;

namespace GaldeVo.Connect.Tests.Infrastructure.LocalActions;

public sealed class ChatControlTests
{
    /// <summary>
    /// The plan the Chat Control screen starts with.
    /// </summary>
    private const string ScreenSamplePlanJson = """
        {
          "planVersion": "1.0",
          "workspaceLabel": "personal-local-workspace",
          "approvalMode": "review-each-action",
          "approvedByOperator": false,
          "createdUtc": "2026-06-10T00:55:00Z",
          "actions": [
            { "actionId": "observe-001", "actionType": "read_active_window_title", "reason": "Confirm which app is active before taking action.", "approvedByOperator": false },
            { "actionId": "type-001", "actionType": "type_text", "text": "Hello from GaldeVo Chat Control.", "reason": "Type a harmless test sentence.", "approvedByOperator": false }
          ]
        }
        """;

    [Fact]
    public void ChatControlPlanIsValidatedAndAMacroBuildsAValidPlan()
    {
        var plans = new ChatControlPlanService();
        var macros = new ChatControlMacroPlanBuilderService(plans);
        var now = DateTimeOffset.UtcNow;

        var validation = plans.ValidatePlan(ScreenSamplePlanJson, now);
        var packet = plans.BuildEvidencePacket(ScreenSamplePlanJson, now);
        var built = macros.BuildPlanFromJson(
            """{ "macroName": "focus-and-type", "parameters": { "windowTitle": "Notepad", "text": "Hello {there}" } }""",
            now);

        // The joined errors become the failure message, so a failing run shows why the plan was
        // rejected.
        Assert.True(validation.Valid, string.Join(" | ", validation.Errors));
        // Both actions are unapproved, yet only the type_text action warns. The window-title read
        // raises no warning, and an unapproved action is a warning, not an error.
        Assert.Equal("Action 2: 'type_text' still needs local operator approval before it can run.", Assert.Single(validation.Warnings));
        // The plan hash is 64 lowercase hex characters.
        Assert.Matches("^[0-9a-f]{64}$", packet.PlanSha256);
        Assert.True(built.Valid, string.Join(" | ", built.Errors));
        Assert.Contains(macros.GetMacroLibrary(now).Recipes, recipe => recipe.MacroName == built.MacroName);
        // A macro's output must itself pass the same plan validation as a hand-written plan.
        Assert.True(plans.ValidatePlan(built.PlanJson, now).Valid);
        Assert.Contains("\"target\": \"Notepad\"", built.PlanJson, StringComparison.Ordinal);
        // Braces in a parameter value pass through literally and are not treated as placeholders.
        Assert.Contains("\"text\": \"Hello {there}\"", built.PlanJson, StringComparison.Ordinal);
        Assert.Contains("Bring Notepad to the front before typing.", built.PlanJson, StringComparison.Ordinal);
    }

    [Fact]
    public void UnsafeChatControlActionsAndIncompleteMacroRequestsAreRefused()
    {
        var plans = new ChatControlPlanService();
        var macros = new ChatControlMacroPlanBuilderService(plans);
        var now = DateTimeOffset.UtcNow;
        var plan = """
            { "approvalMode": "always", "actions": [
              { "actionId": "a", "actionType": "open_app", "target": "powershell.exe", "reason": "Open a shell." },
              { "actionId": "b", "actionType": "hotkey", "hotkey": "alt+f4", "reason": "Close it." },
              { "actionId": "c", "actionType": "run_script", "reason": "Run it." } ] }
            """;

        var refused = plans.ValidatePlan(plan, now);

        // One error per problem, plan-level first and then per action in plan order, using 1-based
        // action numbers; the comparison checks exact text and order.
        Assert.Equal(
            [
                "Approval mode 'always' is not a local approval mode.",
                "Action 1: the target must be a plain executable name that is not a shell or terminal.",
                "Action 2: hotkey 'alt+f4' is not allowlisted.",
                "Action 3: action type 'run_script' is not in the chat-control allowlist."
            ],
            refused.Errors);
        // A missing required parameter is the only error reported.
        Assert.Equal(["Parameter 'url' is required."], macros.BuildPlan(new ChatControlMacroPlanRequest { MacroName = "open-web-page" }, now).Errors);
        // A file URL is refused even though the url parameter is present.
        Assert.False(macros.BuildPlan(new ChatControlMacroPlanRequest { MacroName = "open-web-page", Parameters = new Dictionary<string, string> { ["url"] = "file:///etc/passwd" } }, now).Valid);
        Assert.False(macros.BuildPlan(new ChatControlMacroPlanRequest { MacroName = "format-disk" }, now).Valid);
    }
}
