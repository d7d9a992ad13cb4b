/*
 * Declares private result records for the smoke-test view model's dogfood run. One record says
 * whether a local model lane was selected and carries fixed next-step text for each outcome. The
 * other pairs a chat gate prompt with its outcome, prompt hash and finding.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.App.ViewModels;

public sealed partial class UxSmokeTestViewModel : ViewModelBase
{
    private sealed record DogfoodModelLaneSelection(
        bool Ready,
        string Summary,
        string NextAction,
        IReadOnlyList<string> Findings)
    {
        /// <summary>
        /// Puts the selected model's line first, then drops exact duplicates by ordinal comparison,
        /// keeping the first copy, so a finding that repeats that line appears only once.
        /// </summary>
        public static DogfoodModelLaneSelection CreateReady(
            string summary,
            LocalModelRegistryEntry selectedEntry,
            IReadOnlyList<string> findings) =>
            new(
                Ready: true,
                Summary: summary,
                NextAction: "Continue the dogfood run through the selected verified local model lane.",
                Findings: findings
                    .Prepend($"Selected dogfood model lane: {FormatDogfoodModelName(selectedEntry)}")
                    .Distinct(StringComparer.Ordinal)
                    .ToList());

        public static DogfoodModelLaneSelection CreateBlocked(
            string summary,
            IReadOnlyList<string> findings) =>
            new(
                Ready: false,
                Summary: summary,
                NextAction: "Open Models, add or choose a verified Llama-family GGUF model, then rerun Dogfood Suite.",
                Findings: findings);
    }

    private sealed record DogfoodChatGatePromptResult(
        LocalUiDogfoodPromptQueueItem Prompt,
        LocalChatTurnOutcome Outcome,
        string PromptSha256,
        string Finding);
}
