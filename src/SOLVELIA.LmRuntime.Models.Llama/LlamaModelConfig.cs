/*
 * Reads LLaMA hyperparameters from GGUF metadata into an immutable settings object and checks that
 * they fit together. FromGguf requires the architecture to be llama. It reads required counts as
 * positive unsigned 32-bit values, falls back to defaults for optional keys, and takes the
 * vocabulary size from the tokenizer's token list before running Validate. Validate can also be
 * called on a config built by hand, and enforces positivity, head divisibility and RoPE range
 * rules.
 */
using System.ComponentModel.DataAnnotations;
using System.IO;
using SOLVELIA.LmRuntime.Gguf;

namespace SOLVELIA.LmRuntime.Models.Llama;

public sealed class LlamaModelConfig
{
    /// <summary>
    /// Defaults to empty, which Validate rejects, so a hand-built config must set it.
    /// </summary>
    [Display(Name = "Architecture")]
    public string Architecture { get; init; } = string.Empty;

    [Display(Name = "Model Name")]
    public string? ModelName { get; init; }

    [Display(Name = "Embedding Length")]
    public int EmbeddingLength { get; init; }

    [Display(Name = "Block Count")]
    public int BlockCount { get; init; }

    [Display(Name = "Feed Forward Length")]
    public int FeedForwardLength { get; init; }

    [Display(Name = "Attention Head Count")]
    public int AttentionHeadCount { get; init; }

    [Display(Name = "Attention Key Value Head Count")]
    public int AttentionKeyValueHeadCount { get; init; }

    [Display(Name = "Context Length")]
    public int ContextLength { get; init; }

    [Display(Name = "Vocabulary Size")]
    public int VocabularySize { get; init; }

    [Display(Name = "Rope Dimension Count")]
    public int RopeDimensionCount { get; init; }

    [Display(Name = "Rope Frequency Base")]
    public float RopeFrequencyBase { get; init; }

    [Display(Name = "Rms Norm Epsilon")]
    public float RmsNormEpsilon { get; init; }

    /// <summary>
    /// FromGguf always sets this to true.
    /// </summary>
    [Display(Name = "Supports Tied Output Projection")]
    public bool SupportsTiedOutputProjection { get; init; } = true;

    /// <summary>
    /// Integer division, e.g. 4096 / 32 = 128; it returns 0 instead of throwing when the head count
    /// is not positive, so it is safe to read before Validate.
    /// </summary>
    [Display(Name = "Head Dimension")]
    public int HeadDimension =>
        AttentionHeadCount > 0 ? EmbeddingLength / AttentionHeadCount : 0;

    /// <summary>
    /// Key/value width per token, e.g. 128 * 8 = 1024; the checked multiply throws on overflow.
    /// </summary>
    [Display(Name = "Key Value Dimension")]
    public int KeyValueDimension => checked(HeadDimension * AttentionKeyValueHeadCount);

