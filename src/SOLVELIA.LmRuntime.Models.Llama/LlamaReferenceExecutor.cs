/*
 * Provides standalone pieces of a LLaMA-style forward pass on the CPU: a configuration validator,
 * a logits entry point, weight holders, and helpers for RMS normalization, rotary position
 * encoding, single-head causal attention, grouped-query head mapping and SwiGLU gating. The types
 * share no state, and each method works only on the arguments it is given. The RMSNorm and RoPE
 * wrappers forward to ReferenceCpuKernels. The attention, head-map and SwiGLU routines compute
 * their results inline.
 */
using System;
using System.ComponentModel.DataAnnotations;
using SOLVELIA.LmRuntime.Kernels.Cpu;
using SOLVELIA.LmRuntime.Tensors;

namespace SOLVELIA.LmRuntime.Models.Llama;

internal static class LlamaReferenceShapeValidator
{
    /// <summary>
    /// Rejects a configuration whose sizes cannot be split evenly into heads and rotation pairs,
    /// throwing InvalidDataException on the first rule it finds broken. Example: embedding 4096
    /// with 32 query heads gives a head size of 128. Eight key/value heads pass because 32 % 8 ==
    /// 0, and a RoPE count of 128 passes because it is even and no larger than 128.
    /// </summary>
    public static void ValidateConfiguration(LlamaModelConfig config)
    {
        if (config.EmbeddingLength <= 0)
        {
            throw new System.IO.InvalidDataException(
                "Embedding length must be positive for reference execution.");
        }
        // A block count of zero is allowed, unlike the other sizes, which must be positive.
        if (config.BlockCount < 0)
        {
            throw new System.IO.InvalidDataException("Block count cannot be negative.");
        }
        if (config.FeedForwardLength <= 0)
        {
            throw new System.IO.InvalidDataException(
                "Feed-forward length must be positive for reference execution.");
        }
        if (config.AttentionHeadCount <= 0 || config.EmbeddingLength % config.AttentionHeadCount != 0)
        {
            throw new System.IO.InvalidDataException("Attention head count must divide the embedding length.");
        }
        if (config.AttentionKeyValueHeadCount <= 0 || config.AttentionHeadCount % config.AttentionKeyValueHeadCount != 0)
        {
            throw new System.IO.InvalidDataException("Key/value head count must divide the query head count.");
        }
        if (config.ContextLength <= 0)
        {
            throw new System.IO.InvalidDataException("Context length must be positive for reference execution.");
        }
        if (config.VocabularySize <= 0)
        {
            throw new System.IO.InvalidDataException("Vocabulary size must be positive for reference execution.");
        }

        // This division cannot fail, because the head-count check above already required a
        // positive divisor.
        var headSize = config.EmbeddingLength / config.AttentionHeadCount;
        if (config.RopeDimensionCount is < 0 || config.RopeDimensionCount > headSize || config.RopeDimensionCount % 2 != 0)
        {
            throw new System.IO.InvalidDataException(
                "RoPE dimension count must be even and no larger than one attention head.");
        }
        // Written as !(x > 0) so that NaN, which fails every comparison, is rejected along with
        // zero and negative values.
        if (!(config.RopeFrequencyBase > 0) || !float.IsFinite(config.RopeFrequencyBase))
        {
            throw new System.IO.InvalidDataException("RoPE frequency base must be finite and positive.");
        }
        if (!(config.RmsNormEpsilon > 0) || !float.IsFinite(config.RmsNormEpsilon))
        {
            throw new System.IO.InvalidDataException("RMSNorm epsilon must be finite and positive.");
        }
    }
}

/// <summary>
/// Portable LLaMA-style reference executor with shape-safe logits computation.
/// </summary>
public static class LlamaReferenceExecutor
{
    /// <summary>
    /// Computes logits from one hidden vector. When no output projection is loaded, it copies as
    /// much of the hidden state as fits into logits and leaves any remaining logits entries
    /// unchanged.
    /// </summary>
    public static void Forward(ReadOnlySpan<float> hiddenState, LlamaWeights weights, Span<float> logits)
    {
        ArgumentNullException.ThrowIfNull(weights);
        if (weights.OutputProjection.Length == 0)
        {
            hiddenState.Slice(0, Math.Min(hiddenState.Length, logits.Length)).CopyTo(logits);
            return;
        }
        LlamaLogitComputer.ComputeLogits(hiddenState, weights.OutputProjection, logits);
    }
}

