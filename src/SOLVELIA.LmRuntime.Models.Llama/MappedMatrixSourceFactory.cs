/*
 * Chooses the matrix adapter for a mapped tensor by its GGML storage type, covering the same seven
 * types LlamaWeightSourceValidator accepts for matrices. The F32, Q8_0 and Q4_0 adapters validate
 * the view again in their own constructors. Any other type throws NotSupportedException naming the
 * tensor.
 */
using SOLVELIA.LmRuntime.Gguf;
using SOLVELIA.LmRuntime.Tensors;

namespace SOLVELIA.LmRuntime.Models.Llama;

/// <summary>Creates the appropriate mapped matrix source for a validated storage type.</summary>
public static class MappedMatrixSourceFactory
{
    /// <summary>Creates a matrix source while retaining mapped storage where supported.</summary>
    public static IReadOnlyMatrixSource Create(MappedTensorView view)
    {
        ArgumentNullException.ThrowIfNull(view);
        // The choice is made from the descriptor's GgmlType, not from view.DataType.
        return view.Descriptor.GgmlType switch
        {
            GgmlTensorType.F32 => new MappedFloat32MatrixSource(view),
            GgmlTensorType.F16 => new MappedFloat16MatrixSource(view),
            GgmlTensorType.BF16 => new MappedBFloat16MatrixSource(view),
            GgmlTensorType.Q8_0 => new MappedQ8_0MatrixSource(view),
            GgmlTensorType.Q4_0 => new MappedQ4_0MatrixSource(view),
            GgmlTensorType.Q4_K => new MappedQ4_KMatrixSource(view),
            GgmlTensorType.Q6_K => new MappedQ6_KMatrixSource(view),
            _ => throw new NotSupportedException($"Tensor '{view.Descriptor.Name}' uses unsupported direct reference storage {view.Descriptor.GgmlType}.")
        };
    }
}
