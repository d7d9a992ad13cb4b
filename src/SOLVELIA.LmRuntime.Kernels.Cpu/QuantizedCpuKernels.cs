using System;

namespace SOLVELIA.LmRuntime.Kernels.Cpu;

/// <summary>
/// Scalar kernels for the 32-element Q8_0 and Q4_0 blocks, in the same form as the K-quant
/// kernels: exact block lengths, finite scales, and whole blocks per matrix row.
/// </summary>
public static class QuantizedCpuKernels
{
    public const int Q8_0BlockElements = QuantizationFormatLayout.Q8_0BlockValueCount;
    public const int Q4_0BlockElements = QuantizationFormatLayout.Q4_0BlockValueCount;

    public static void DequantizeQ8_0(ReadOnlySpan<byte> block, Span<float> destination)
    {
        // The block length and scale are checked before the destination, so a bad block is
        // reported first.
        float d = ReadQ8_0Scale(block);
        RequireLength(destination.Length, Q8_0BlockElements, nameof(destination));
        // Each signed byte after the half scale is one value.
        for (int index = 0; index < Q8_0BlockElements; index++)
            destination[index] = d * (sbyte)block[2 + index];
    }

    public static float DotQ8_0(ReadOnlySpan<byte> block, ReadOnlySpan<float> activations)
    {
        float d = ReadQ8_0Scale(block);
        RequireLength(activations.Length, Q8_0BlockElements, nameof(activations));
        float sum = 0;
        for (int index = 0; index < Q8_0BlockElements; index++)
            sum += (sbyte)block[2 + index] * activations[index];
        // The scale is applied once after the sum, so rounding can differ slightly from scaling
        // each value first.
        return d * sum;
    }

    public static void DequantizeQ4_0(ReadOnlySpan<byte> block, Span<float> destination)
    {
        float d = ReadQ4_0Scale(block);
        RequireLength(destination.Length, Q4_0BlockElements, nameof(destination));
        // Low nibbles fill elements 0 to 15 and high nibbles 16 to 31; each nibble is centred
        // by subtracting 8, giving -8 to 7 times the scale.
        for (int index = 0; index < 16; index++)
        {
            byte packed = block[2 + index];
            // For example, byte 0x3A gives element i = 10 - 8 = 2 and element i + 16 = 3 - 8 = -5,
            // each times d.
            destination[index] = d * ((packed & 0x0f) - 8);
            destination[index + 16] = d * ((packed >> 4) - 8);
        }
    }

    public static float DotQ4_0(ReadOnlySpan<byte> block, ReadOnlySpan<float> activations)
    {
        float d = ReadQ4_0Scale(block);
        RequireLength(activations.Length, Q4_0BlockElements, nameof(activations));
        float sum = 0;
        for (int index = 0; index < 16; index++)
        {
            byte packed = block[2 + index];
            sum += ((packed & 0x0f) - 8) * activations[index];
            sum += ((packed >> 4) - 8) * activations[index + 16];
        }

        return d * sum;
    }

    /// <summary>
    /// Each row must be whole 32-element blocks, at 34 bytes for every 32 columns.
    /// </summary>
    public static void MatVecQ8_0(
        ReadOnlySpan<byte> matrix,
        int rowCount,
        int columnCount,
        ReadOnlySpan<float> activations,
        Span<float> output) =>
        KQuantizedCpuKernels.MatVec(matrix, rowCount, columnCount, activations, output, QuantizationFormatLayout.Q8_0BlockByteCount, DotQ8_0, Q8_0BlockElements);

    /// <summary>
    /// Each row must be whole 32-element blocks, at 18 bytes for every 32 columns.
    /// </summary>
    public static void MatVecQ4_0(
        ReadOnlySpan<byte> matrix,
        int rowCount,
        int columnCount,
        ReadOnlySpan<float> activations,
        Span<float> output) =>
        KQuantizedCpuKernels.MatVec(matrix, rowCount, columnCount, activations, output, QuantizationFormatLayout.Q4_0BlockByteCount, DotQ4_0, Q4_0BlockElements);

    private static float ReadQ8_0Scale(ReadOnlySpan<byte> block)
    {
        KQuantizedCpuKernels.ValidateExactBlock(block, QuantizationFormatLayout.Q8_0BlockByteCount, nameof(block), "Q8_0");
        return KQuantizedCpuKernels.ReadFiniteHalf(block[..2], "Q8_0 scale");
    }

    private static float ReadQ4_0Scale(ReadOnlySpan<byte> block)
    {
        KQuantizedCpuKernels.ValidateExactBlock(block, QuantizationFormatLayout.Q4_0BlockByteCount, nameof(block), "Q4_0");
        return KQuantizedCpuKernels.ReadFiniteHalf(block[..2], "Q4_0 scale");
    }

    /// <summary>
    /// This checks only a minimum, so longer spans are allowed and their extra elements are
    /// ignored.
    /// </summary>
    private static void RequireLength(int length, int required, string parameterName)
    {
        if (length < required) throw new ArgumentException($"The span requires at least {required} elements.", parameterName);
    }
}
