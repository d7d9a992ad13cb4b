/*
 * Maps each supported GGML type code to its runtime data type and block layout, then uses that
 * layout to size tensor data in bytes. Every type is described as blocks: a block holds
 * BlockElementCount elements in BlockByteCount bytes, so plain scalar types are blocks of one
 * element. Get is the single lookup, ComputeByteLength builds on it, and QuantizedBlockTraits also
 * reads through it.
 */
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Tensors;

public sealed class TensorTypeTraits
{
    [Display(Name = "Ggml Type")]
    public GgmlTensorType GgmlType { get; init; }

    [Display(Name = "Data Type")]
    public TensorDataType DataType { get; init; }

    [Display(Name = "Block Element Count")]
    public int BlockElementCount { get; init; }

    [Display(Name = "Block Byte Count")]
    public int BlockByteCount { get; init; }

    /// <summary>
    /// True only for multi-element blocks, so the one-element types F32 through I64 count as not
    /// quantized.
    /// </summary>
    [Display(Name = "Is Quantized")]
    public bool IsQuantized => BlockElementCount > 1;
}

public static class TensorTypeTraitsCatalog
{
    /// <summary>
    /// Built once when the type loads; only the listed codes are supported, so Q8_K and F64 fail in
    /// Get even though the enum defines them.
    /// </summary>
    private static readonly IReadOnlyDictionary<GgmlTensorType, TensorTypeTraits> Traits =
        new Dictionary<GgmlTensorType, TensorTypeTraits>
        {
            [GgmlTensorType.F32] = New(GgmlTensorType.F32, TensorDataType.Float32, 1, 4),
            [GgmlTensorType.F16] = New(GgmlTensorType.F16, TensorDataType.Float16, 1, 2),
            [GgmlTensorType.BF16] = New(GgmlTensorType.BF16, TensorDataType.BFloat16, 1, 2),

            [GgmlTensorType.I8] = New(GgmlTensorType.I8, TensorDataType.Int8, 1, 1),
            [GgmlTensorType.I16] = New(GgmlTensorType.I16, TensorDataType.Int16, 1, 2),
            [GgmlTensorType.I32] = New(GgmlTensorType.I32, TensorDataType.Int32, 1, 4),
            [GgmlTensorType.I64] = New(GgmlTensorType.I64, TensorDataType.Int64, 1, 8),

            [GgmlTensorType.Q4_0] = New(GgmlTensorType.Q4_0, TensorDataType.Q4_0, 32, 18),
            [GgmlTensorType.Q4_1] = New(GgmlTensorType.Q4_1, TensorDataType.Q4_1, 32, 20),
            [GgmlTensorType.Q5_0] = New(GgmlTensorType.Q5_0, TensorDataType.Q5_0, 32, 22),
            [GgmlTensorType.Q5_1] = New(GgmlTensorType.Q5_1, TensorDataType.Q5_1, 32, 24),
            [GgmlTensorType.Q8_0] = New(GgmlTensorType.Q8_0, TensorDataType.Q8_0, 32, 34),
            [GgmlTensorType.Q8_1] = New(GgmlTensorType.Q8_1, TensorDataType.Q8_1, 32, 36),

            [GgmlTensorType.Q2_K] = New(GgmlTensorType.Q2_K, TensorDataType.Q2_K, 256, 84),
            [GgmlTensorType.Q3_K] = New(GgmlTensorType.Q3_K, TensorDataType.Q3_K, 256, 110),
            [GgmlTensorType.Q4_K] = New(GgmlTensorType.Q4_K, TensorDataType.Q4_K, 256, 144),
            [GgmlTensorType.Q5_K] = New(GgmlTensorType.Q5_K, TensorDataType.Q5_K, 256, 176),
            [GgmlTensorType.Q6_K] = New(GgmlTensorType.Q6_K, TensorDataType.Q6_K, 256, 210),

            [GgmlTensorType.IQ4_NL] = New(GgmlTensorType.IQ4_NL, TensorDataType.IQ4_NL, 32, 18),
        };

    public static TensorTypeTraits Get(GgmlTensorType type)
    {
        // Unlisted codes, including integers cast to the enum that match no member, throw
        // NotSupportedException instead of returning null.
        if (!Traits.TryGetValue(type, out TensorTypeTraits? traits))
        {
            throw new NotSupportedException($"GGML tensor type '{type}' is not supported by this build.");
        }

        return traits;
    }

    public static ulong ComputeByteLength(GgmlTensorType type, ulong elementCount)
    {
        // The lookup runs before the zero check, so an unsupported type throws even when there are
        // zero elements.
        TensorTypeTraits traits = Get(type);

        if (elementCount == 0)
        {
            return 0;
        }

        ulong blockElementCount = checked((ulong)traits.BlockElementCount);
        // Data is stored only as whole blocks and a partial block is rejected: for Q4_K, 512
        // elements pass, while 300 elements throw.
        if (elementCount % blockElementCount != 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(elementCount),
                $"Element count {elementCount} is not a multiple of block size {traits.BlockElementCount} for {type}.");
        }

        // Q4_0 with 64 elements is 64 / 32 = 2 blocks of 18 bytes, which is 36 bytes, and F32 with
        // 10 elements is 40 bytes; checked turns an oversized product into OverflowException.
        return checked((elementCount / blockElementCount) * (ulong)traits.BlockByteCount);
    }

    private static TensorTypeTraits New(
        GgmlTensorType ggmlType,
        TensorDataType dataType,
        int blockElementCount,
        int blockByteCount)
    {
        return new TensorTypeTraits
        {
            GgmlType = ggmlType,
            DataType = dataType,
            BlockElementCount = blockElementCount,
            BlockByteCount = blockByteCount,
        };
    }
}
