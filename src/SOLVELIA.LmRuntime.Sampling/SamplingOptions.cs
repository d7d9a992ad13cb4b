using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Sampling
{
    public sealed class SamplingOptions
    {
        /// <summary>
        /// Controls probability-distribution sharpness; zero requests deterministic greedy selection.
        /// </summary>
        [Display(Name = "Temperature")]
        public float Temperature { get; init; } = 1.0f;

        /// <summary>
        /// Limits probabilistic selection to the highest-scoring vocabulary entries.
        /// </summary>
        [Display(Name = "Top K")]
        public int TopK { get; init; }

        /// <summary>
        /// Limits selection to the smallest sorted prefix reaching the configured cumulative probability.
        /// </summary>
        [Display(Name = "Top P")]
        public float TopP { get; init; } = 1.0f;

        /// <summary>
        /// Removes candidates below the configured fraction of the most likely candidate's probability.
        /// </summary>
        [Display(Name = "Minimum P")]
        public float MinimumP { get; init; }

        /// <summary>
        /// Applies the conventional Repetition Penalty transformation to already observed token logits.
        /// </summary>
        [Display(Name = "Repetition Penalty")]
        public float RepetitionPenalty { get; init; } = 1.0f;

        /// <summary>
        /// Scales subtraction by the token's historical occurrence count.
        /// </summary>
        [Display(Name = "Frequency Penalty")]
        public float FrequencyPenalty { get; init; }

        /// <summary>
        /// Subtracts one presence unit for every previously observed token.
        /// </summary>
        [Display(Name = "Presence Penalty")]
        public float PresencePenalty { get; init; }

        /// <summary>
        /// Supplies deterministic additive overrides keyed by vocabulary token identifier.
        /// </summary>
        [Display(Name = "Logit Bias")]
        public IReadOnlyDictionary<int, float> LogitBias { get; init; }
            = new Dictionary<int, float>();

        /// <summary>
        /// Supplies vocabulary token identifiers that terminate generation when reached.
        /// </summary>
        [Display(Name = "Stop Tokens")]
        public IReadOnlySet<int> StopTokenIds { get; init; }
            = new HashSet<int>();

        /// <summary>
        /// Controls whether a matching stop token remains in the public generated output.
        /// </summary>
        [Display(Name = "Include Stop Token")]
        public bool IncludeStopToken { get; init; }

        /// <summary>
        /// Controls whether decoded text of a matching stop sequence remains in visible output.
        /// </summary>
        [Display(Name = "Include Stop Sequence")]
        public bool IncludeStopSequence { get; init; }

        /// <summary>
        /// Suppresses early-stop tokens until at least this many output tokens have been accepted.
        /// </summary>
        [Display(Name = "Minimum Generated Tokens")]
        public int MinimumGeneratedTokens { get; init; }

        /// <summary>
        /// Limits completion output independently from the total context accounting.
        /// </summary>
        [Display(Name = "Maximum Generated Tokens")]
        public int MaximumGeneratedTokens { get; init; } = 256;

        /// <summary>
        /// Bounds prompt-plus-completion accounting and terminates generation at the configured maximum.
        /// </summary>
        [Display(Name = "Maximum Context Tokens")]
        public int MaximumContextTokens { get; init; } = 4096;

        /// <summary>
        /// Supplies the pinned XOSHIRO256** seed used to reproduce probabilistic selection.
        /// </summary>
        [Display(Name = "Seed")]
        public ulong Seed { get; init; }

        /// <summary>
        /// Supplies UTF-8 strings the matcher compares against an internal pending byte window;
        /// empty sequences are rejected to avoid a false-positive immediate match.
        /// </summary>
        [Display(Name = "Stop Sequences")]
        public IReadOnlyList<string> StopSequences { get; init; } = [];

        /// <summary>
        /// Checks every option against one vocabulary size, and token ids in bias and stop sets
        /// must lie in [0, vocabularySize).
        /// </summary>
        public void Validate(int vocabularySize)
        {
            ArgumentOutOfRangeException.ThrowIfNegativeOrZero(vocabularySize);
            if (!float.IsFinite(Temperature) || Temperature < 0.0f)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(Temperature),
                    Temperature,
                    "Temperature must be finite and non-negative.");
            }

            // Zero is allowed and means the Top-K limit is off.
            ArgumentOutOfRangeException.ThrowIfNegative(TopK);
            // TopP 1 turns Top-P off; 0 still keeps the single best candidate.
            ValidateProbability(TopP, nameof(TopP));
            ValidateProbability(MinimumP, nameof(MinimumP));
            // Must be positive: zero would divide by zero, and a negative value would flip the
            // sign of the score.
            if (!float.IsFinite(RepetitionPenalty) || RepetitionPenalty <= 0.0f)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(RepetitionPenalty),
                    RepetitionPenalty,
                    "Repetition penalty must be finite and greater than zero.");
            }

            ValidateFinite(FrequencyPenalty, nameof(FrequencyPenalty));
            ValidateFinite(PresencePenalty, nameof(PresencePenalty));
            ArgumentOutOfRangeException.ThrowIfNegative(MinimumGeneratedTokens);
            // Zero is allowed, and then the first AcceptToken returns TokenLimit without accepting
            // anything.
            ArgumentOutOfRangeException.ThrowIfNegative(MaximumGeneratedTokens);
            ArgumentOutOfRangeException.ThrowIfNegativeOrZero(MaximumContextTokens);

            foreach ((int tokenId, float bias) in LogitBias)
            {
                ValidateTokenId(tokenId, vocabularySize, nameof(LogitBias));
                ValidateFinite(bias, nameof(LogitBias));
            }

            foreach (int tokenId in StopTokenIds)
            {
                ValidateTokenId(tokenId, vocabularySize, nameof(StopTokenIds));
            }

            foreach (string sequence in StopSequences)
            {
                // An empty sequence would match at once and end generation before any output.
                if (string.IsNullOrEmpty(sequence))
                {
                    throw new ArgumentException(
                        "Stop sequences must be non-empty strings.",
                        nameof(StopSequences));
                }
            }
        }

        private static void ValidateProbability(float value, string parameterName)
        {
            if (!float.IsFinite(value) || value is < 0.0f or > 1.0f)
            {
                throw new ArgumentOutOfRangeException(
                    parameterName,
                    value,
                    "Probability must be finite and in the inclusive range [0, 1].");
            }
        }

        private static void ValidateFinite(float value, string parameterName)
        {
            if (!float.IsFinite(value))
            {
                throw new ArgumentOutOfRangeException(
                    parameterName,
                    value,
                    "Value must be finite.");
            }
        }

        private static void ValidateTokenId(
            int tokenId,
            int vocabularySize,
            string parameterName)
        {
            if ((uint)tokenId >= (uint)vocabularySize)
            {
                throw new ArgumentException(
                    $"Token identifier {tokenId} is outside vocabulary range [0, {vocabularySize}).",
                    parameterName);
            }
        }
    }
}
