using System;

namespace SOLVELIA.LmRuntime.Kernels.Cpu;

public static class Q6_KDequantizer
{
    /// <summary>
    /// Delegates to the shared Q6_K kernel, which requires exactly 210 bytes and at least 256
    /// destination elements.
    /// </summary>
    public static void DequantizeBlock(
        ReadOnlySpan<byte> source,
        Span<float> destination)
    {
        // GGUF Q6_K is a 256-element block: 128 low-nibble bytes,
        // 64 high-bit bytes, 16 signed eight-bit scales, and a half-precision super-scale.
        KQuantizedCpuKernels.DequantizeQ6K(source, destination);
    }
}
