/*
 * Wraps plain float arrays as named weight sources for one Llama-style block. ArrayVectorSource
 * and ArrayMatrixSource each hold one array by reference, expose its shape and a storage record
 * describing it as unmapped F32 data, and copy values out on request. ArrayLlamaLayerWeightSource
 * derives every matrix shape from the model config and wraps the block's nine tensors under names
 * built from the block index. Shape checks run in the constructors, so a mismatched array fails
 * when the layer source is built rather than during inference.
 */
using System.ComponentModel.DataAnnotations;
using SOLVELIA.LmRuntime.Kernels.Cpu;
using SOLVELIA.LmRuntime.Tensors;

namespace SOLVELIA.LmRuntime.Models.Llama;

/// <summary>
/// Read-only record of how one tensor is stored. The array sources below fill it once in their
/// constructors, leave IsAlias false, and report both byte counts as element count times four.
/// </summary>
public sealed class WeightSourceStorageDiagnostics
{
    [Display(Name = "Tensor Name")]
    public string TensorName { get; init; } = string.Empty;
    [Display(Name = "Storage Type")]
    public GgmlTensorType StorageType { get; init; }
    [Display(Name = "Data Type")]
    public TensorDataType DataType { get; init; }
    [Display(Name = "Byte Length")]
    public ulong ByteLength { get; init; }
    [Display(Name = "Managed Copied Byte Count")]
    public long ManagedCopiedByteCount { get; init; }
    [Display(Name = "Is Memory Mapped")]
    public bool IsMemoryMapped { get; init; }
    [Display(Name = "Is Alias")]
    public bool IsAlias { get; init; }
}

/// <summary>
/// The array is stored by reference, not copied, so later changes to the caller's array show
/// through CopyTo.
/// </summary>
public sealed class ArrayVectorSource : IReadOnlyVectorSource
{
    private readonly float[] _values;

    public ArrayVectorSource(string tensorName, float[] values)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(tensorName);
        _values = values ?? throw new ArgumentNullException(nameof(values));
        TensorName = tensorName;
        // Both byte counts widen before multiplying and use checked arithmetic: a 4096-element
        // array reports 16384 bytes in each.
        StorageDiagnostics = new WeightSourceStorageDiagnostics { TensorName = tensorName, StorageType = GgmlTensorType.F32, DataType = TensorDataType.Float32, ByteLength = checked((ulong)values.Length * sizeof(float)), ManagedCopiedByteCount = checked(values.Length * (long)sizeof(float)), IsMemoryMapped = false };
    }

    [Display(Name = "Tensor Name")]
    public string TensorName { get; }

    [Display(Name = "Length")]
    public int Length => _values.Length;

    [Display(Name = "Data Type")]
    public TensorDataType DataType => TensorDataType.Float32;
    [Display(Name = "Storage Type")]
    public GgmlTensorType StorageType => GgmlTensorType.F32;
    [Display(Name = "Storage Diagnostics")]
    public WeightSourceStorageDiagnostics StorageDiagnostics { get; }

    /// <summary>
    /// Copies all Length values into the start of destination. A longer destination keeps its
    /// remaining elements, and a shorter one throws before anything is written.
    /// </summary>
    public void CopyTo(Span<float> destination)
    {
        if (destination.Length < Length)
            throw new ArgumentException("The destination is smaller than the vector length.", nameof(destination));

        _values.AsSpan().CopyTo(destination);
    }
}

public sealed class ArrayMatrixSource : IReadOnlyMatrixSource
{
    private readonly float[] _values;

    public ArrayMatrixSource(string tensorName, float[] values, int rowCount, int columnCount)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(tensorName);
        _values = values ?? throw new ArgumentNullException(nameof(values));
        if (rowCount <= 0) throw new ArgumentOutOfRangeException(nameof(rowCount));
        if (columnCount <= 0) throw new ArgumentOutOfRangeException(nameof(columnCount));
        // The checked multiply makes a shape whose product overflows int throw OverflowException
        // instead of wrapping to some unrelated length.
        if (_values.Length != checked(rowCount * columnCount))
            throw new ArgumentException("The array length does not match the logical matrix shape.", nameof(values));

