using System.Text;
using SOLVELIA.LmRuntime.Gguf;
using SOLVELIA.LmRuntime.Models.Llama;
using SOLVELIA.LmRuntime.Tensors;
using SOLVELIA.LmRuntime.Tokenization;

namespace SOLVELIA.LmRuntime.Tests;

/// <summary>
/// Writes small little-endian GGUF v3 files with the default 32-byte alignment. Metadata types
/// follow the CLR value: string, uint, int, float, bool, and arrays of string, float or int.
/// </summary>
internal sealed class TestGgufWriter
{
    /// <summary>
    /// No general.alignment key is written, so readers fall back to the GGUF default of 32.
    /// </summary>
    private const int Alignment = 32;
    private readonly Dictionary<string, object> metadata = new(StringComparer.Ordinal);
    private readonly List<(string Name, ulong[] Dimensions, GgmlTensorType Type, byte[] Data)> tensors = [];

    /// <summary>Sets a metadata value; setting a key again replaces it in place.</summary>
    public TestGgufWriter Add(string key, object value)
    {
        metadata[key] = value;
        return this;
    }

    /// <summary>Adds an F32, F16 or Q8_0 tensor; dimensions are in GGUF order, columns first.</summary>
    public TestGgufWriter Tensor(string name, float[] values, GgmlTensorType type, params int[] dimensions)
    {
        // Q8_0 chunks the flat value array rather than each row, so a block can span two rows. A
        // full block is 2 + 32 bytes.
        var data = type switch
        {
            GgmlTensorType.F32 => values.SelectMany(value => BitConverter.GetBytes(value)).ToArray(),
            GgmlTensorType.F16 => values.SelectMany(value => BitConverter.GetBytes(BitConverter.HalfToUInt16Bits((Half)value))).ToArray(),
            GgmlTensorType.Q8_0 => values.Chunk(32).SelectMany(QuantizeQ8_0).ToArray(),
            _ => throw new NotSupportedException(type.ToString()),
        };
        // GGUF stores each dimension as a 64-bit unsigned integer.
        tensors.Add((name, dimensions.Select(dimension => (ulong)dimension).ToArray(), type, data));
        return this;
    }

    /// <summary>
    /// A Llama GGUF with its hyperparameters, an SPM ("llama") tokenizer over the given tokens
    /// (token 0 is the unknown token) and every tensor the binder requires; an empty output
    /// projection is left out so that the binder ties it to the token embeddings.
    /// </summary>
    public static TestGgufWriter ForLlama(
        LlamaModelConfig config,
        LlamaReferenceModelWeights weights,
        IReadOnlyList<string> tokens,
        GgmlTensorType matrixType = GgmlTensorType.F32)
    {
        // Dimensions go columns first, so token_embd.weight is vocabulary rows of embedding
        // columns.
        int embedding = config.EmbeddingLength, keyValue = config.KeyValueDimension;
        int feedForward = config.FeedForwardLength, vocabulary = config.VocabularySize;
        var writer = new TestGgufWriter()
            .Add("general.architecture", "llama")
            .Add("general.name", "tiny-llama")
            .Add("llama.context_length", (uint)config.ContextLength)
            .Add("llama.embedding_length", (uint)embedding)
            .Add("llama.block_count", (uint)config.BlockCount)
            .Add("llama.feed_forward_length", (uint)feedForward)
            .Add("llama.attention.head_count", (uint)config.AttentionHeadCount)
            .Add("llama.attention.head_count_kv", (uint)config.AttentionKeyValueHeadCount)
            .Add("llama.rope.dimension_count", (uint)config.RopeDimensionCount)
            .Add("llama.rope.freq_base", config.RopeFrequencyBase)
            .Add("llama.attention.layer_norm_rms_epsilon", config.RmsNormEpsilon)
            .Add("tokenizer.ggml.model", "llama")
            .Add("tokenizer.ggml.tokens", tokens.ToArray())
            .Add("tokenizer.ggml.scores", new float[tokens.Count])
            .Add("tokenizer.ggml.token_type", tokens.Select((_, index) => index == 0 ? (int)GgufTokenType.Unknown : (int)GgufTokenType.Normal).ToArray())
            .Add("tokenizer.ggml.unknown_token_id", 0u)
            .Add("tokenizer.ggml.add_bos_token", false)
            .Add("tokenizer.ggml.add_eos_token", false)
            .Add("tokenizer.ggml.add_space_prefix", false)
            .Tensor("token_embd.weight", weights.TokenEmbeddings, matrixType, embedding, vocabulary)
            .Tensor("output_norm.weight", weights.OutputNorm, GgmlTensorType.F32, embedding);
        // An empty OutputProjection leaves output.weight out, and the loader then ties the output
        // to token_embd.weight.
        if (weights.OutputProjection.Length > 0)
        {
            writer.Tensor("output.weight", weights.OutputProjection, matrixType, embedding, vocabulary);
        }

        for (var block = 0; block < weights.Layers.Count; block++)
        {
            var layer = weights.Layers[block];
            // ffn_down takes feedForward columns and gives embedding rows, the reverse of ffn_gate
            // and ffn_up.
            writer.Tensor($"blk.{block}.attn_norm.weight", layer.AttentionNorm, GgmlTensorType.F32, embedding)
                .Tensor($"blk.{block}.attn_q.weight", layer.AttentionQuery, matrixType, embedding, embedding)
                .Tensor($"blk.{block}.attn_k.weight", layer.AttentionKey, matrixType, embedding, keyValue)
                .Tensor($"blk.{block}.attn_v.weight", layer.AttentionValue, matrixType, embedding, keyValue)
                .Tensor($"blk.{block}.attn_output.weight", layer.AttentionOutput, matrixType, embedding, embedding)
                .Tensor($"blk.{block}.ffn_norm.weight", layer.FeedForwardNorm, GgmlTensorType.F32, embedding)
                .Tensor($"blk.{block}.ffn_gate.weight", layer.FeedForwardGate, matrixType, embedding, feedForward)
                .Tensor($"blk.{block}.ffn_up.weight", layer.FeedForwardUp, matrixType, embedding, feedForward)
                .Tensor($"blk.{block}.ffn_down.weight", layer.FeedForwardDown, matrixType, feedForward, embedding);
        }

        return writer;
    }

