using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Contracts;

/// <summary>
/// One message of a chat sent to a language model.
/// </summary>
public sealed record LlmMessage
{
    /// <summary>Gets the role of the message author.</summary>
    [Display(Name = "Role")]
    public LlmMessageRole Role { get; init; }

    /// <summary>Gets the message text.</summary>
    [Display(Name = "Content")]
    public string Content { get; init; } = string.Empty;
}
