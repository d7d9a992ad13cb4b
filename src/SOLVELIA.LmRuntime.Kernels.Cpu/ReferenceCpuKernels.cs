using System;

namespace SOLVELIA.LmRuntime.Kernels.Cpu;

/// <summary>
/// Float32 kernels of the Llama reference path. Matrix-vector and RMSNorm run the dispatcher's
/// scalar tier, the numerical authority for every other tier.
/// </summary>
public static class ReferenceCpuKernels
{
    public static void MatVec(ReadOnlySpan<float> matrix, int rowCount, int columnCount, ReadOnlySpan<float> vector, Span<float> output) =>
        CpuKernelDispatcher.MatVecFloat32(matrix, rowCount, columnCount, vector, output, CpuKernelTier.Scalar, out _);

    public static void RmsNorm(ReadOnlySpan<float> input, ReadOnlySpan<float> weight, Span<float> output, float epsilon) =>
        CpuKernelDispatcher.RmsNorm(input, weight, output, epsilon, CpuKernelTier.Scalar, out _);

    /// <summary>
    /// Turns the values to probabilities in place; the maximum is subtracted first so large
    /// logits cannot overflow the exponent.
    /// </summary>
    public static void Softmax(Span<float> values)
    {
        if (values.IsEmpty) return;
        float maximum = float.NegativeInfinity;
        foreach (float value in values) maximum = MathF.Max(maximum, value);

        float sum = 0;
        for (int index = 0; index < values.Length; index++)
        {
            values[index] = MathF.Exp(values[index] - maximum);
            sum += values[index];
        }

        for (int index = 0; index < values.Length; index++) values[index] /= sum;
    }

    /// <summary>
    /// Rotates adjacent pairs over the whole span by position times theta to the power of minus
    /// the pair's even index over the span length.
    /// </summary>
    public static void ApplyRope(Span<float> values, int position, float theta)
    {
        int pairCount = values.Length / 2;
        Span<float> cos = pairCount <= 256 ? stackalloc float[pairCount] : new float[pairCount];
        Span<float> sin = pairCount <= 256 ? stackalloc float[pairCount] : new float[pairCount];
        for (int pair = 0; pair < pairCount; pair++)
        {
            float angle = position / MathF.Pow(theta, pair / (float)pairCount);
            cos[pair] = MathF.Cos(angle);
            sin[pair] = MathF.Sin(angle);
        }

        ApplyRopeInPlace(values, cos, sin, pairCount * 2);
    }

    /// <summary>
    /// Rotates the first ropeDimensions values as adjacent pairs; pair i uses cos[i] and sin[i].
    /// </summary>
    public static void ApplyRopeInPlace(Span<float> vector, ReadOnlySpan<float> cos, ReadOnlySpan<float> sin, int ropeDimensions)
    {
        if (ropeDimensions < 0 || ropeDimensions % 2 != 0 || ropeDimensions > vector.Length || cos.Length < ropeDimensions / 2 || sin.Length < ropeDimensions / 2)
            throw new ArgumentOutOfRangeException(nameof(ropeDimensions), "RoPE dimensions must be even and fit the vector and the cos/sin tables.");

        for (int index = 0; index < ropeDimensions; index += 2)
        {
            float first = vector[index];
            float second = vector[index + 1];
            vector[index] = first * cos[index / 2] - second * sin[index / 2];
            vector[index + 1] = first * sin[index / 2] + second * cos[index / 2];
        }
    }
}
