using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Abstractions;

/// <summary>
/// Token count of a series of chat messages.
/// </summary>
public sealed class TokenCountResult
{
    /// <summary>Gets the total number of tokens.</summary>
    [Display(Name = "Token Count")]
    public int TokenCount { get; init; }

    /// <summary>Gets the name of the tokenizer that counted them.</summary>
    [Display(Name = "Tokenizer")]
    public string Tokenizer { get; init; } = string.Empty;
}
