using System.Globalization;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Turns one remote instruction into at most one allowlisted desktop action, on this machine and
/// without sending the text anywhere. The instruction is read as a verb phrase: "list windows",
/// "open https://…", "open notepad.exe", "focus &lt;window&gt;", "type &lt;text&gt;",
/// "press &lt;hotkey&gt;", "move X,Y", "click X,Y", "double-click X,Y" or "wait N". Anything else
/// is not planned. The plan is not validated here; the desktop action service checks it.
/// </summary>
public sealed class LocalModelDorteRioInstructionPlanner : IDorteRioInstructionPlanner
{
    public Task<DorteRioInstructionPlanResult> PlanAsync(
        string instructionText,
        DateTimeOffset observedUtc,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var text = instructionText?.Trim() ?? string.Empty;
        var separator = text.IndexOf(' ');
        var verb = (separator < 0 ? text : text[..separator]).ToLowerInvariant();
        var argument = separator < 0 ? string.Empty : text[(separator + 1)..].Trim();
        var plan = verb switch
        {
            "list" when argument.Equals("windows", StringComparison.OrdinalIgnoreCase) => Accept("list_windows"),
            "open" when DorteRioDesktopActionPolicy.TryCreateBrowserUri(argument, out _) => Accept("open_url") with { Target = argument },
            "open" when argument.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) => Accept("open_app") with { Target = argument },
            "focus" when argument.Length > 0 => Accept("focus_window") with { Target = argument },
            "type" when argument.Length > 0 => Accept("type_text") with { Text = argument },
            "press" when argument.Length > 0 => Accept("hotkey") with { Hotkey = argument.ToLowerInvariant() },
            "move" when TryParsePoint(argument, out var x, out var y) => Accept("move_pointer") with { X = x, Y = y },
            "click" when TryParsePoint(argument, out var x, out var y) => Accept("mouse_click") with { X = x, Y = y },
            "double-click" when TryParsePoint(argument, out var x, out var y) => Accept("mouse_click") with { X = x, Y = y, ClickCount = 2 },
            "wait" when double.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) => Accept("wait") with { Seconds = seconds },
            _ => new DorteRioInstructionPlanResult
            {
                DisplayMessage = "The instruction did not name one allowlisted local action."
            }
        };
        return Task.FromResult(plan);
    }

    private static DorteRioInstructionPlanResult Accept(string actionType) =>
        new()
        {
            PlanAccepted = true,
            ActionType = actionType,
            DisplayMessage = $"Planned one allowlisted {actionType} action."
        };

    private static bool TryParsePoint(string value, out int x, out int y)
    {
        x = 0;
        y = 0;
        var parts = value.Split(',', StringSplitOptions.TrimEntries);
        return parts.Length == 2
            && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out x)
            && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out y);
    }
}
