/*
 * Holds one block: a half-precision scale and minimum, plus high-bit bytes and packed value bytes;
 * both arrays default to empty rather than null.
 */
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Tensors;

public sealed class Q5_1Block
{
    [Display(Name = "Scale")]
    public Half Scale { get; init; }

    [Display(Name = "Minimum")]
    public Half Minimum { get; init; }

    [Display(Name = "High Bits")]
    public byte[] HighBits { get; init; } = [];

    [Display(Name = "Packed Values")]
    public byte[] PackedValues { get; init; } = [];
}
