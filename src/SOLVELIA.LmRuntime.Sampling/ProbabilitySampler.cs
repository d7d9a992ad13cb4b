/*
 * Chooses the next token from raw logits by running LogitProcessor.Process first. When Temperature
 * is exactly zero, Select takes the greedy argmax. Otherwise it builds a filtered distribution and
 * walks its cumulative mass with one draw from the state's Xoshiro256StarStar generator.
 * BuildDistribution drops masked entries, sorts the rest by descending scaled logit with ties
 * broken by ascending id, cuts to TopK, applies a max-shifted softmax, then applies Top-P and
 * Minimum-P and renormalizes to a sum of one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace SOLVELIA.LmRuntime.Sampling
{
    public sealed class SamplingCandidate
    {
        /// <summary>
        /// Identifies the model vocabulary item whose filtered probability participates in selection.
        /// </summary>
        [Display(Name = "Token")]
        public int TokenId { get; init; }

        /// <summary>
        /// Reports the probability after Top-K, Top-P, and Minimum-P filtering with unit mass.
        /// </summary>
        [Display(Name = "Probability")]
        public double Probability { get; init; }
    }

    public sealed class SamplingDecision
    {
        /// <summary>
        /// Identifies the token chosen by greedy or probabilistic selection.
        /// </summary>
        [Display(Name = "Token")]
        public int TokenId { get; init; }

        /// <summary>
        /// Confirms whether the deterministic Temperature-zero greedy path was used.
        /// </summary>
        [Display(Name = "Greedy")]
        public bool IsGreedy { get; init; }

        /// <summary>
        /// Supplies the truncated candidate set used for diagnostics and verification.
        /// </summary>
        [Display(Name = "Candidates")]
        public IReadOnlyList<SamplingCandidate> Candidates { get; init; }
            = Array.Empty<SamplingCandidate>();
    }

    public static class ProbabilitySampler
    {
        public static SamplingDecision Select(
            ReadOnlySpan<float> logits,
            SamplingOptions options,
            SamplingState state)
        {
            ArgumentNullException.ThrowIfNull(options);
            ArgumentNullException.ThrowIfNull(state);

            float[] processed = LogitProcessor.Process(logits, options, state);
            // The greedy path draws no random number, so the generator state is left as it was.
            if (options.Temperature == 0.0f)
            {
                int tokenId = GreedySampler.Select(processed);
                return new SamplingDecision
                {
                    TokenId = tokenId,
                    IsGreedy = true,
                    Candidates =
                    [
                        new SamplingCandidate
                        {
                            TokenId = tokenId,
                            Probability = 1.0
                        }
                    ]
                };
            }

            // Each sampled step consumes exactly one draw, so the same seed and the same sequence
            // of logits reproduce the same tokens.
            IReadOnlyList<SamplingCandidate> candidates = BuildDistribution(processed, options);
            double random = state.Random.NextUnitDouble();
            double cumulative = 0.0;
            // With probabilities 0.5, 0.3 and 0.2 and a draw of 0.65, the running sums are 0.5 and
            // then 0.8, so the second candidate is chosen.
            foreach (SamplingCandidate candidate in candidates)
            {
                cumulative += candidate.Probability;
                if (random < cumulative)
                {
                    return new SamplingDecision
                    {
                        TokenId = candidate.TokenId,
                        Candidates = candidates
                    };
                }
            }

            // Rounding can leave the final running sum just below a draw close to 1, and the last
            // candidate then takes the remainder. BuildDistribution either throws or leaves at
            // least one candidate, so this index is valid.
            SamplingCandidate fallback = candidates[^1];
            return new SamplingDecision
            {
                TokenId = fallback.TokenId,
                Candidates = candidates
            };
        }

        /// <summary>
        /// Temperature zero passes Validate but is rejected here, because scaling needs a positive
        /// divisor.
        /// </summary>
        public static IReadOnlyList<SamplingCandidate> BuildDistribution(
            ReadOnlySpan<float> processedLogits,
            SamplingOptions options)
        {
            ArgumentNullException.ThrowIfNull(options);
            if (processedLogits.IsEmpty)
            {
                throw new ArgumentException(
                    "Logits must not be empty.",
                    nameof(processedLogits));
            }

            options.Validate(processedLogits.Length);
            float[] stableLogits = processedLogits.ToArray();
            if (options.Temperature <= 0.0f)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(options),
                    "A positive temperature is required to build a distribution.");
            }

            List<int> candidateIds = new(stableLogits.Length);
            for (int i = 0; i < stableLogits.Length; i++)
            {
                float logit = stableLogits[i];
                if (float.IsNaN(logit))
                {
                    throw new ArgumentException(
                        $"Logit at index {i} is NaN.",
                        nameof(processedLogits));
                }

                // Negative infinity marks a token as excluded, such as a stop token suppressed by
                // LogitProcessor, so it never becomes a candidate.
                if (!float.IsNegativeInfinity(logit))
                {
                    candidateIds.Add(i);
                }
            }

            if (candidateIds.Count == 0)
            {
                throw new InvalidOperationException(
                    "At least one eligible logit is required.");
            }

            // Every later filter relies on this order: Top-K and Top-P keep a prefix, and
            // Minimum-P compares against the first entry. The id tie-break makes equal scores sort
            // the same way on every run.
            candidateIds.Sort((left, right) =>
                CompareScaledLogits(stableLogits, options.Temperature, left, right));

            // A TopK of 0 disables the cut; TopK 2 on five candidates keeps the two highest.
            if (options.TopK > 0 && candidateIds.Count > options.TopK)
            {
                candidateIds.RemoveRange(
                    options.TopK,
                    candidateIds.Count - options.TopK);
            }

            // The softmax covers only the surviving candidates, so the Top-K cut has already
            // redistributed mass among them.
            double[] probabilities = StableSoftmax(
                stableLogits,
                candidateIds,
                options.Temperature);

            List<SamplingCandidate> candidates = new(candidateIds.Count);
            for (int i = 0; i < candidateIds.Count; i++)
            {
                candidates.Add(new SamplingCandidate
                {
                    TokenId = candidateIds[i],
                    Probability = probabilities[i]
                });
            }

            // Top-P sees probabilities over the Top-K survivors, and Minimum-P sees what Top-P
            // left.
            ApplyTopP(candidates, options.TopP);
            ApplyMinimumP(candidates, options.MinimumP);
            Renormalize(candidates);
            return candidates;
        }

        private static int CompareScaledLogits(
            IReadOnlyList<float> logits,
            float temperature,
            int left,
            int right)
        {
            float leftScaled = logits[left] / temperature;
            float rightScaled = logits[right] / temperature;

            // Descending score order, then ascending ID.
            int scoreOrder = rightScaled.CompareTo(leftScaled);
            if (scoreOrder != 0)
            {
                return scoreOrder;
            }

            return left.CompareTo(right);
        }

        private static double[] StableSoftmax(
            IReadOnlyList<float> logits,
            IReadOnlyList<int> tokenIds,
            float temperature)
        {
            // These tokens split the mass equally and every finite one gets zero; two infinite
            // entries get 0.5 each.
            int positiveInfinityCount = tokenIds.Count(
                tokenId => float.IsPositiveInfinity(logits[tokenId]));
            if (positiveInfinityCount > 0)
            {
                // Infinity difference is undefined; the mathematical limit is uniform.
                double equalProbability = 1.0 / positiveInfinityCount;
                return tokenIds.Select(tokenId =>
                    float.IsPositiveInfinity(logits[tokenId])
                        ? equalProbability
                        : 0.0).ToArray();
            }

            // Subtracting the largest scaled value keeps every exponent at or below zero, so no
            // term overflows and the largest term is exactly 1. Logits 2 and 1 at temperature 1
            // give 1 and 0.368, normalized to 0.731 and 0.269.
            double maximumScaled = tokenIds.Max(
                tokenId => (double)logits[tokenId] / temperature);
            double[] exponentials = new double[tokenIds.Count];
            double normalization = 0.0;
            for (int i = 0; i < tokenIds.Count; i++)
            {
                double scaled = (double)logits[tokenIds[i]] / temperature;
                double exponential = Math.Exp(scaled - maximumScaled);
                exponentials[i] = exponential;
                normalization += exponential;
            }

            if (!double.IsFinite(normalization) || normalization <= 0.0)
            {
                throw new InvalidOperationException(
                    "The normalized probability mass is not finite and positive.");
            }

            for (int i = 0; i < exponentials.Length; i++)
            {
                exponentials[i] /= normalization;
            }

            return exponentials;
        }

        private static void ApplyTopP(
            List<SamplingCandidate> candidates,
            float topP)
        {
            // A single candidate, or a TopP of 1, needs no cut.
            if (candidates.Count <= 1 || topP >= 1.0f)
            {
                return;
            }

            double cumulative = 0.0;
            int end = 0;
            // The do-while always keeps the first candidate, so even a TopP of 0 leaves one. With
            // 0.5, 0.3 and 0.2 and TopP 0.7, the loop stops once 0.8 is reached and drops the
            // third.
            do
            {
                cumulative += candidates[end].Probability;
                end++;
            }
            while (end < candidates.Count && cumulative < topP);

            if (end < candidates.Count)
            {
                candidates.RemoveRange(end, candidates.Count - end);
            }
        }

        private static void ApplyMinimumP(
            List<SamplingCandidate> candidates,
            float minimumP)
        {
            if (candidates.Count <= 1 || minimumP <= 0.0f)
            {
                return;
            }

            // Softmax preserves the sorted order, so index 0 holds the highest probability and
            // always passes its own threshold. The tolerance keeps values a rounding error below
            // the threshold. A top of 0.5 and MinimumP 0.2 give a threshold of 0.1 and a tolerance
            // of 1e-7, so 0.1 stays and 0.05 goes.
            double threshold = candidates[0].Probability * minimumP;
            double boundaryTolerance = Math.Max(
                1e-12,
                Math.Abs(threshold) * 1e-6);

            // Compare the sorted highest probability with each candidate probability.
            candidates.RemoveAll(candidate =>
                candidate.Probability + boundaryTolerance < threshold);
        }

        private static void Renormalize(List<SamplingCandidate> candidates)
        {
            // Mass that the filters left below one is scaled back up; 0.5 and 0.3 become 0.625 and
            // 0.375.
            double mass = candidates.Sum(candidate => candidate.Probability);
            if (!double.IsFinite(mass) || mass <= 0.0)
            {
                throw new InvalidOperationException(
                    "Candidate filters removed all positive probability mass.");
            }

            for (int i = 0; i < candidates.Count; i++)
            {
                SamplingCandidate candidate = candidates[i];
                // SamplingCandidate is init-only, so each entry is replaced rather than updated.
                candidates[i] = new SamplingCandidate
                {
                    TokenId = candidate.TokenId,
                    Probability = candidate.Probability / mass
                };
            }
        }
    }
}
