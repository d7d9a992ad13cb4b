/*
 * Parses one merge line of GGUF metadata into a left and right piece, reporting failure through
 * the return value instead of an exception.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace SOLVELIA.LmRuntime.Tokenization;

/// <summary>A deterministic Byte Pair Encoding merge pair from GGUF metadata.</summary>
public sealed record BpeMergeRule
{
    [Display(Name = "Left")]
    public string Left { get; init; } = string.Empty;

    [Display(Name = "Right")]
    public string Right { get; init; } = string.Empty;

    /// <summary>Attempts to parse one space-separated merge pair.</summary>
    public static bool TryParse(string? text, [NotNullWhen(true)] out BpeMergeRule? rule)
    {
        rule = null;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        int separator = text.IndexOf(' ');
        // A space at index 0 or as the last character would leave one side empty, so both cases
        // are rejected before slicing.
        if (separator <= 0 || separator >= text.Length - 1)
        {
            return false;
        }

        string left = text[..separator];
        string right = text[(separator + 1)..].TrimStart();
        // TrimStart lets "a  b" parse as a and b, while "a b c" or "a b " leaves a space in the
        // right piece and fails.
        if (left.Length == 0 || right.Length == 0 || right.Contains(' '))
        {
            return false;
        }

        rule = new BpeMergeRule { Left = left, Right = right };
        return true;
    }
}
