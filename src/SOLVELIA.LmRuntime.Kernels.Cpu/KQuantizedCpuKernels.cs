/*
 * Decodes and dots the 256-element Q4_K and Q6_K block formats, and multiplies matrices made of
 * such blocks by a float vector. The Dequantize methods write a block's 256 floats to a buffer.
 * The Dot methods decode the same values inline and accumulate them against activations without a
 * buffer. MatVec cuts each row into blocks and sums the per-block dots through a KBlockDot
 * delegate. Every block entry point checks the exact byte length and reads its half-precision
 * scales through ReadFiniteHalf.
 */
using System;
using System.Buffers.Binary;
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace SOLVELIA.LmRuntime.Kernels.Cpu;

/// <summary>
/// Describes a block format's sizes and byte layout for display; the kernels below use the integer
/// constants directly rather than these objects.
/// </summary>
public sealed class KQuantizedBlockLayout
{
    [Display(Name = "Element Count")] public int ElementCount { get; init; }

    [Display(Name = "Byte Count")] public int ByteCount { get; init; }

    [Display(Name = "Format")] public string Format { get; init; } = string.Empty;

    [Display(Name = "Layout Description")] public string LayoutDescription { get; init; } = string.Empty;
}

public static class KQuantizedCpuKernels
{
    public const int BlockElementCount = 256;
    /// <summary>
    /// 144 bytes = 2 (d) + 2 (dmin) + 12 packed scales and minimums + 128 bytes holding 256
    /// four-bit values.
    /// </summary>
    public const int Q4KBlockByteCount = 144;
    /// <summary>
    /// 210 bytes = 128 low-nibble bytes + 64 bytes of two-bit high parts + 16 signed scales + 2
    /// (d).
    /// </summary>
    public const int Q6KBlockByteCount = 210;
    public const int Q4_KBlockBytes = Q4KBlockByteCount;
    public const int Q6_KBlockBytes = Q6KBlockByteCount;

    [Display(Name = "Q4 K Layout")]
    public static KQuantizedBlockLayout Q4KLayout { get; } = new()
    {
        Format = "Q4_K",
        ElementCount = BlockElementCount,
        ByteCount = Q4KBlockByteCount,
        LayoutDescription = "half d; half dmin; 12 packed scale/min bytes; 128 packed four-bit quant bytes"
    };

    [Display(Name = "Q6 K Layout")]
    public static KQuantizedBlockLayout Q6KLayout { get; } = new()
    {
        Format = "Q6_K",
        ElementCount = BlockElementCount,
        ByteCount = Q6KBlockByteCount,
        LayoutDescription = "128 low-nibble bytes; 64 high-two-bit bytes; 16 signed scales; half d"
    };

    public static void DequantizeQ4K(ReadOnlySpan<byte> block, Span<float> destination)
    {
        ValidateExactBlock(block, Q4KBlockByteCount, nameof(block), "Q4_K");
        ValidateDestination(destination);

        float d = ReadFiniteHalf(block[..2], "Q4_K scale");
        float dmin = ReadFiniteHalf(block.Slice(2, 2), "Q4_K minimum scale");
        ReadOnlySpan<byte> packedScales = block.Slice(4, 12);
        ReadOnlySpan<byte> quantized = block.Slice(16, 128);

        int scaleIndex = 0;
        int quantOffset = 0;
        // Each pass decodes 64 elements from 32 quant bytes and two scale/minimum pairs. Low
        // nibbles fill the first 32 outputs and high nibbles the next 32, so four passes use all
        // eight pairs and all 128 bytes.
        for (int group = 0; group < BlockElementCount; group += 64)
        {
            DecodeQ4KScaleMinimum(packedScales, scaleIndex++, out int scale0, out int minimum0);
            DecodeQ4KScaleMinimum(packedScales, scaleIndex++, out int scale1, out int minimum1);
            float firstScale = d * scale0;
            float firstMinimum = dmin * minimum0;
            float secondScale = d * scale1;
            float secondMinimum = dmin * minimum1;

            for (int index = 0; index < 32; index++)
            {
                byte packed = quantized[quantOffset + index];
                // Each value is d·scale·q − dmin·minimum. For example, with d = 0.5, scale0 = 10,
                // dmin = 0.25, minimum0 = 4 and the byte 0x3A, the low nibble 10 gives 0.5·10·10 −
                // 1 = 49.
                destination[group + index] = firstScale * (packed & 0x0f) - firstMinimum;
                destination[group + 32 + index] = secondScale * (packed >> 4) - secondMinimum;
            }

            quantOffset += 32;
        }
    }

