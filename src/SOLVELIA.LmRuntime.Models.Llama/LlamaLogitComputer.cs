/*
 * Computes logits as dot products of the hidden state with successive hidden-length rows of one
 * flat projection buffer, and clears the output when the hidden state is empty.
 */
using System;
using SOLVELIA.LmRuntime.Tensors;

namespace SOLVELIA.LmRuntime.Models.Llama;

public static class LlamaLogitComputer
{
    public static void ComputeLogits(
        ReadOnlySpan<float> hiddenState,
        ReadOnlySpan<float> projection,
        Span<float> logits)
    {
        if (hiddenState.Length == 0)
        {
            logits.Clear();
            return;
        }

        // The row count is capped by both buffers. For example, hidden 4, projection 12 and logits
        // 5 give 3 rows.
        var rows = Math.Min(logits.Length, projection.Length / hiddenState.Length);
        for (var row = 0; row < rows; row++)
        {
            logits[row] = VectorMath.Dot(
                hiddenState,
                projection.Slice(row * hiddenState.Length, hiddenState.Length));
        }
    }
}