public sealed class LlamaWeights
{
    /// <summary>
    /// Source-neutral embedding matrix in row-major `[vocabularySize x embeddingLength]` order.
    /// </summary>
    [Display(Name = "Token Embeddings")]
    public float[] TokenEmbeddings { get; init; } = Array.Empty<float>();

    /// <summary>
    /// Source-neutral output projection in `[vocabularySize x embeddingLength]` order.
    /// </summary>
    [Display(Name = "Output Projection")]
    public float[] OutputProjection { get; init; } = Array.Empty<float>();
}

public sealed class LlamaLayerWeights
{
    [Display(Name = "Attention Query")]
    public float[] AttentionQuery { get; init; } = Array.Empty<float>();
    [Display(Name = "Attention Key")]
    public float[] AttentionKey { get; init; } = Array.Empty<float>();
    [Display(Name = "Attention Value")]
    public float[] AttentionValue { get; init; } = Array.Empty<float>();
}

public static class LlamaReferenceRmsNorm
{
    public static void Apply(
        ReadOnlySpan<float> input,
        ReadOnlySpan<float> weights,
        Span<float> output,
        float epsilon = 1e-6f)
        => ReferenceCpuKernels.RmsNorm(input, weights, output, epsilon);
}

public static class LlamaReferenceRope
{
    public static void Apply(Span<float> values, int position, float theta = 10000f)
        => ReferenceCpuKernels.ApplyRope(values, position, theta);
}

public static class LlamaReferenceAttention
{
    public static void ApplyCausal(
        ReadOnlySpan<float> query,
        ReadOnlySpan<float> keys,
        ReadOnlySpan<float> values,
        int headSize,
        Span<float> output)
    {
        if (headSize <= 0) throw new ArgumentOutOfRangeException(nameof(headSize));
        output.Clear();
        // Counts whole tokens of headSize floats, using the shorter buffer. Example: 10 key
        // floats, 8 value floats and head size 4 give 2 tokens, and trailing partial data is
        // ignored.
        int tokenCount = Math.Min(keys.Length, values.Length) / headSize;
        if (tokenCount == 0) return;
        // Up to 256 scores are kept on the stack, and longer histories use a heap array.
        Span<float> scores = tokenCount <= 256 ? stackalloc float[tokenCount] : new float[tokenCount];
        for (int token = 0; token < tokenCount; token++)
        {
            ReadOnlySpan<float> key = keys.Slice(token * headSize, headSize);
            // Only the first headSize query values are used, and each dot product is scaled by
            // 1/sqrt(headSize) before the softmax.
            scores[token] = VectorMath.Dot(query.Slice(0, headSize), key) / MathF.Sqrt(headSize);
        }
        ReferenceCpuKernels.Softmax(scores);
        for (int token = 0; token < tokenCount; token++)
        {
            ReadOnlySpan<float> value = values.Slice(token * headSize, headSize);
            float probability = scores[token];
            // Accumulates the probability-weighted value rows. The inner bound keeps a short
            // output span from being written past its end.
            for (int i = 0; i < Math.Min(headSize, output.Length); i++) output[i] += probability * value[i];
        }
    }
}

public static class GroupedQueryAttentionMap
{
    public static int MapHead(int queryHead, int queryHeadCount, int keyValueHeadCount)
    {
        if (queryHead < 0) throw new ArgumentOutOfRangeException(nameof(queryHead));
        if (queryHeadCount <= 0) throw new ArgumentOutOfRangeException(nameof(queryHeadCount));
        if (keyValueHeadCount <= 0) throw new ArgumentOutOfRangeException(nameof(keyValueHeadCount));
        // Assigns consecutive query heads to each key/value head. Example: 8 query heads and 2
        // key/value heads give 4 per group, so query head 5 maps to 5/4 = 1. Max keeps the group
        // size at least 1 when there are more key/value heads than query heads, and Min clamps
        // larger query indices to the last key/value head.
        int queriesPerKeyValue = Math.Max(1, queryHeadCount / keyValueHeadCount);
        return Math.Min(keyValueHeadCount - 1, queryHead / queriesPerKeyValue);
    }
}

public static class LlamaSwiGluReference
{
    public static void Apply(ReadOnlySpan<float> gate, ReadOnlySpan<float> up, Span<float> output)
    {
        int count = Math.Min(Math.Min(gate.Length, up.Length), output.Length);
        for (int i = 0; i < count; i++)
        {
            float x = gate[i];
            // The gate value goes through x·sigmoid(x) and is then multiplied by the up value, so
            // a gate of 0 gives 0 whatever the up value is. Only the length of the shortest of the
            // three spans is processed.
            output[i] = x / (1f + MathF.Exp(-x)) * up[i];
        }
    }
}
