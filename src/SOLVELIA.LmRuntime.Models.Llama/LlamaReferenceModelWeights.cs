/*
 * Holds LLaMA weights as flat float arrays: token embeddings, a final norm, an optional output
 * projection, and one weight set per transformer block. Validate runs the shared shape validator
 * on the config, then compares each array's length with the product of its dimensions. It stops at
 * the first mismatch, null array or null layer. LlamaGreedyTokenResult is a separate small record
 * for one greedily chosen token with its text, logit and position.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using SOLVELIA.LmRuntime.Tensors;

namespace SOLVELIA.LmRuntime.Models.Llama;

/// <summary>
/// Every array defaults to empty, which Validate rejects whenever the expected length is nonzero.
/// </summary>
public sealed class LlamaReferenceLayerWeights
{
    [Display(Name = "Attention Norm")]
    public float[] AttentionNorm { get; init; } = Array.Empty<float>();

    [Display(Name = "Attention Query")]
    public float[] AttentionQuery { get; init; } = Array.Empty<float>();

    [Display(Name = "Attention Key")]
    public float[] AttentionKey { get; init; } = Array.Empty<float>();

    [Display(Name = "Attention Value")]
    public float[] AttentionValue { get; init; } = Array.Empty<float>();

    [Display(Name = "Attention Output")]
    public float[] AttentionOutput { get; init; } = Array.Empty<float>();

    [Display(Name = "Feed Forward Norm")]
    public float[] FeedForwardNorm { get; init; } = Array.Empty<float>();

    [Display(Name = "Feed Forward Gate")]
    public float[] FeedForwardGate { get; init; } = Array.Empty<float>();

    [Display(Name = "Feed Forward Up")]
    public float[] FeedForwardUp { get; init; } = Array.Empty<float>();

    [Display(Name = "Feed Forward Down")]
    public float[] FeedForwardDown { get; init; } = Array.Empty<float>();
}

public sealed class LlamaReferenceModelWeights
{
    [Display(Name = "Token Embeddings")]
    public float[] TokenEmbeddings { get; init; } = Array.Empty<float>();

    [Display(Name = "Layers")]
    public IReadOnlyList<LlamaReferenceLayerWeights> Layers { get; init; } =
        Array.Empty<LlamaReferenceLayerWeights>();

    [Display(Name = "Output Norm")]
    public float[] OutputNorm { get; init; } = Array.Empty<float>();

    [Display(Name = "Output Projection")]
    public float[] OutputProjection { get; init; } = Array.Empty<float>();

    public void Validate(LlamaModelConfig config)
    {
        ArgumentNullException.ThrowIfNull(config);
        LlamaReferenceShapeValidator.ValidateConfiguration(config);

        var embeddingLength = config.EmbeddingLength;
        // Key/value width is KV heads times head dimension, e.g. 8 * (4096 / 32) = 1024, so key
        // and value matrices must hold 1024 * 4096 floats each.
        var keyValueLength = checked(config.AttentionKeyValueHeadCount * (embeddingLength / config.AttentionHeadCount));

        // One embedding row per vocabulary token, e.g. 32000 * 4096 = 131,072,000 floats; the
        // checked multiply throws OverflowException beyond int range.
        RequireLength(TokenEmbeddings, checked(config.VocabularySize * embeddingLength), nameof(TokenEmbeddings));
        RequireLength(OutputNorm, embeddingLength, nameof(OutputNorm));
        // An empty output projection is accepted without a length check; a non-empty one must
        // match the embedding table's size.
        if (OutputProjection.Length != 0)
        {
            RequireLength(
                OutputProjection,
                checked(config.VocabularySize * embeddingLength),
                nameof(OutputProjection));
        }

        // The count is checked before the loop, so every index from 0 to BlockCount - 1 is
        // validated.
        if (Layers.Count != config.BlockCount)
        {
            throw new InvalidDataException(
                $"Reference layer count {Layers.Count} does not match block count {config.BlockCount}.");
        }

        for (var layerIndex = 0; layerIndex < Layers.Count; layerIndex++)
        {
            var layer = Layers[layerIndex];
            // A null entry is reported with its index instead of surfacing as a
            // NullReferenceException.
            if (layer is null)
            {
                throw new InvalidDataException($"Reference layer {layerIndex} is null.");
            }

            RequireLength(
                layer.AttentionNorm,
                embeddingLength,
                $"Layers[{layerIndex}].{nameof(LlamaReferenceLayerWeights.AttentionNorm)}");
            // Query and attention output matrices are square, EmbeddingLength by EmbeddingLength.
            RequireLength(
                layer.AttentionQuery,
                checked(embeddingLength * embeddingLength),
                $"Layers[{layerIndex}].{nameof(LlamaReferenceLayerWeights.AttentionQuery)}");
            RequireLength(
                layer.AttentionKey,
                checked(keyValueLength * embeddingLength),
                $"Layers[{layerIndex}].{nameof(LlamaReferenceLayerWeights.AttentionKey)}");
            RequireLength(
                layer.AttentionValue,
                checked(keyValueLength * embeddingLength),
                $"Layers[{layerIndex}].{nameof(LlamaReferenceLayerWeights.AttentionValue)}");
            RequireLength(
                layer.AttentionOutput,
                checked(embeddingLength * embeddingLength),
                $"Layers[{layerIndex}].{nameof(LlamaReferenceLayerWeights.AttentionOutput)}");
            RequireLength(
                layer.FeedForwardNorm,
                embeddingLength,
                $"Layers[{layerIndex}].{nameof(LlamaReferenceLayerWeights.FeedForwardNorm)}");
            // Gate, up and down all use the product of FeedForwardLength and EmbeddingLength, so
            // all three must have the same length.
            RequireLength(
                layer.FeedForwardGate,
                checked(config.FeedForwardLength * embeddingLength),
                $"Layers[{layerIndex}].{nameof(LlamaReferenceLayerWeights.FeedForwardGate)}");
            RequireLength(
                layer.FeedForwardUp,
                checked(config.FeedForwardLength * embeddingLength),
                $"Layers[{layerIndex}].{nameof(LlamaReferenceLayerWeights.FeedForwardUp)}");
            RequireLength(
                layer.FeedForwardDown,
                checked(embeddingLength * config.FeedForwardLength),
                $"Layers[{layerIndex}].{nameof(LlamaReferenceLayerWeights.FeedForwardDown)}");
        }
    }

    /// <summary>
    /// A null array throws ArgumentNullException, while a wrong length throws InvalidDataException,
    /// so missing and mis-sized weights raise different exception types.
    /// </summary>
    private static void RequireLength(float[] values, int expected, string name)
    {
        ArgumentNullException.ThrowIfNull(values);
        if (values.Length != expected)
        {
            throw new InvalidDataException(
                $"Reference weight '{name}' length {values.Length} does not match expected length {expected}.");
        }
    }
}

/// <summary>
/// Holds only the chosen token, its text, logit, position and prompt length, with no logits array
/// or timings.
/// </summary>
public sealed class LlamaGreedyTokenResult
{
    [Display(Name = "Token")]
    public int TokenId { get; init; }

    [Display(Name = "Token Text")]
    public string TokenText { get; init; } = string.Empty;

    [Display(Name = "Prompt Token Count")]
    public int PromptTokenCount { get; init; }

    [Display(Name = "Position")]
    public int Position { get; init; }

    [Display(Name = "Selected Logit")]
    public float SelectedLogit { get; init; }
}
