/*
 * SIMD float kernels for a dot product and for RMS normalization. Each one handles the bulk of the
 * data with System.Numerics vectors of the hardware width and finishes the remaining tail with a
 * scalar loop. RmsNorm reuses Dot to get its sum of squares.
 */
using System.Numerics;

namespace SOLVELIA.LmRuntime.Tensors;

public static class VectorMath
{
    public static float Dot(ReadOnlySpan<float> left, ReadOnlySpan<float> right)
    {
        if (left.Length != right.Length)
        {
            throw new ArgumentException("Input spans must have the same length.", nameof(right));
        }

        int i = 0;
        Vector<float> vectorSum = Vector<float>.Zero;
        int vectorWidth = Vector<float>.Count;
        // This is the largest multiple of the vector width that doesn't pass the end: length 19
        // with width 8 gives 16, leaving 3 elements for the scalar loop.
        int vectorLimit = left.Length - left.Length % vectorWidth;

        while (i < vectorLimit)
        {
            var l = new Vector<float>(left.Slice(i, vectorWidth));
            var r = new Vector<float>(right.Slice(i, vectorWidth));
            vectorSum += l * r;
            i += vectorWidth;
        }

        // The lanes are folded once after the loop, and because this addition order differs from a
        // plain sequential loop, results can differ slightly in the last bits.
        float sum = Vector.Sum(vectorSum);
        for (; i < left.Length; i++)
        {
            sum += left[i] * right[i];
        }

        return sum;
    }

    public static void RmsNorm(
        ReadOnlySpan<float> input,
        ReadOnlySpan<float> weight,
        Span<float> output,
        float epsilon = 1e-5f)
    {
        if (input.Length != weight.Length)
        {
            throw new ArgumentException("Input and weight spans must have the same length.", nameof(weight));
        }

        // Output may be longer than input; only the first input.Length entries are written.
        if (output.Length < input.Length)
        {
            throw new ArgumentException("Output span is too small.", nameof(output));
        }

        if (input.Length == 0)
        {
            return;
        }

        float sumSquares = Dot(input, input);
        float mean = sumSquares / input.Length;
        // Epsilon keeps the root away from zero, so an all-zero input gets scale 1/sqrt(epsilon)
        // instead of infinity.
        float scale = 1f / MathF.Sqrt(mean + epsilon);

        int i = 0;
        int vectorWidth = Vector<float>.Count;
        int vectorLimit = input.Length - input.Length % vectorWidth;
        var scaleVector = new Vector<float>(scale);
        while (i < vectorLimit)
        {
            var x = new Vector<float>(input.Slice(i, vectorWidth));
            var w = new Vector<float>(weight.Slice(i, vectorWidth));
            (x * scaleVector * w).CopyTo(output.Slice(i, vectorWidth));
            i += vectorWidth;
        }

        for (; i < input.Length; i++)
        {
            output[i] = input[i] * scale * weight[i];
        }
    }
}