    public static float DotQ4K(ReadOnlySpan<byte> block, ReadOnlySpan<float> activations)
    {
        ValidateExactBlock(block, Q4KBlockByteCount, nameof(block), "Q4_K");
        ValidateActivations(activations);

        float d = ReadFiniteHalf(block[..2], "Q4_K scale");
        float dmin = ReadFiniteHalf(block.Slice(2, 2), "Q4_K minimum scale");
        ReadOnlySpan<byte> packedScales = block.Slice(4, 12);
        ReadOnlySpan<byte> quantized = block.Slice(16, 128);
        float sum = 0;
        int scaleIndex = 0;
        int quantOffset = 0;
        int activationOffset = 0;

        // Mirrors DequantizeQ4K element for element. activationOffset advances 64 per pass, so
        // activation k meets the same value the dequantizer writes to index k; only the first 256
        // activations are read.
        for (int group = 0; group < BlockElementCount; group += 64)
        {
            DecodeQ4KScaleMinimum(packedScales, scaleIndex++, out int scale0, out int minimum0);
            DecodeQ4KScaleMinimum(packedScales, scaleIndex++, out int scale1, out int minimum1);
            float firstScale = d * scale0;
            float firstMinimum = dmin * minimum0;
            float secondScale = d * scale1;
            float secondMinimum = dmin * minimum1;

            for (int index = 0; index < 32; index++)
            {
                byte packed = quantized[quantOffset + index];
                float first = firstScale * (packed & 0x0f) - firstMinimum;
                float second = secondScale * (packed >> 4) - secondMinimum;
                sum += first * activations[activationOffset + index];
                sum += second * activations[activationOffset + 32 + index];
            }

            quantOffset += 32;
            activationOffset += 64;
        }

        return sum;
    }

    public static void DequantizeQ6K(ReadOnlySpan<byte> block, Span<float> destination)
    {
        ValidateExactBlock(block, Q6KBlockByteCount, nameof(block), "Q6_K");
        ValidateDestination(destination);

        ReadOnlySpan<byte> low = block[..128];
        ReadOnlySpan<byte> high = block.Slice(128, 64);
        ReadOnlySpan<byte> scales = block.Slice(192, 16);
        float d = ReadFiniteHalf(block.Slice(208, 2), "Q6_K scale");
        int outputOffset = 0;
        int lowOffset = 0;
        int highOffset = 0;
        int scaleOffset = 0;

        // The block is two halves of 128 outputs. Each half consumes 64 low bytes, 32 high bytes
        // and 8 scales, which the offset updates at the end of the pass step past.
        for (int group = 0; group < 2; group++)
        {
            for (int index = 0; index < 32; index++)
            {
                // Sixteen consecutive outputs share one scale: indices 0–15 use the first scale of
                // each pair and 16–31 the second. The four 32-output quarters step through the
                // half's scales by 2.
                int scaleIndex = index / 16;
                // Each six-bit value takes four bits from a nibble of a low byte and two bits from
                // one field of the high byte. v0 and v1 use the low nibbles of low[i] and
                // low[i+32], and v2 and v3 their high nibbles, paired with high-byte bits 0–1,
                // 2–3, 4–5 and 6–7. For low[0] = 0x5A and high[0] = 0xE4, v0 = 10 and v2 = 5 | 32
                // = 37.
                int v0 = (low[lowOffset + index] & 0x0f) | ((high[highOffset + index] & 0x03) << 4);
                int v1 = (low[lowOffset + 32 + index] & 0x0f) | (((high[highOffset + index] >> 2) & 0x03) << 4);
                int v2 = (low[lowOffset + index] >> 4) | (((high[highOffset + index] >> 4) & 0x03) << 4);
                int v3 = (low[lowOffset + 32 + index] >> 4) | (((high[highOffset + index] >> 6) & 0x03) << 4);

                // Subtracting 32 centres the values on −32…31, and the sbyte cast makes each scale
                // signed, −128…127; with v0 = 10 the output is d·scale·(−22).
                destination[outputOffset + index] = d * (sbyte)scales[scaleOffset + scaleIndex] * (v0 - 32);
                destination[outputOffset + 32 + index] = d * (sbyte)scales[scaleOffset + scaleIndex + 2] * (v1 - 32);
                destination[outputOffset + 64 + index] = d * (sbyte)scales[scaleOffset + scaleIndex + 4] * (v2 - 32);
                destination[outputOffset + 96 + index] = d * (sbyte)scales[scaleOffset + scaleIndex + 6] * (v3 - 32);
            }

            outputOffset += 128;
            lowOffset += 64;
            highOffset += 32;
            scaleOffset += 8;
        }
    }

