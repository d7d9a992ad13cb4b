using SOLVELIA.LmRuntime.Models.Llama;
using SOLVELIA.LmRuntime.Tensors;

namespace SOLVELIA.LmRuntime.Tests;

/// <summary>
/// A two-block Llama built in arrays. Token t embeds as the unit vector e_t and the output
/// projection sends e_1, e_2, e_3 to B, C, A, so greedy decoding after "AB" gives C, A, B, C...
/// The layer weights are small multiples of 1/64 (exact in F16): every path runs without moving
/// the argmax.
/// </summary>
internal static class TinyLlama
{
    public static readonly string[] Tokens = ["<unk>", "A", "B", "C"];

    public static readonly LlamaModelConfig Config = Model(embedding: 4, feedForward: 6);

    /// <summary>
    /// The same maps widened to one Q8_0 block: embedding and feed-forward width 32, so every
    /// matrix row is one block, while the 4 vocabulary rows and 16 key/value rows are not whole blocks.
    /// </summary>
    public static readonly LlamaModelConfig WideConfig = Model(embedding: 32, feedForward: 32);

    public static LlamaReferenceModelWeights Weights(bool tiedOutput = false) => new()
    {
        TokenEmbeddings = [1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1],
        OutputNorm = [1, 1, 1, 1],
        OutputProjection = tiedOutput ? [] : [0, 0, 0, 0, 0, 0, 0, 4, 0, 4, 0, 0, 0, 0, 4, 0],
        Layers = [Layer(0, Config), Layer(1, Config)],
    };

    public static LlamaReferenceModelWeights WideWeights() => new()
    {
        TokenEmbeddings = Widen(Weights().TokenEmbeddings),
        OutputNorm = Ones(32),
        OutputProjection = Widen(Weights().OutputProjection),
        Layers = [Layer(0, WideConfig), Layer(1, WideConfig)],
    };

    /// <summary>Writes the model as GGUF and returns the path.</summary>
    public static string Write(string path, bool tiedOutput = false, GgmlTensorType matrixType = GgmlTensorType.F32) =>
        TestGgufWriter.ForLlama(Config, Weights(tiedOutput), Tokens, matrixType).Save(path);

    private static LlamaModelConfig Model(int embedding, int feedForward) => new()
    {
        Architecture = "llama",
        EmbeddingLength = embedding,
        BlockCount = 2,
        FeedForwardLength = feedForward,
        AttentionHeadCount = 2,
        AttentionKeyValueHeadCount = 1,
        ContextLength = 8,
        VocabularySize = 4,
        RopeDimensionCount = 2,
        RopeFrequencyBase = 10000f,
        RmsNormEpsilon = 1e-5f,
    };

    private static LlamaReferenceLayerWeights Layer(int seed, LlamaModelConfig config)
    {
        int embedding = config.EmbeddingLength, keyValue = config.KeyValueDimension, feedForward = config.FeedForwardLength;
        return new()
        {
            AttentionNorm = Ones(embedding),
            AttentionQuery = Small(embedding * embedding, seed),
            AttentionKey = Small(keyValue * embedding, seed + 1),
            AttentionValue = Small(keyValue * embedding, seed + 2),
            AttentionOutput = Small(embedding * embedding, seed + 3),
            FeedForwardNorm = Ones(embedding),
            FeedForwardGate = Small(feedForward * embedding, seed + 4),
            FeedForwardUp = Small(feedForward * embedding, seed + 5),
            FeedForwardDown = Small(embedding * feedForward, seed + 6),
        };
    }

    private static float[] Ones(int length) => Enumerable.Repeat(1f, length).ToArray();

    /// <summary>Pads each 4-wide row of a vocabulary matrix with zeros to 32 columns.</summary>
    private static float[] Widen(float[] matrix) =>
        Enumerable.Range(0, 4 * 32).Select(index => index % 32 < 4 ? matrix[index / 32 * 4 + index % 32] : 0f).ToArray();

    private static float[] Small(int length, int seed) =>
        Enumerable.Range(0, length).Select(index => ((index * 7 + seed) % 5 - 2) / 64f).ToArray();
}
