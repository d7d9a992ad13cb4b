/*
 * Holds one block: a half-precision scale and minimum, plus packed value bytes that default to an
 * empty array.
 */
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Tensors;

public sealed class Q4_1Block
{
    [Display(Name = "Scale")]
    public Half Scale { get; init; }

    [Display(Name = "Minimum")]
    public Half Minimum { get; init; }

    [Display(Name = "Packed Values")]
    public byte[] PackedValues { get; init; } = [];
}