    public static float DotQ6K(ReadOnlySpan<byte> block, ReadOnlySpan<float> activations)
    {
        ValidateExactBlock(block, Q6KBlockByteCount, nameof(block), "Q6_K");
        ValidateActivations(activations);

        ReadOnlySpan<byte> low = block[..128];
        ReadOnlySpan<byte> high = block.Slice(128, 64);
        ReadOnlySpan<byte> scales = block.Slice(192, 16);
        float d = ReadFiniteHalf(block.Slice(208, 2), "Q6_K scale");
        float sum = 0;
        int activationOffset = 0;
        int lowOffset = 0;
        int highOffset = 0;
        int scaleOffset = 0;

        // Decodes exactly as DequantizeQ6K does, but multiplies each value by the activation at
        // the matching output position, reading only the first 256 activations.
        for (int group = 0; group < 2; group++)
        {
            for (int index = 0; index < 32; index++)
            {
                int scaleIndex = index / 16;
                int v0 = (low[lowOffset + index] & 0x0f) | ((high[highOffset + index] & 0x03) << 4);
                int v1 = (low[lowOffset + 32 + index] & 0x0f) | (((high[highOffset + index] >> 2) & 0x03) << 4);
                int v2 = (low[lowOffset + index] >> 4) | (((high[highOffset + index] >> 4) & 0x03) << 4);
                int v3 = (low[lowOffset + 32 + index] >> 4) | (((high[highOffset + index] >> 6) & 0x03) << 4);
                float s0 = d * (sbyte)scales[scaleOffset + scaleIndex];
                float s1 = d * (sbyte)scales[scaleOffset + scaleIndex + 2];
                float s2 = d * (sbyte)scales[scaleOffset + scaleIndex + 4];
                float s3 = d * (sbyte)scales[scaleOffset + scaleIndex + 6];

                sum += s0 * (v0 - 32) * activations[activationOffset + index];
                sum += s1 * (v1 - 32) * activations[activationOffset + 32 + index];
                sum += s2 * (v2 - 32) * activations[activationOffset + 64 + index];
                sum += s3 * (v3 - 32) * activations[activationOffset + 96 + index];
            }

            activationOffset += 128;
            lowOffset += 64;
            highOffset += 32;
            scaleOffset += 8;
        }

        return sum;
    }

    // GGML-compatible aliases of the public names above.
    public static void DequantizeQ4_K(ReadOnlySpan<byte> block, Span<float> destination) =>
        DequantizeQ4K(block, destination);

    public static void DequantizeQ6_K(ReadOnlySpan<byte> block, Span<float> destination) =>
        DequantizeQ6K(block, destination);

    public static void MatVecQ4_K(
        ReadOnlySpan<byte> matrix,
        int rowCount,
        int columnCount,
        ReadOnlySpan<float> activations,
        Span<float> output) =>
        MatVecQ4K(matrix, rowCount, columnCount, activations, output);

