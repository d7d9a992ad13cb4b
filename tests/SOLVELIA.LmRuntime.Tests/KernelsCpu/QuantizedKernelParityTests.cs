using SOLVELIA.LmRuntime.Kernels.Cpu;
using SOLVELIA.LmRuntime.Tensors;

namespace SOLVELIA.LmRuntime.Tests.KernelsCpu;

public class QuantizedKernelParityTests
{
    private delegate void Decode(ReadOnlySpan<byte> block, Span<float> destination);
    private delegate float Dot(ReadOnlySpan<byte> block, ReadOnlySpan<float> activations);
    private delegate void MatVec(ReadOnlySpan<byte> matrix, int rows, int columns, ReadOnlySpan<float> activations, Span<float> output);

    [Theory]
    [InlineData(GgmlTensorType.Q4_1)]
    [InlineData(GgmlTensorType.Q5_0)]
    [InlineData(GgmlTensorType.Q4_K)]
    [InlineData(GgmlTensorType.Q6_K)]
    [InlineData(GgmlTensorType.Q8_0)]
    [InlineData(GgmlTensorType.Q4_0)]
    public void FusedDotAndMatVecAgreeWithDequantizeThenDot(GgmlTensorType type)
    {
        (Decode decode, Dot dot, MatVec? matVec, int[] halfOffsets) = type switch
        {
            GgmlTensorType.Q4_1 => ((Decode)Q4_1Dequantizer.DequantizeBlock, (Dot)Fused, (MatVec?)null, new[] { 0, 2 }),
            GgmlTensorType.Q5_0 => (Q5_0Dequantizer.DequantizeBlock, Fused, null, new[] { 0 }),
            GgmlTensorType.Q4_K => (KQuantizedCpuKernels.DequantizeQ4K, Fused, KQuantizedCpuKernels.MatVecQ4_K, new[] { 0, 2 }),
            GgmlTensorType.Q6_K => (Q6_KDequantizer.DequantizeBlock, Fused, KQuantizedCpuKernels.MatVecQ6_K, new[] { 208 }),
            GgmlTensorType.Q8_0 => (QuantizedCpuKernels.DequantizeQ8_0, (b, a) => CpuKernelDispatcher.DotQ8_0(b, a, CpuKernelTier.Scalar, out _), QuantizedCpuKernels.MatVecQ8_0, new[] { 0 }),
            _ => (QuantizedCpuKernels.DequantizeQ4_0, (b, a) => CpuKernelDispatcher.DotQ4_0(b, a, CpuKernelTier.Scalar, out _), QuantizedCpuKernels.MatVecQ4_0, new[] { 0 }),
        };
        // Fused dispatches on the captured type. Q8_0 and Q4_0 use the dispatcher's scalar tier
        // instead.
        float Fused(ReadOnlySpan<byte> block, ReadOnlySpan<float> activations) => FusedQuantizedDotProduct.Dot(type, block, activations);

        // Two rows of two random blocks each, every scale a small finite half.
        QuantizedBlockTrait trait = QuantizedBlockTraits.Get(type);
        int elements = trait.BlockElementCount, bytes = trait.BlockByteCount;
        // A fixed seed keeps the blocks and activations the same on every run.
        var random = new Random(5);
        byte[] matrix = new byte[4 * bytes];
        // Random bytes could put NaN or infinity in a half scale. halfOffsets lists each type's
        // scale positions within a block (Q4_1 and Q4_K at 0 and 2, Q6_K at 208), and these are
        // overwritten next.
        random.NextBytes(matrix);
        for (int block = 0; block < 4; block++)
            foreach (int offset in halfOffsets) DequantizerTests.WriteHalf(matrix, block * bytes + offset, 0.01f + 0.02f * random.NextSingle());
        float[] activations = Enumerable.Range(0, 2 * elements).Select(_ => random.NextSingle() * 2 - 1).ToArray();

        float[] reference = new float[2], fused = new float[2], decoded = new float[elements];
        for (int block = 0; block < 4; block++)
        {
            ReadOnlySpan<byte> blockBytes = matrix.AsSpan(block * bytes, bytes);
            // Blocks 0 and 1 form row 0 and blocks 2 and 3 form row 1. Each row's second block
            // pairs with the second half of the activations, so a row spans 2 × elements columns.
            ReadOnlySpan<float> blockActivations = activations.AsSpan(block % 2 * elements, elements);
            decode(blockBytes, decoded);
            for (int i = 0; i < elements; i++) reference[block / 2] += decoded[i] * blockActivations[i];
            fused[block / 2] += dot(blockBytes, blockActivations);
        }

        Assert.True(QuantizedKernelParityRunner.CompareAgainstReference(reference, fused, 1e-3f).Passed);
        // Q4_1 and Q5_0 have no mat-vec kernel here, so only their fused dot is checked.
        if (matVec is null) return;
        float[] output = new float[2];
        // The matrix bytes are row-major with two blocks per row, matching the reference rows
        // above.
        matVec(matrix, 2, 2 * elements, activations, output);
        Assert.True(QuantizedKernelParityRunner.CompareAgainstReference(reference, output, 1e-3f).Passed);
    }
}
