/*
 * Checks one metadata key name in order: it must be non-blank, at most 256 characters long and
 * match KeyPattern. It returns an error for the first rule broken, or null.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace SOLVELIA.LmRuntime.Gguf;

public static class GgufMetadataKeyPolicy
{
    /// <summary>
    /// The first character must be an ASCII letter or digit, so general.name passes and .name
    /// fails.
    /// </summary>
    private static readonly Regex KeyPattern = new(
        @"^[a-zA-Z0-9][a-zA-Z0-9_.-]*$",
        RegexOptions.Compiled);

    public static GgufValidationError? Validate(string key)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            return new()
            {
                Code = "empty_metadata_key",
                Message = "Metadata key is empty."
            };
        }
        if (key.Length > 256)
        {
            return new()
            {
                Code = "metadata_key_too_long",
                Message = "Metadata key exceeds 256 characters."
            };
        }
        if (!KeyPattern.IsMatch(key))
        {
            return new()
            {
                Code = "invalid_metadata_key",
                Message = $"Metadata key '{key}' uses unsupported characters."
            };
        }
        return null;
    }
}