    public static void MatVecQ6_K(
        ReadOnlySpan<byte> matrix,
        int rowCount,
        int columnCount,
        ReadOnlySpan<float> activations,
        Span<float> output) =>
        MatVecQ6K(matrix, rowCount, columnCount, activations, output);


    public static void MatVecQ4K(
        ReadOnlySpan<byte> matrix,
        int rowCount,
        int columnCount,
        ReadOnlySpan<float> activations,
        Span<float> output)
    {
        MatVec(matrix, rowCount, columnCount, activations, output, Q4KBlockByteCount, DotQ4K);
    }

    public static void MatVecQ6K(
        ReadOnlySpan<byte> matrix,
        int rowCount,
        int columnCount,
        ReadOnlySpan<float> activations,
        Span<float> output)
    {
        MatVec(matrix, rowCount, columnCount, activations, output, Q6KBlockByteCount, DotQ6K);
    }

    /// <summary>
    /// Works for any block format whose dot routine fits KBlockDot. blockElementCount must match
    /// what that routine accepts, since each activation slice is exactly that long and the K-quant
    /// dots need 256.
    /// </summary>
    internal static void MatVec(
        ReadOnlySpan<byte> matrix,
        int rowCount,
        int columnCount,
        ReadOnlySpan<float> activations,
        Span<float> output,
        int blockByteCount,
        KBlockDot dot,
        int blockElementCount = BlockElementCount)
    {
        // Rows must be a whole number of blocks (256 elements for the K-quants), and zero columns
        // are rejected.
        MatrixKernelGuard.ValidateGeometry(rowCount, columnCount, columnMultiple: blockElementCount);
        MatrixKernelGuard.RequireInputAndOutput(
            activations.Length, columnCount, nameof(activations),
            output.Length, rowCount, nameof(output));

        // With columnCount 512 and Q4_K, blocksPerRow is 2 and rowByteCount is 288, so three rows
        // need exactly 864 bytes and any other matrix length throws. Zero rows require an empty
        // matrix and leave output untouched.
        int blocksPerRow = columnCount / blockElementCount;
        int rowByteCount = checked(blocksPerRow * blockByteCount);
        int requiredMatrixBytes = checked(rowCount * rowByteCount);
        MatrixKernelGuard.RequireStorageExactly(matrix.Length, requiredMatrixBytes, nameof(matrix), "Matrix byte storage");

        for (int row = 0; row < rowCount; row++)
        {
            ReadOnlySpan<byte> rowBytes = matrix.Slice(checked(row * rowByteCount), rowByteCount);
            float sum = 0;
            // Block b of a row pairs with the activations starting at b·blockElementCount, so the
            // activations must follow the row's column order.
            for (int blockIndex = 0; blockIndex < blocksPerRow; blockIndex++)
            {
                sum += checked(dot(
                    rowBytes.Slice(blockIndex * blockByteCount, blockByteCount),
                    activations.Slice(blockIndex * blockElementCount, blockElementCount)));
            }

            output[row] = sum;
        }
    }

    internal delegate float KBlockDot(ReadOnlySpan<byte> block, ReadOnlySpan<float> activations);

    /// <summary>
    /// The 12 packed bytes hold eight six-bit scales and eight six-bit minimums. Indices 0–3 take
    /// the low six bits of bytes 0–3 for the scale and bytes 4–7 for the minimum. Indices 4–7 take
    /// a nibble of bytes 8–11, with bits 4–5 taken from the top two bits of bytes 0–3 for the scale
    /// or bytes 4–7 for the minimum. For index 5, with byte 9 = 0x7C and byte 1 = 0xC0, scale = 12
    /// | 48 = 60.
    /// </summary>
    private static void DecodeQ4KScaleMinimum(
        ReadOnlySpan<byte> packed,
        int index,
        out int scale,
        out int minimum)
    {
        if ((uint)index >= 8) throw new ArgumentOutOfRangeException(nameof(index));
        if (index < 4)
        {
            scale = packed[index] & 0x3f;
            minimum = packed[index + 4] & 0x3f;
            return;
        }

        scale = (packed[index + 4] & 0x0f) | ((packed[index - 4] >> 6) << 4);
        minimum = (packed[index + 4] >> 4) | ((packed[index] >> 6) << 4);
    }

