/*
 * Caller settings for greedy generation; by default it asks for one token, sets no end or stop
 * tokens and resets the session first.
 */
using System.ComponentModel.DataAnnotations;
namespace SOLVELIA.LmRuntime.Models.Llama;
public sealed class LlamaGreedyGenerationOptions
{
    [Display(Name="Maximum Tokens")] public int MaximumTokens { get; init; } = 1;
    [Display(Name="End Of Sequence Token")] public int? EndOfSequenceTokenId { get; init; }
    [Display(Name="Stop Tokens")] public IReadOnlyList<int> StopTokenIds { get; init; } = Array.Empty<int>();
    [Display(Name="Reset Session")] public bool ResetSession { get; init; } = true;
}
