/*
 * Computes float32 dot products eight floats at a time with 256-bit AVX2 vectors, and builds a
 * matrix-vector product by running that dot over each row. MatVec checks shapes through
 * MatrixKernelGuard before calling Dot once per row. Dot throws when AVX2 is missing, and
 * CpuKernelDispatcher only routes here after it has confirmed AVX2 support.
 */
using System;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;

namespace SOLVELIA.LmRuntime.Kernels.Cpu;

public static class Avx2Float32Kernels
{
    private const int LaneCount = 8;

    public static unsafe float Dot(ReadOnlySpan<float> left, ReadOnlySpan<float> right)
    {
        if (!Avx2.IsSupported) throw new PlatformNotSupportedException("AVX2 is unavailable on this process.");
        if (left.Length != right.Length) throw new ArgumentException("Dot product vectors must have equal lengths.", nameof(right));

        Vector256<float> sum = Vector256<float>.Zero;
        int index = 0;
        // limit is the largest multiple of eight that does not exceed the length; for 19 elements
        // it is 16, so two vector steps run and three elements go to the scalar tail.
        int limit = left.Length - (left.Length % LaneCount);

        fixed (float* leftPointer = &left.GetPinnableReference())
        fixed (float* rightPointer = &right.GetPinnableReference())
        {
            for (; index < limit; index += LaneCount)
            {
                Vector256<float> l = Avx.LoadVector256(leftPointer + index);
                Vector256<float> r = Avx.LoadVector256(rightPointer + index);
                // Each lane keeps its own partial sum. FMA rounds once per multiply-add while the
                // fallback rounds twice, so the two paths can differ in the last bits.
                sum = Fma.IsSupported ? Fma.MultiplyAdd(l, r, sum) : Avx.Add(sum, Avx.Multiply(l, r));
            }
        }

        float result = 0;
        for (int lane = 0; lane < LaneCount; lane++)
            result += sum.GetElement(lane);
        for (; index < left.Length; index++)
            result += left[index] * right[index];
        return result;
    }

    public static void MatVec(ReadOnlySpan<float> matrix, int rowCount, int columnCount, ReadOnlySpan<float> vector, Span<float> output)
    {
        long requiredMatrixFloats = MatrixKernelGuard.ValidateGeometry(rowCount, columnCount);
        MatrixKernelGuard.RequireStorageAtLeast(matrix.Length, requiredMatrixFloats, nameof(matrix), "Matrix storage");
        MatrixKernelGuard.RequireInputAndOutput(vector.Length, columnCount, nameof(vector), output.Length, rowCount, nameof(output));

        for (int row = 0; row < rowCount; row++)
        {
            int matrixOffset = checked(row * columnCount);
            // The vector is trimmed to columnCount because Dot rejects unequal lengths; the
            // checked offset cannot overflow once the storage check has passed.
            output[row] = Dot(matrix.Slice(matrixOffset, columnCount), vector.Slice(0, columnCount));
        }
    }
}
