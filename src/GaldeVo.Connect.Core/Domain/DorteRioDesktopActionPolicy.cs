/*
 * Pure checks that decide whether a requested desktop action and its arguments may run. Action
 * types, hotkeys and command-host ids are matched against fixed sets, and free text, window
 * targets, coordinates, waits and click counts are bounded by length, character class or range.
 * Browser targets are parsed into an absolute http(s) Uri, and a sequence is scanned for typed
 * text later submitted with Enter. The methods share no mutable state, and each trims or
 * lowercases its own input before matching.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace GaldeVo.Connect.Core.Domain;

public static class DorteRioDesktopActionPolicy
{
    public const int MaximumSequenceActions = 20;
    public const double MaximumSequenceWaitSeconds = 60;
    public const int MaximumTextLength = 4000;
    public const int MaximumWindowTargetLength = 160;
    public const int MaximumApplicationIdLength = 120;
    public const int MaximumUrlLength = 2048;

    /// <summary>
    /// Ordinal, so lookups depend on NormalizeActionType having already trimmed and lowercased the
    /// input.
    /// </summary>
    private static readonly HashSet<string> SupportedActionTypes = new(StringComparer.Ordinal)
    {
        "list_windows",
        "open_url",
        "wait",
        "open_app",
        "focus_window",
        "type_text",
        "hotkey",
        "move_pointer",
        "mouse_click",
    };

    /// <summary>
    /// IsAllowedHotkey lowercases and trims before lookup, so "Ctrl+A" matches but "ctrl + a" does
    /// not, since inner spaces are kept.
    /// </summary>
    private static readonly HashSet<string> AllowedHotkeys = new(StringComparer.Ordinal)
    {
        "ctrl+a",
        "ctrl+c",
        "ctrl+l",
        "ctrl+s",
        "ctrl+tab",
        "ctrl+v",
        "alt+tab",
        "enter",
        "escape",
        "tab",
        "shift+tab",
        "win+d",
    };

    /// <summary>
    /// Case-insensitive and exact after trimming, so "CMD.EXE" matches but a full path such as
    /// "C:\Windows\cmd.exe" does not hit this set.
    /// </summary>
    private static readonly HashSet<string> CommandHostApplicationIds = new(StringComparer.OrdinalIgnoreCase)
    {
        "alacritty.exe",
        "bash.exe",
        "cmd.exe",
        "conemu.exe",
        "conemu64.exe",
        "conhost.exe",
        "csi.exe",
        "cscript.exe",
        "git-bash.exe",
        "mintty.exe",
        "mshta.exe",
        "node.exe",
        "perl.exe",
        "php.exe",
        "powershell.exe",
        "py.exe",
        "python.exe",
        "pythonw.exe",
        "pwsh.exe",
        "ruby.exe",
        "sh.exe",
        "wezterm-gui.exe",
        "wezterm.exe",
        "windowsterminal.exe",
        "wscript.exe",
        "wsl.exe",
        "wt.exe",
    };

    public static string NormalizeActionType(string? actionType) =>
        actionType?.Trim().ToLowerInvariant() ?? string.Empty;

    public static bool IsSupportedActionType(string? actionType) =>
        SupportedActionTypes.Contains(NormalizeActionType(actionType));

    /// <summary>
    /// A bare executable name is required: "notepad.exe" passes, ".exe" fails the length check, and
    /// any path fails because ':', '\' and '/' are not allowed characters. char.IsLetterOrDigit
    /// also admits non-ASCII letters.
    /// </summary>
    public static bool IsSafeApplicationId(string? applicationId)
    {
        var value = applicationId?.Trim() ?? string.Empty;
        return value.Length > 4
            && value.Length <= MaximumApplicationIdLength
            && value.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
            && !value.Contains("..", StringComparison.Ordinal)
            && value.All(character => char.IsLetterOrDigit(character)
                || character is '.' or '_' or '-');
    }

    /// <summary>
    /// The substring checks widen the set, so "PowerShell_ISE.exe" and "WindowsTerminalPreview.exe"
    /// match via "shell" and "terminal".
    /// </summary>
    public static bool IsKnownCommandHostApplicationId(string? applicationId)
    {
        var value = applicationId?.Trim() ?? string.Empty;
        return CommandHostApplicationIds.Contains(value)
            || value.Contains("terminal", StringComparison.OrdinalIgnoreCase)
            || value.Contains("shell", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsValidWindowTarget(string? target)
    {
        var value = target?.Trim() ?? string.Empty;
        return value.Length is > 0 and <= MaximumWindowTargetLength
            && !value.Any(char.IsControl);
    }

    /// <summary>
    /// Unlike window targets this is not trimmed, so whitespace-only text passes, while any newline
    /// or tab is rejected as a control character.
    /// </summary>
    public static bool IsValidText(string? text) =>
        !string.IsNullOrEmpty(text)
        && text.Length <= MaximumTextLength
        && !text.Any(char.IsControl);

    /// <summary>
    /// The type_text flag persists across later actions, so [type_text, focus_window, hotkey
    /// "Enter"] returns true, but [hotkey "enter", type_text] returns false because the Enter comes
    /// first.
    /// </summary>
    public static bool ContainsTextSubmissionSequence(IReadOnlyList<DorteRioDesktopAction> actions)
    {
        ArgumentNullException.ThrowIfNull(actions);
        bool typedText = false;
        foreach (var action in actions)
        {
            var type = NormalizeActionType(action.ActionType);
            if (type == "type_text")
            {
                typedText = true;
                continue;
            }

            if (typedText && type == "hotkey")
            {
                var hotkey = action.Hotkey?.Trim();
                if (string.Equals(hotkey, "enter", StringComparison.OrdinalIgnoreCase))
                    return true;
            }
        }

        return false;
    }

    public static bool IsAllowedHotkey(string? hotkey) =>
        AllowedHotkeys.Contains(hotkey?.Trim().ToLowerInvariant() ?? string.Empty);

    public static bool AreCoordinatesAccepted(int x, int y) =>
        x is >= -100_000 and <= 100_000
        && y is >= -100_000 and <= 100_000;

    /// <summary>
    /// After a true result the compiler treats seconds as non-null; NaN and infinities fail
    /// IsFinite, and 30 itself is accepted.
    /// </summary>
    public static bool IsValidWaitSeconds([NotNullWhen(true)] double? seconds) =>
        seconds is { } value && double.IsFinite(value) && value is >= 0 and <= 30;

    public static bool IsValidClickCount(int clickCount) =>
        clickCount is 1 or 2;

    public static bool TryCreateBrowserUri(
        string? target,
        out Uri? targetUri)
    {
        targetUri = null;
        var value = target?.Trim() ?? string.Empty;
        // Reject empty, oversized, or non-http(s) URLs before allowing the
        // action through.
        if (value.Length == 0
            || value.Length > MaximumUrlLength
            || !Uri.TryCreate(value, UriKind.Absolute, out var uri)
            || uri.Scheme is not ("http" or "https")
            || string.IsNullOrWhiteSpace(uri.Host)
            || !string.IsNullOrEmpty(uri.UserInfo)
            || value.Contains('\\')
            || value.Any(character => char.IsWhiteSpace(character) || char.IsControl(character)))
        {
            return false;
        }

        // Set only on success, so callers get null whenever false is returned.
        targetUri = uri;
        return true;
    }
}
