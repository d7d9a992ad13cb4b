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

    public static readonly LlamaModelConfig Config = new()
    {
        Architecture = "llama",
        EmbeddingLength = 4,
        BlockCount = 2,
        FeedForwardLength = 6,
        AttentionHeadCount = 2,
        AttentionKeyValueHeadCount = 1,
        ContextLength = 8,
        VocabularySize = 4,
        RopeDimensionCount = 2,
        RopeFrequencyBase = 10000f,
        RmsNormEpsilon = 1e-5f,
    };

    public static LlamaReferenceModelWeights Weights(bool tiedOutput = false) => new()
    {
        TokenEmbeddings = [1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1],
        OutputNorm = [1, 1, 1, 1],
        OutputProjection = tiedOutput ? [] : [0, 0, 0, 0, 0, 0, 0, 4, 0, 4, 0, 0, 0, 0, 4, 0],
        Layers = [Layer(0), Layer(1)],
    };

    /// <summary>Writes the model as GGUF and returns the path.</summary>
    public static string Write(string path, bool tiedOutput = false, GgmlTensorType matrixType = GgmlTensorType.F32) =>
        TestGgufWriter.ForLlama(Config, Weights(tiedOutput), Tokens, matrixType).Save(path);

    private static LlamaReferenceLayerWeights Layer(int seed) => new()
    {
        AttentionNorm = [1, 1, 1, 1],
        AttentionQuery = Small(16, seed),
        AttentionKey = Small(8, seed + 1),
        AttentionValue = Small(8, seed + 2),
        AttentionOutput = Small(16, seed + 3),
        FeedForwardNorm = [1, 1, 1, 1],
        FeedForwardGate = Small(24, seed + 4),
        FeedForwardUp = Small(24, seed + 5),
        FeedForwardDown = Small(24, seed + 6),
    };

    private static float[] Small(int length, int seed) =>
        Enumerable.Range(0, length).Select(index => ((index * 7 + seed) % 5 - 2) / 64f).ToArray();
}
