/*
 * Forwards RMS normalization and rotary position embedding straight to the CPU reference kernels,
 * with no checks or logic of its own.
 */
using SOLVELIA.LmRuntime.Kernels.Cpu;

namespace SOLVELIA.LmRuntime.Models.Llama;

public static class LlamaReferenceForwardPass
{
    public static void RmsNorm(
        ReadOnlySpan<float> input,
        ReadOnlySpan<float> weight,
        Span<float> output,
        float epsilon)
    {
        ReferenceCpuKernels.RmsNorm(input, weight, output, epsilon);
    }

    /// <summary>
    /// Rotates the vector in place; nothing is returned.
    /// </summary>
    public static void ApplyRope(
        Span<float> vector,
        ReadOnlySpan<float> cos,
        ReadOnlySpan<float> sin,
        int ropeDimensions)
    {
        ReferenceCpuKernels.ApplyRopeInPlace(vector, cos, sin, ropeDimensions);
    }
}
