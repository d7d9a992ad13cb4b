/*
 * Picks the highest-scoring index from a logit span in one linear scan, rejecting NaN anywhere,
 * and defines LogitScore as a pair of an index and its score.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Sampling
{
    public sealed class LogitScore
    {
        /// <summary>
        /// Identifies the vocabulary index the score belongs to.
        /// </summary>
        [Display(Name = "Token Index")]
        public int TokenIndex { get; init; }

        /// <summary>
        /// Reports the logit score of the vocabulary index.
        /// </summary>
        [Display(Name = "Score")]
        public float Score { get; init; }
    }

    public static class GreedySampler
    {
        /// <summary>
        /// Negative infinity loses to any finite score, so a masked entry wins only when every
        /// entry is masked, and then index 0 is returned. For example, [1, 3, 3] returns 1.
        /// ProbabilitySampler calls this on processed logits when Temperature is zero.
        /// </summary>
        public static int Select(ReadOnlySpan<float> logits)
        {
            if (logits.IsEmpty)
            {
                throw new ArgumentException(
                    "Logits must not be empty.",
                    nameof(logits));
            }

            int bestIndex = 0;
            float bestScore = logits[0];
            if (float.IsNaN(bestScore))
            {
                throw new ArgumentException(
                    "Logit at index 0 is NaN.",
                    nameof(logits));
            }

            for (int index = 1; index < logits.Length; index++)
            {
                float score = logits[index];
                if (float.IsNaN(score))
                {
                    throw new ArgumentException(
                        $"Logit at index {index} is NaN.",
                        nameof(logits));
                }

                // Strict comparison selects the lowest vocabulary index for ties.
                if (score > bestScore)
                {
                    bestScore = score;
                    bestIndex = index;
                }
            }

            return bestIndex;
        }
    }
}
