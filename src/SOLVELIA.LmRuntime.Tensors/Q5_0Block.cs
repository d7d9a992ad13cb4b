/*
 * Holds one block: a half-precision scale, separate high-bit bytes and packed value bytes, with
 * both arrays defaulting to empty.
 */
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Tensors;

public sealed class Q5_0Block
{
    [Display(Name = "Scale")]
    public Half Scale { get; init; }

    [Display(Name = "High Bits")]
    public byte[] HighBits { get; init; } = [];

    [Display(Name = "Packed Values")]
    public byte[] PackedValues { get; init; } = [];
}
