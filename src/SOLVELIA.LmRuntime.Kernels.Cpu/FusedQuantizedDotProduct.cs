/*
 * Computes the dot product of one quantized block with activations, choosing the decoder by GGML
 * tensor type. Q4_K and Q6_K go straight to the fused kernels in KQuantizedCpuKernels. Q4_1 and
 * Q5_0 are first decoded into a stack buffer and then summed with a scalar loop, and any other
 * type throws NotSupportedException.
 */
using System;
using SOLVELIA.LmRuntime.Tensors;

namespace SOLVELIA.LmRuntime.Kernels.Cpu;

public static class FusedQuantizedDotProduct
{
    public static float Dot(
        GgmlTensorType type,
        ReadOnlySpan<byte> block,
        ReadOnlySpan<float> activations)
    {
        if (type == GgmlTensorType.Q4_K)
        {
            return KQuantizedCpuKernels.DotQ4K(block, activations);
        }

        if (type == GgmlTensorType.Q6_K)
        {
            return KQuantizedCpuKernels.DotQ6K(block, activations);
        }

        // The activation length check runs before the type switch, so an unsupported type with too
        // few activations throws ArgumentException rather than NotSupportedException.
        int blockLength = QuantizedBlockTraits.Get(type).BlockElementCount;

        if (activations.Length < blockLength)
        {
            throw new ArgumentException(
                $"The activation vector requires at least {blockLength} values.",
                nameof(activations));
        }

        Span<float> destination = stackalloc float[256];

        Span<float> decoded = destination[..blockLength];

        switch (type)
        {
            case GgmlTensorType.Q4_1:
                Q4_1Dequantizer.DequantizeBlock(block, decoded);
                break;

            case GgmlTensorType.Q5_0:
                Q5_0Dequantizer.DequantizeBlock(block, decoded);
                break;

            default:
                throw new NotSupportedException(
                    $"Fused scalar dot product is not implemented for tensor type {type}.");
        }

        float sum = 0;

        for (int i = 0; i < blockLength; i++)
        {
            sum += decoded[i] * activations[i];
        }

        return sum;
    }
}
