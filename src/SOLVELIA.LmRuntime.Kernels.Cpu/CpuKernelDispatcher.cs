/*
 * Chooses a CPU kernel tier for float32 work, then runs dot products, matrix-vector products, RMS
 * normalisation and single-block Q8_0/Q4_0 dots on that tier. Every public entry point calls
 * SelectFloat32DotTier once, reports the choice through an out CpuKernelSelection, and branches on
 * SelectedTier. Scalar runs a plain loop, Avx2 reaches Avx2Float32Kernels only in the dot and
 * matrix-vector paths, and every other case uses the System.Numerics.Vector body. Explicitly
 * requested hardware tiers throw when the process lacks them, while Auto never throws and never
 * picks AVX2.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Numerics;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.Arm;
using System.Runtime.Intrinsics.X86;

namespace SOLVELIA.LmRuntime.Kernels.Cpu;

/// <summary>
/// Immutable record of one tier decision: the tier asked for, the tier actually used, an operation
/// tag and a readable reason.
/// </summary>
public sealed class CpuKernelSelection
{
    [Display(Name = "Requested Tier")] public CpuKernelTier RequestedTier { get; init; }

    [Display(Name = "Selected Tier")] public CpuKernelTier SelectedTier { get; init; }

    [Display(Name = "Operation")] public string Operation { get; init; } = string.Empty;

    [Display(Name = "Reason")] public string Reason { get; init; } = string.Empty;
}

public static class CpuKernelDispatcher
{
    public static CpuKernelSelection SelectFloat32DotTier(CpuKernelTier requestedTier)
    {
        // Auto picks PortableVector only when Vector<T> is hardware accelerated with more than one
        // float per vector, and falls back to Scalar otherwise. Scalar and PortableVector are
        // honoured on any hardware, and an undefined enum value throws.
        CpuKernelTier selected = requestedTier switch
        {
            CpuKernelTier.Auto => Vector.IsHardwareAccelerated && Vector<float>.Count > 1 ? CpuKernelTier.PortableVector : CpuKernelTier.Scalar,
            CpuKernelTier.Scalar => CpuKernelTier.Scalar,
            CpuKernelTier.PortableVector => CpuKernelTier.PortableVector,
            CpuKernelTier.Avx2 => Avx2.IsSupported ? CpuKernelTier.Avx2 : throw new PlatformNotSupportedException("AVX2 was explicitly requested but is unavailable on this process."),
            CpuKernelTier.Avx512 => Avx512F.IsSupported ? CpuKernelTier.Avx512 : throw new PlatformNotSupportedException("AVX-512 was explicitly requested but is unavailable on this process."),
            CpuKernelTier.AdvSimd => AdvSimd.IsSupported ? CpuKernelTier.AdvSimd : throw new PlatformNotSupportedException("AdvSimd was explicitly requested but is unavailable on this process."),
            _ => throw new ArgumentOutOfRangeException(nameof(requestedTier))
        };

        // Avx512 and AdvSimd are checked for support but have no dedicated body here, so callers
        // run them through DotPortable, as their reason strings record.
        string reason = selected switch
        {
            CpuKernelTier.Scalar => "Scalar correctness implementation selected.",
            CpuKernelTier.PortableVector => "Portable System.Numerics.Vector implementation selected.",
            CpuKernelTier.Avx2 => "Dedicated AVX2 float32 body selected; scalar remains the numerical authority.",
            CpuKernelTier.Avx512 => "AVX-512 capability confirmed; portable vector body used pending intrinsic promotion.",
            CpuKernelTier.AdvSimd => "AdvSimd capability confirmed; portable vector body used pending intrinsic promotion.",
            _ => "Kernel tier selected."
        };

        return new CpuKernelSelection
        {
            RequestedTier = requestedTier,
            SelectedTier = selected,
            Operation = "f32-dot",
            Reason = reason
        };
    }

    public static float DotFloat32(
        ReadOnlySpan<float> left,
        ReadOnlySpan<float> right,
        CpuKernelTier requestedTier,
        out CpuKernelSelection selection)
    {
        // The length check comes before tier selection, so mismatched spans throw
        // ArgumentException even when the requested tier is unsupported.
        if (left.Length != right.Length) throw new ArgumentException("Dot product vectors must have equal lengths.", nameof(right));
        selection = SelectFloat32DotTier(requestedTier);
        return selection.SelectedTier switch
        {
            CpuKernelTier.Scalar => DotScalar(left, right),
            CpuKernelTier.Avx2 => Avx2Float32Kernels.Dot(left, right),
            _ => DotPortable(left, right)
        };
    }

    public static void MatVecFloat32(
        ReadOnlySpan<float> matrix,
        int rowCount,
        int columnCount,
        ReadOnlySpan<float> vector,
        Span<float> output,
        CpuKernelTier requestedTier,
        out CpuKernelSelection selection)
    {
        long requiredMatrixFloats = MatrixKernelGuard.ValidateGeometry(rowCount, columnCount);
        MatrixKernelGuard.RequireStorageAtLeast(matrix.Length, requiredMatrixFloats, nameof(matrix), "Matrix storage");
        MatrixKernelGuard.RequireInputAndOutput(vector.Length, columnCount, nameof(vector), output.Length, rowCount, nameof(output));

        // The tier is chosen once for the whole matrix. Each row is sliced out and the vector is
        // trimmed to columnCount, so every dot sees equal lengths.
        selection = SelectFloat32DotTier(requestedTier);
        for (int row = 0; row < rowCount; row++)
        {
            int matrixOffset = checked(row * columnCount);
            ReadOnlySpan<float> matrixRow = matrix.Slice(matrixOffset, columnCount);

            output[row] = selection.SelectedTier switch
            {
                CpuKernelTier.Scalar => DotScalar(matrixRow, vector.Slice(0, columnCount)),
                CpuKernelTier.Avx2 => Avx2Float32Kernels.Dot(matrixRow, vector.Slice(0, columnCount)),
                _ => DotPortable(matrixRow, vector.Slice(0, columnCount))
            };
        }
    }

    public static void RmsNorm(
        ReadOnlySpan<float> input,
        ReadOnlySpan<float> weight,
        Span<float> output,
        float epsilon,
        CpuKernelTier requestedTier,
        out CpuKernelSelection selection)
    {
        if (input.Length == 0) throw new ArgumentException("RMSNorm input must not be empty.", nameof(input));
        if (weight.Length < input.Length) throw new ArgumentException("RMSNorm weight is smaller than the input.", nameof(weight));
        if (output.Length < input.Length) throw new ArgumentException("RMSNorm output is smaller than the input.", nameof(output));
        // Writing the test as !(epsilon > 0) also rejects NaN. Weight and output may be longer
        // than input; only their first input.Length entries are used.
        if (!(epsilon > 0) || !float.IsFinite(epsilon)) throw new ArgumentOutOfRangeException(nameof(epsilon), "RMSNorm epsilon must be finite and positive.");

        selection = SelectFloat32DotTier(requestedTier);
        // Only the Scalar tier uses DotScalar; every other tier, Avx2 included, computes the sum
        // of squares with DotPortable.
        float sumOfSquares = selection.SelectedTier == CpuKernelTier.Scalar
            ? DotScalar(input, input)
            : DotPortable(input, input);
        // scale is the reciprocal root mean square. For input [3, 4] with a tiny epsilon, 25 / 2 =
        // 12.5, its root is about 3.536 and scale is about 0.283, giving about 0.849 and 1.131
        // before the weights are applied.
        float scale = 1 / MathF.Sqrt(sumOfSquares / input.Length + epsilon);

        for (int index = 0; index < input.Length; index++)
        {
            output[index] = input[index] * scale * weight[index];
        }
    }

    public static float DotQ8_0(
        ReadOnlySpan<byte> block,
        ReadOnlySpan<float> activations,
        CpuKernelTier requestedTier,
        out CpuKernelSelection selection)
    {
        // A Scalar choice uses the fused routine in QuantizedCpuKernels. Any other tier, Avx2
        // included, decodes the block into a stack buffer of one block's elements and dots it
        // against that many activations, so a shorter activation span makes Slice throw.
        selection = SelectQuantizedTier(requestedTier, "q8_0-dot");
        if (selection.SelectedTier == CpuKernelTier.Scalar)
        {
            return QuantizedCpuKernels.DotQ8_0(block, activations);
        }

        Span<float> decoded = stackalloc float[QuantizedCpuKernels.Q8_0BlockElements];
        QuantizedCpuKernels.DequantizeQ8_0(block, decoded);
        return DotPortable(decoded, activations.Slice(0, QuantizedCpuKernels.Q8_0BlockElements));
    }

    public static float DotQ4_0(
        ReadOnlySpan<byte> block,
        ReadOnlySpan<float> activations,
        CpuKernelTier requestedTier,
        out CpuKernelSelection selection)
    {
        // Takes the same two paths as DotQ8_0, with the buffer sized for one Q4_0 block.
        selection = SelectQuantizedTier(requestedTier, "q4_0-dot");
        if (selection.SelectedTier == CpuKernelTier.Scalar)
        {
            return QuantizedCpuKernels.DotQ4_0(block, activations);
        }

        Span<float> decoded = stackalloc float[QuantizedCpuKernels.Q4_0BlockElements];
        QuantizedCpuKernels.DequantizeQ4_0(block, decoded);
        return DotPortable(decoded, activations.Slice(0, QuantizedCpuKernels.Q4_0BlockElements));
    }

    /// <summary>
    /// Reuses the float32 selection rules, so the same exceptions apply, then relabels the
    /// operation and replaces the reason with one that describes the quantized path.
    /// </summary>
    private static CpuKernelSelection SelectQuantizedTier(CpuKernelTier requestedTier, string operation)
    {
        CpuKernelSelection selection = SelectFloat32DotTier(requestedTier);
        return new CpuKernelSelection
        {
            RequestedTier = requestedTier,
            SelectedTier = selection.SelectedTier,
            Operation = operation,
            Reason = selection.SelectedTier == CpuKernelTier.Scalar
                ? "Scalar fused quantized dot implementation selected."
                : "Portable vector correctness path selected after block-local dequantization into stack memory."
        };
    }

    /// <summary>
    /// Walks left in order and indexes right in step, so callers must pass spans of equal length.
    /// </summary>
    private static float DotScalar(ReadOnlySpan<float> left, ReadOnlySpan<float> right)
    {
        float sum = 0;
        for (int i = 0; i < left.Length; i++) sum += left[i] * right[i];
        return sum;
    }

    private static float DotPortable(ReadOnlySpan<float> left, ReadOnlySpan<float> right)
    {
        // Vector<float>.Count depends on the hardware. With a width of 8 and 19 elements, two
        // vector steps cover 16 and the loop after Vector.Sum adds the last three. Spans shorter
        // than one vector skip the vector loop because left.Length - width is negative.
        int width = Vector<float>.Count;
        int index = 0;
        var sum = Vector<float>.Zero;

        for (; index <= left.Length - width; index += width)
        {
            var l = new Vector<float>(left.Slice(index, width));
            var r = new Vector<float>(right.Slice(index, width));
            sum += l * r;
        }

        float result = Vector.Sum(sum);
        for (; index < left.Length; index++) result += left[index] * right[index];
        return result;
    }
}
