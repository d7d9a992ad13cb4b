/*
 * Gives a narrower view of the catalog's per-type block layout: it reads the full traits and
 * copies only the type code, block element count and block byte count into a new object.
 */
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Tensors;

public sealed class QuantizedBlockTrait
{
    [Display(Name = "Ggml Type")]
    public GgmlTensorType GgmlType { get; init; }

    [Display(Name = "Block Element Count")]
    public int BlockElementCount { get; init; }

    [Display(Name = "Block Byte Count")]
    public int BlockByteCount { get; init; }
}

public static class QuantizedBlockTraits
{
    /// <summary>
    /// Delegates to TensorTypeTraitsCatalog.Get, so a type missing from the catalog throws
    /// NotSupportedException here too; each call returns a fresh instance.
    /// </summary>
    public static QuantizedBlockTrait Get(GgmlTensorType type)
    {
        TensorTypeTraits traits = TensorTypeTraitsCatalog.Get(type);

        return new QuantizedBlockTrait
        {
            GgmlType = type,
            BlockElementCount = traits.BlockElementCount,
            BlockByteCount = traits.BlockByteCount,
        };
    }
}
