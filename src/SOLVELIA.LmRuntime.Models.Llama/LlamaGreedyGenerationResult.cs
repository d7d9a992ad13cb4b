/*
 * Outcome of a greedy generation run: prompt and generated token counts, why it stopped, the final
 * position, and the last chosen logit, which stays negative infinity unless set.
 */
using System.ComponentModel.DataAnnotations;
namespace SOLVELIA.LmRuntime.Models.Llama;
public sealed class LlamaGreedyGenerationResult
{
    [Display(Name="Prompt Token Count")] public int PromptTokenCount { get; init; }
    [Display(Name="Generated Token Count")] public int GeneratedTokenCount { get; init; }
    [Display(Name="Stop Reason")] public LlamaGenerationStopReason StopReason { get; init; }
    [Display(Name="Position")] public int Position { get; init; }
    [Display(Name="Final Selected Logit")] public float FinalSelectedLogit { get; init; } = float.NegativeInfinity;
}
