/*
 * Picks the k highest logits with their token indices, returned highest first, with ties going to
 * the lower index. A list kept in ascending order holds the candidates, so its first entry is the
 * weakest one kept and is the one replaced.
 */
using System;
using System.Collections.Generic;

namespace SOLVELIA.LmRuntime.Sampling;

public static class TopKSelector
{
    public static IReadOnlyList<LogitScore> SelectTopK(
        ReadOnlySpan<float> logits,
        int k)
    {
        // A k larger than the input simply returns every logit.
        if (k <= 0)
            return [];

        var count = Math.Min(k, logits.Length);
        var heap = new List<LogitScore>(count);
        for (var i = 0; i < logits.Length; i++)
        {
            var candidate = new LogitScore
            {
                TokenIndex = i,
                Score = logits[i]
            };
            if (heap.Count < count)
            {
                heap.Add(candidate);
                // Re-sorting keeps heap[0] as the weakest: lowest score and, among equal scores,
                // the higher index.
                heap.Sort(CompareAscendingForHeapTail);
            }
            else if (CompareDescending(candidate, heap[0]) < 0)
            {
                // Replacement needs a strictly better rank, so with k = 1 and logits [2, 2] index
                // 0 is kept.
                heap[0] = candidate;
                heap.Sort(CompareAscendingForHeapTail);
            }
        }

        // Reorders the kept entries from best to worst for the caller.
        heap.Sort(CompareDescending);
        return heap;
    }

    private static int CompareAscendingForHeapTail(
        LogitScore left,
        LogitScore right)
    {
        var result = left.Score.CompareTo(right.Score);
        return result == 0
            ? right.TokenIndex.CompareTo(left.TokenIndex)
            : result;
    }

    private static int CompareDescending(
        LogitScore left,
        LogitScore right)
    {
        var result = right.Score.CompareTo(left.Score);
        return result == 0
            ? left.TokenIndex.CompareTo(right.TokenIndex)
            : result;
    }
}