    public static LlamaModelConfig FromGguf(GgufModel model)
    {
        ArgumentNullException.ThrowIfNull(model);

        if (!model.TryGetString("general.architecture", out var architecture))
        {
            throw new InvalidDataException("GGUF metadata is missing general.architecture.");
        }

        // Case-insensitive, so a differently cased name passes; that spelling is kept and used as
        // the key prefix below.
        if (!architecture.Equals("llama", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException($"Architecture '{architecture}' is not supported by the LLaMA model loader.");
        }

        var prefix = architecture;
        var embeddingLength = RequiredInt(model, $"{prefix}.embedding_length");
        var attentionHeadCount = RequiredInt(model, $"{prefix}.attention.head_count");
        // Computed locally because the config object does not exist yet; it becomes the default
        // RoPE dimension count.
        var headDimension = attentionHeadCount <= 0
            ? 0
            : embeddingLength / attentionHeadCount;

        // Missing optional keys fall back: KV heads to the query head count, RoPE dimensions to
        // the full head dimension, frequency base to 10000, and epsilon to 1e-5 once both epsilon
        // keys are tried.
        var config = new LlamaModelConfig
        {
            Architecture = architecture,
            ModelName = model.TryGetString("general.name", out var modelName) ? modelName : null,
            EmbeddingLength = embeddingLength,
            BlockCount = RequiredInt(model, $"{prefix}.block_count"),
            FeedForwardLength = RequiredInt(model, $"{prefix}.feed_forward_length"),
            AttentionHeadCount = attentionHeadCount,
            AttentionKeyValueHeadCount = OptionalInt(model, $"{prefix}.attention.head_count_kv", attentionHeadCount),
            ContextLength = RequiredInt(model, $"{prefix}.context_length"),
            VocabularySize = RequiredVocabularySize(model),
            RopeDimensionCount = OptionalInt(
                model,
                $"{prefix}.rope.dimension_count",
                headDimension),
            RopeFrequencyBase = OptionalFloat(model, $"{prefix}.rope.freq_base", 10_000f),
            RmsNormEpsilon = OptionalFloatWithAlias(
                model,
                $"{prefix}.attention.layer_norm_rms_epsilon",
                $"{prefix}.attention.layer_norm_epsilon",
                1.0e-5f),
            SupportsTiedOutputProjection = true
        };

        config.Validate();
        return config;
    }

    /// <summary>
    /// Throws InvalidDataException on the first broken rule. The positivity checks run before the
    /// modulo checks, so a zero head count is reported as non-positive instead of causing a
    /// division by zero.
    /// </summary>
    public void Validate()
    {
        if (!Architecture.Equals("llama", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException($"Architecture '{Architecture}' is not supported by this LLaMA runtime.");
        }

        RequirePositive(EmbeddingLength, nameof(EmbeddingLength));
        RequirePositive(BlockCount, nameof(BlockCount));
        RequirePositive(FeedForwardLength, nameof(FeedForwardLength));
        RequirePositive(AttentionHeadCount, nameof(AttentionHeadCount));
        RequirePositive(AttentionKeyValueHeadCount, nameof(AttentionKeyValueHeadCount));
        RequirePositive(ContextLength, nameof(ContextLength));
        RequirePositive(VocabularySize, nameof(VocabularySize));

        if (EmbeddingLength % AttentionHeadCount != 0)
        {
            throw new InvalidDataException(
                $"Embedding length {EmbeddingLength} is not divisible by attention head count {AttentionHeadCount}.");
        }

        // Query heads must split evenly over KV heads, e.g. 32 heads over 8 KV heads gives 4 per
        // group, while 32 over 6 fails.
        if (AttentionHeadCount % AttentionKeyValueHeadCount != 0)
        {
            throw new InvalidDataException(
                $"Attention head count {AttentionHeadCount} is not divisible by KV head count {AttentionKeyValueHeadCount}.");
        }

        // RoPE rotates value pairs, so the count must be even. With head dimension 128, values of
        // 64 and 128 pass, while 63 and 130 fail.
        if (RopeDimensionCount <= 0 ||
            RopeDimensionCount > HeadDimension ||
            RopeDimensionCount % 2 != 0)
        {
            throw new InvalidDataException(
                $"RoPE dimension count {RopeDimensionCount} must be positive, even, and no larger than head dimension {HeadDimension}.");
        }

        // IsFinite is needed because NaN <= 0 is false, so a plain comparison would let NaN
        // through.
        if (!float.IsFinite(RopeFrequencyBase) || RopeFrequencyBase <= 0)
        {
            throw new InvalidDataException("RoPE frequency base must be a positive finite value.");
        }

        if (!float.IsFinite(RmsNormEpsilon) || RmsNormEpsilon <= 0)
        {
            throw new InvalidDataException("RMSNorm epsilon must be a positive finite value.");
        }
    }

    /// <summary>
    /// A stored 0 is treated like a missing key. Values above int.MaxValue throw OverflowException
    /// from the checked cast rather than InvalidDataException.
    /// </summary>
    private static int RequiredInt(GgufModel model, string key)
    {
        if (!model.TryGetUInt32(key, out var value) || value == 0)
        {
            throw new InvalidDataException($"GGUF metadata is missing required positive key '{key}'.");
        }

        return checked((int)value);
    }

    /// <summary>
    /// A zero value falls back just like an absent key; oversized values still throw on the cast.
    /// </summary>
    private static int OptionalInt(GgufModel model, string key, int fallback)
    {
        return model.TryGetUInt32(key, out var value) && value > 0
            ? checked((int)value)
            : fallback;
    }

    /// <summary>
    /// The vocabulary size is the length of the token string list, not a numeric metadata key.
    /// </summary>
    private static int RequiredVocabularySize(GgufModel model)
    {
        if (!GgufMetadataAccessors.TryGetStringArray(model, "tokenizer.ggml.tokens", out var tokens) ||
            tokens.Count == 0)
        {
            throw new InvalidDataException("GGUF metadata is missing tokenizer.ggml.tokens.");
        }

        return tokens.Count;
    }

    /// <summary>
    /// Any stored value is returned unchecked; Validate rejects non-finite or non-positive results
    /// afterward.
    /// </summary>
    private static float OptionalFloat(GgufModel model, string key, float fallback)
    {
        return model.TryGetSingle(key, out var value) ? value : fallback;
    }

    /// <summary>
    /// The primary key wins when both keys exist; the alias is read only when the primary key is
    /// absent.
    /// </summary>
    private static float OptionalFloatWithAlias(GgufModel model, string key, string alias, float fallback)
    {
        if (model.TryGetSingle(key, out var value))
        {
            return value;
        }

        return model.TryGetSingle(alias, out value) ? value : fallback;
    }

    private static void RequirePositive(int value, string propertyName)
    {
        if (value <= 0)
        {
            throw new InvalidDataException($"{propertyName} must be positive.");
        }
    }
}
