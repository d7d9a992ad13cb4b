/*
 * Turns raw logits into processed logits for sampling. Process validates the options against the
 * buffer length, rejects NaN and copies the input. It then applies history penalties from the
 * SamplingState counts, additive bias and stop-token suppression, in that order. Each helper
 * changes a span in place, so Process runs them on its copy and leaves the caller's logits
 * unchanged.
 */
using System;
using System.Collections.Generic;

namespace SOLVELIA.LmRuntime.Sampling
{
    public static class LogitProcessor
    {
        /// <summary>
        /// Suppression runs last, so no bias can lift a stop token out of the mask before
        /// MinimumGeneratedTokens is reached. Entries already at negative infinity stay masked
        /// through every step.
        /// </summary>
        public static float[] Process(
            ReadOnlySpan<float> logits,
            SamplingOptions options,
            SamplingState state)
        {
            ArgumentNullException.ThrowIfNull(options);
            ArgumentNullException.ThrowIfNull(state);
            if (logits.IsEmpty)
            {
                throw new ArgumentException(
                    "Logits must not be empty.",
                    nameof(logits));
            }

            options.Validate(logits.Length);
            ValidateInputLogits(logits);

            float[] processed = logits.ToArray();
            ApplyHistoryPenalties(processed, options, state.TokenCounts);
            ApplyBias(processed, options.LogitBias);
            SuppressEarlyStopTokens(
                processed,
                options,
                state.GeneratedTokenCount);

            return processed;
        }

        /// <summary>
        /// Only tokens with a nonzero count are touched. With RepetitionPenalty 2, FrequencyPenalty
        /// 0.5, PresencePenalty 1 and count 3, logit 4 becomes 2 - 1.5 - 1 = -0.5, and logit -4
        /// becomes -8 - 1.5 - 1 = -10.5.
        /// </summary>
        public static void ApplyHistoryPenalties(
            Span<float> logits,
            SamplingOptions options,
            IReadOnlyDictionary<int, int> tokenCounts)
        {
            ArgumentNullException.ThrowIfNull(options);
            ArgumentNullException.ThrowIfNull(tokenCounts);
            options.Validate(logits.Length);

            foreach ((int tokenId, int count) in tokenCounts)
            {
                if ((uint)tokenId >= (uint)logits.Length)
                {
                    throw new ArgumentException(
                        $"Token identifier {tokenId} is outside the supplied logit buffer.",
                        nameof(tokenCounts));
                }

                ArgumentOutOfRangeException.ThrowIfNegative(count);
                if (count == 0)
                {
                    continue;
                }

                float score = logits[tokenId];
                // Dividing positive scores and multiplying the rest by a penalty above 1 moves the
                // score down either way; a penalty of exactly 1 skips this step.
                if (options.RepetitionPenalty != 1.0f)
                {
                    score = score > 0.0f
                        ? score / options.RepetitionPenalty
                        : score * options.RepetitionPenalty;
                }

                // The frequency term grows with the count, while the presence term is subtracted
                // once per distinct token.
                score -= options.FrequencyPenalty * count;
                score -= options.PresencePenalty;
                logits[tokenId] = score;
            }
        }

        public static void ApplyBias(
            Span<float> logits,
            IReadOnlyDictionary<int, float> biases)
        {
            ArgumentNullException.ThrowIfNull(biases);

            // Validate the complete bias map before mutation to keep the operation atomic.
            foreach ((int tokenId, float bias) in biases)
            {
                if ((uint)tokenId >= (uint)logits.Length)
                {
                    throw new ArgumentException(
                        $"Token identifier {tokenId} is outside the supplied logit buffer.",
                        nameof(biases));
                }

                if (!float.IsFinite(bias))
                {
                    throw new ArgumentException(
                        $"Bias for token {tokenId} must be finite.",
                        nameof(biases));
                }
            }

            // Negative infinity plus a finite bias stays negative infinity, so bias cannot revive
            // a masked token.
            foreach ((int tokenId, float bias) in biases)
            {
                logits[tokenId] += bias;
            }
        }

        public static void SuppressEarlyStopTokens(
            Span<float> logits,
            SamplingOptions options,
            int generatedTokenCount)
        {
            ArgumentNullException.ThrowIfNull(options);
            ArgumentOutOfRangeException.ThrowIfNegative(generatedTokenCount);
            options.Validate(logits.Length);

            // Once enough tokens have been generated, stop tokens keep their scores. Validate has
            // already placed every stop id inside the buffer, so the indexing below stays in
            // range.
            if (generatedTokenCount >= options.MinimumGeneratedTokens)
            {
                return;
            }

            foreach (int tokenId in options.StopTokenIds)
            {
                logits[tokenId] = float.NegativeInfinity;
            }
        }

        private static void ValidateInputLogits(ReadOnlySpan<float> logits)
        {
            // Negative infinity is a valid mask; NaN is ambiguous and therefore rejected.
            for (int i = 0; i < logits.Length; i++)
            {
                if (float.IsNaN(logits[i]))
                {
                    throw new ArgumentException(
                        $"Logit at index {i} is NaN.",
                        nameof(logits));
                }
            }
        }
    }
}
