/*
 * Checks that a weight source has the shapes and storage types its configuration implies before
 * execution. Null tensors, shape mismatches and a wrong layer count throw InvalidDataException,
 * and storage the reference path cannot read throws NotSupportedException. Validate checks the
 * configuration first and derives the key/value row count from the head counts. It then checks the
 * global tensors and walks each layer in order. Vectors and matrices use separate helpers because
 * vectors accept only float storage, while matrices also accept four quantized formats. Every
 * error names the tensor, such as blk.3.attn_q.weight, so a failure points at one tensor.
 */
using SOLVELIA.LmRuntime.Tensors;

namespace SOLVELIA.LmRuntime.Models.Llama;

/// <summary>
/// Validates storage-neutral source shapes before model execution.
/// </summary>
public static class LlamaWeightSourceValidator
{
    /// <summary>
    /// Validates a source after the configuration is proven representable.
    /// </summary>
    public static void Validate(LlamaModelConfig config, ILlamaModelWeightSource weights)
    {
        ArgumentNullException.ThrowIfNull(config);
        ArgumentNullException.ThrowIfNull(weights);
        // The configuration is checked before any size below is derived from it.
        LlamaReferenceShapeValidator.ValidateConfiguration(config);

        int embedding = config.EmbeddingLength;
        // Each query head gets an equal slice of the embedding; for example, an embedding of 4096
        // with 32 heads gives a head length of 128.
        int headVectorLength = embedding / config.AttentionHeadCount;
        // The key and value projections have one head-length block of rows per key/value head, so
        // 8 key/value heads of length 128 need 1024 rows. Checked arithmetic turns an int overflow
        // into an OverflowException instead of a wrapped row count.
        int key = checked(config.AttentionKeyValueHeadCount * headVectorLength);

        ValidateMatrix(weights.TokenEmbeddings, config.VocabularySize, embedding, "token_embd.weight");
        ValidateVector(weights.OutputNorm, embedding, "output_norm.weight");
        // This is checked even when the projection is tied. In the adapters here, a tied
        // projection is the token-embedding source object itself, so it passes whenever the
        // token-embedding check passed.
        ValidateMatrix(weights.OutputProjection, config.VocabularySize, embedding, "output.weight");
        // The layer count must equal BlockCount exactly; both too many and too few layers fail
        // before any layer is inspected.
        if (weights.Layers.Count != config.BlockCount)
        {
            throw new InvalidDataException($"Weight source layer count {weights.Layers.Count} does not match block count {config.BlockCount}.");
        }

        for (int index = 0; index < weights.Layers.Count; index++)
        {
            // A null entry is reported with its layer index instead of surfacing later as a
            // NullReferenceException.
            ILlamaLayerWeightSource layer = weights.Layers[index]
                ?? throw new InvalidDataException($"Weight source layer {index} is null.");
            ValidateVector(layer.AttentionNorm, embedding, $"blk.{index}.attn_norm.weight");
            // Matrices are rows × columns, with columns equal to the input length. Query and
            // output are therefore square, while key and value narrow to the key/value width.
            ValidateMatrix(layer.AttentionQuery, embedding, embedding, $"blk.{index}.attn_q.weight");
            ValidateMatrix(layer.AttentionKey, key, embedding, $"blk.{index}.attn_k.weight");
            ValidateMatrix(layer.AttentionValue, key, embedding, $"blk.{index}.attn_v.weight");
            ValidateMatrix(layer.AttentionOutput, embedding, embedding, $"blk.{index}.attn_output.weight");
            ValidateVector(layer.FeedForwardNorm, embedding, $"blk.{index}.ffn_norm.weight");
            ValidateMatrix(layer.FeedForwardGate, config.FeedForwardLength, embedding, $"blk.{index}.ffn_gate.weight");
            ValidateMatrix(layer.FeedForwardUp, config.FeedForwardLength, embedding, $"blk.{index}.ffn_up.weight");
            // Down has the transposed shape of gate and up: it maps FeedForwardLength inputs back
            // to embedding-length outputs.
            ValidateMatrix(layer.FeedForwardDown, embedding, config.FeedForwardLength, $"blk.{index}.ffn_down.weight");
        }
    }

    private static void ValidateVector(IReadOnlyVectorSource vector, int expectedLength, string tensorName)
    {
        if (vector is null)
        {
            throw new InvalidDataException($"Required vector source '{tensorName}' is null.");
        }
        if (vector.Length != expectedLength)
        {
            throw new InvalidDataException($"Vector source '{tensorName}' length {vector.Length} does not match expected length {expectedLength}.");
        }
        // Normalization vectors are limited to the three float formats; quantized formats are
        // accepted only for matrices.
        if (vector.StorageType is not (GgmlTensorType.F32 or GgmlTensorType.F16 or GgmlTensorType.BF16))
        {
            throw new NotSupportedException($"Reference normalization vector '{tensorName}' uses unsupported storage {vector.StorageType}.");
        }
    }

    private static void ValidateMatrix(
        IReadOnlyMatrixSource matrix,
        int expectedRows,
        int expectedColumns,
        string tensorName)
    {
        if (matrix is null)
        {
            throw new InvalidDataException($"Required matrix source '{tensorName}' is null.");
        }
        // Both dimensions must match, so a matrix stored with rows and columns swapped is rejected
        // unless it is square.
        if (matrix.RowCount != expectedRows || matrix.ColumnCount != expectedColumns)
        {
            throw new InvalidDataException($"Matrix source '{tensorName}' shape [{matrix.RowCount}, {matrix.ColumnCount}] does not match expected [{expectedRows}, {expectedColumns}].");
        }
        // This list has the same seven types that MappedMatrixSourceFactory can build, so a matrix
        // type that passes here has a mapped adapter.
        if (matrix.StorageType is not (GgmlTensorType.F32 or GgmlTensorType.F16 or GgmlTensorType.BF16 or GgmlTensorType.Q8_0 or GgmlTensorType.Q4_0 or GgmlTensorType.Q4_K or GgmlTensorType.Q6_K))
        {
            throw new NotSupportedException($"Reference matrix '{tensorName}' uses unsupported storage {matrix.StorageType}.");
        }
    }
}