    /// <summary>
    /// Reads the two bytes as little-endian whatever the host byte order, converts the half to
    /// float, and throws InvalidDataException on infinities and NaN.
    /// </summary>
    internal static float ReadFiniteHalf(ReadOnlySpan<byte> bytes, string fieldName)
    {
        float value = (float)BitConverter.UInt16BitsToHalf(BinaryPrimitives.ReadUInt16LittleEndian(bytes));
        if (!float.IsFinite(value)) throw new InvalidDataException($"{fieldName} must be finite.");
        return value;
    }

    internal static void ValidateExactBlock(ReadOnlySpan<byte> block, int expectedLength, string parameterName, string format)
    {
        if (block.Length != expectedLength)
        {
            throw new ArgumentException(
                $"{format} block requires exactly {expectedLength} bytes; received {block.Length}.",
                parameterName);
        }
    }

    /// <summary>
    /// Destinations and activations may be longer than 256; only their first 256 entries are
    /// written or read.
    /// </summary>
    private static void ValidateDestination(Span<float> destination)
    {
        if (destination.Length < BlockElementCount) throw new ArgumentException($"Destination requires at least {BlockElementCount} elements.", nameof(destination));
    }

    private static void ValidateActivations(ReadOnlySpan<float> activations)
    {
        if (activations.Length < BlockElementCount) throw new ArgumentException($"Activation span requires at least {BlockElementCount} elements.", nameof(activations));
    }
}

/// <summary>
/// Shape and buffer checks shared by the float32 and K-quant matrix kernels. Each method throws on
/// the first rule that fails and otherwise returns with no side effects.
/// </summary>
internal static class MatrixKernelGuard
{
    public static long ValidateGeometry(
        int rowCount,
        int columnCount,
        bool allowZeroColumns = false,
        int columnMultiple = 1)
    {
        // Zero rows are allowed, and zero columns only when allowZeroColumns is set. The returned
        // row·column product is computed in long, so it cannot overflow for any pair of ints.
        if (rowCount < 0) throw new ArgumentOutOfRangeException(nameof(rowCount), "Matrix row count must be non-negative.");
        if (allowZeroColumns ? columnCount < 0 : columnCount <= 0)
        {
            string expected = allowZeroColumns ? "non-negative" : "positive";
            throw new ArgumentOutOfRangeException(nameof(columnCount), $"Matrix column count must be {expected}.");
        }

        if (columnMultiple <= 0) throw new ArgumentOutOfRangeException(nameof(columnMultiple), "Column multiple must be positive.");
        if (columnCount % columnMultiple != 0) throw new ArgumentOutOfRangeException(nameof(columnCount), $"Matrix column count must be divisible by {columnMultiple}.");
        return checked((long)rowCount * columnCount);
    }

    public static void RequireInputAndOutput(
        int inputLength,
        int columnCount,
        string inputParameterName,
        int outputLength,
        int rowCount,
        string outputParameterName)
    {
        // Buffers longer than needed pass; only the first columnCount inputs and rowCount outputs
        // are used.
        if (inputLength < columnCount) throw new ArgumentException("The input vector is smaller than the matrix column count.", inputParameterName);
        if (outputLength < rowCount) throw new ArgumentException("The output buffer is smaller than the matrix row count.", outputParameterName);
    }

    public static void RequireStorageAtLeast(
        int actualLength,
        long requiredLength,
        string parameterName,
        string storageKind)
    {
        if (actualLength < requiredLength) throw new ArgumentException($"{storageKind} length {actualLength} is smaller than required length {requiredLength}.", parameterName);
    }

    /// <summary>
    /// RequireStorageAtLeast lets float matrices carry trailing data, while this exact check is
    /// used where the byte length fully determines the block layout.
    /// </summary>
    public static void RequireStorageExactly(
        int actualLength,
        long requiredLength,
        string parameterName,
        string storageKind)
    {
        if (actualLength != requiredLength) throw new ArgumentException($"{storageKind} length {actualLength} does not match required length {requiredLength}.", parameterName);
    }
}