    /// <summary>Writes the file and returns its path.</summary>
    public string Save(string path)
    {
        using var writer = new BinaryWriter(File.Create(path), Encoding.UTF8);
        // The header is a 4-byte magic, a 32-bit version 3, then 64-bit tensor and metadata
        // counts, 24 bytes in all.
        writer.Write("GGUF"u8);
        writer.Write(3u);
        writer.Write((ulong)tensors.Count);
        writer.Write((ulong)metadata.Count);
        foreach (var (key, value) in metadata)
        {
            WriteString(writer, key);
            WriteValue(writer, value, withType: true);
        }

        // Offsets are relative to the start of the tensor data section, not to the file.
        var offset = 0UL;
        foreach (var (name, dimensions, type, data) in tensors)
        {
            WriteString(writer, name);
            writer.Write((uint)dimensions.Length);
            Array.ForEach(dimensions, writer.Write);
            writer.Write((uint)type);
            writer.Write(offset);
            // Each tensor's slot is its length rounded up to 32. A 16-byte tensor takes 32, so the
            // next starts at offset 32.
            offset += (ulong)((data.Length + Alignment - 1) / Alignment * Alignment);
        }

        // The first Pad aligns the data section after the variable-length tensor infos, and later
        // ones fill each slot. Every tensor therefore lands at data start plus its recorded
        // offset.
        foreach (var tensor in tensors)
        {
            Pad(writer);
            writer.Write(tensor.Data);
        }

        // The last slot is padded too, so the file length is a multiple of 32.
        Pad(writer);
        return path;
    }

    /// <summary>One Q8_0 block: a half scale (the largest magnitude over 127), then 32 signed bytes.</summary>
    private static byte[] QuantizeQ8_0(float[] block)
    {
        // The largest magnitude maps to ±127. An all-zero block gets scale 0 and stores zeros
        // instead of dividing by zero.
        var scale = block.Max(MathF.Abs) / 127f;
        // The (byte)(sbyte) casts store each rounded value in two's complement.
        return [.. BitConverter.GetBytes(BitConverter.HalfToUInt16Bits((Half)scale)), .. block.Select(value => (byte)(sbyte)(scale == 0 ? 0 : MathF.Round(value / scale)))];
    }

    private static void WriteValue(BinaryWriter writer, object value, bool withType)
    {
        if (withType)
        {
            // Only top-level values carry a type tag; array items rely on the element tag written
            // below.
            writer.Write((uint)TypeOf(value.GetType()));
        }

        switch (value)
        {
            case string text: WriteString(writer, text); break;
            case uint number: writer.Write(number); break;
            case int number: writer.Write(number); break;
            case float number: writer.Write(number); break;
            // BinaryWriter writes a bool as a single byte, 0 or 1.
            case bool flag: writer.Write(flag); break;
            case Array array:
                writer.Write((uint)TypeOf(array.GetType().GetElementType()!));
                // The 64-bit array count comes ahead of the items.
                writer.Write((ulong)array.Length);
                foreach (var item in array)
                {
                    WriteValue(writer, item, withType: false);
                }

                break;
        }
    }

    private static GgufMetadataValueType TypeOf(Type type) =>
        type == typeof(string) ? GgufMetadataValueType.String
        : type == typeof(uint) ? GgufMetadataValueType.UInt32
        : type == typeof(int) ? GgufMetadataValueType.Int32
        : type == typeof(float) ? GgufMetadataValueType.Float32
        : type == typeof(bool) ? GgufMetadataValueType.Bool
        : type.IsArray ? GgufMetadataValueType.Array
        : throw new NotSupportedException(type.Name);

    /// <summary>
    /// BinaryWriter.Write(string) would add a 7-bit encoded length, so GGUF strings are written by
    /// hand. Each is a 64-bit UTF-8 byte count, then the bytes, with no terminator.
    /// </summary>
    private static void WriteString(BinaryWriter writer, string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        writer.Write((ulong)bytes.Length);
        writer.Write(bytes);
    }

    private static void Pad(BinaryWriter writer)
    {
        while (writer.BaseStream.Position % Alignment != 0)
        {
            writer.Write((byte)0);
        }
    }
}