        TensorName = tensorName;
        RowCount = rowCount;
        ColumnCount = columnCount;
        StorageDiagnostics = new WeightSourceStorageDiagnostics { TensorName = tensorName, StorageType = GgmlTensorType.F32, DataType = TensorDataType.Float32, ByteLength = checked((ulong)_values.Length * sizeof(float)), ManagedCopiedByteCount = checked(_values.Length * (long)sizeof(float)), IsMemoryMapped = false };
    }

    [Display(Name = "Tensor Name")]
    public string TensorName { get; }

    [Display(Name = "Row Count")]
    public int RowCount { get; }

    [Display(Name = "Column Count")]
    public int ColumnCount { get; }

    [Display(Name = "Data Type")]
    public TensorDataType DataType => TensorDataType.Float32;
    [Display(Name = "Storage Type")]
    public GgmlTensorType StorageType => GgmlTensorType.F32;
    [Display(Name = "Storage Diagnostics")]
    public WeightSourceStorageDiagnostics StorageDiagnostics { get; }

    public void CopyRowTo(int rowIndex, Span<float> destination)
    {
        // The unsigned cast turns a negative index into a large value, so one comparison rejects
        // negatives and indices at or past RowCount.
        if ((uint)rowIndex >= (uint)RowCount) throw new ArgumentOutOfRangeException(nameof(rowIndex));
        if (destination.Length < ColumnCount)
            throw new ArgumentException("The destination is smaller than the matrix column count.", nameof(destination));

        // Row-major layout: row r starts at r × ColumnCount, so in a 3×4 matrix row 2 is elements
        // 8 through 11. Only ColumnCount values are written to destination.
        _values.AsSpan(checked(rowIndex * ColumnCount), ColumnCount).CopyTo(destination);
    }

    /// <summary>
    /// Hands the whole flat row-major array and its row and column counts to the reference CPU
    /// kernel.
    /// </summary>
    public void Multiply(ReadOnlySpan<float> vector, Span<float> output)
    {
        ReferenceCpuKernels.MatVec(_values, RowCount, ColumnCount, vector, output);
    }
}

public sealed class ArrayLlamaLayerWeightSource : ILlamaLayerWeightSource
{
    public ArrayLlamaLayerWeightSource(
        int blockIndex,
        LlamaReferenceLayerWeights weights,
        LlamaModelConfig config)
    {
        if (blockIndex < 0) throw new ArgumentOutOfRangeException(nameof(blockIndex));
        ArgumentNullException.ThrowIfNull(weights);
        ArgumentNullException.ThrowIfNull(config);

        int embeddingLength = config.EmbeddingLength;
        // Per-head width uses integer division, e.g. 4096 / 32 = 128. A zero head count throws
        // DivideByZeroException here.
        int headWidth = embeddingLength / config.AttentionHeadCount;
        // Key and value projections cover only the key/value heads: 8 heads × 128 = 1024 rows,
        // against 4096 rows for query and output.
        int keyValueLength = checked(config.AttentionKeyValueHeadCount * headWidth);

        // Names follow blk.{index}.{tensor}.weight, so block 3 yields blk.3.attn_norm.weight and
        // so on, and these names flow into each source's diagnostics.
        AttentionNorm = new ArrayVectorSource($"blk.{blockIndex}.attn_norm.weight", weights.AttentionNorm);
        AttentionQuery = new ArrayMatrixSource($"blk.{blockIndex}.attn_q.weight", weights.AttentionQuery, embeddingLength, embeddingLength);
        AttentionKey = new ArrayMatrixSource($"blk.{blockIndex}.attn_k.weight", weights.AttentionKey, keyValueLength, embeddingLength);
        AttentionValue = new ArrayMatrixSource($"blk.{blockIndex}.attn_v.weight", weights.AttentionValue, keyValueLength, embeddingLength);
        AttentionOutput = new ArrayMatrixSource($"blk.{blockIndex}.attn_output.weight", weights.AttentionOutput, embeddingLength, embeddingLength);
        FeedForwardNorm = new ArrayVectorSource($"blk.{blockIndex}.ffn_norm.weight", weights.FeedForwardNorm);
        // Gate and up map embeddingLength inputs to FeedForwardLength outputs and down reverses
        // that shape, so each array must hold FeedForwardLength × embeddingLength values or its
        // matrix constructor throws.
        FeedForwardGate = new ArrayMatrixSource($"blk.{blockIndex}.ffn_gate.weight", weights.FeedForwardGate, config.FeedForwardLength, embeddingLength);
        FeedForwardUp = new ArrayMatrixSource($"blk.{blockIndex}.ffn_up.weight", weights.FeedForwardUp, config.FeedForwardLength, embeddingLength);
        FeedForwardDown = new ArrayMatrixSource($"blk.{blockIndex}.ffn_down.weight", weights.FeedForwardDown, embeddingLength, config.FeedForwardLength);
    }

    [Display(Name = "Attention Norm")]
    public IReadOnlyVectorSource AttentionNorm { get; }

    [Display(Name = "Attention Query")]
    public IReadOnlyMatrixSource AttentionQuery { get; }

    [Display(Name = "Attention Key")]
    public IReadOnlyMatrixSource AttentionKey { get; }

    [Display(Name = "Attention Value")]
    public IReadOnlyMatrixSource AttentionValue { get; }

    [Display(Name = "Attention Output")]
    public IReadOnlyMatrixSource AttentionOutput { get; }

    [Display(Name = "Feed Forward Norm")]
    public IReadOnlyVectorSource FeedForwardNorm { get; }

    [Display(Name = "Feed Forward Gate")]
    public IReadOnlyMatrixSource FeedForwardGate { get; }

    [Display(Name = "Feed Forward Up")]
    public IReadOnlyMatrixSource FeedForwardUp { get; }

    [Display(Name = "Feed Forward Down")]
    public IReadOnlyMatrixSource FeedForwardDown { get; }
}
