/*
 * Holds one block: half-precision scale and sum fields, plus a value byte array that defaults to
 * empty.
 */
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Tensors;

public sealed class Q8_1Block
{
    [Display(Name = "Scale")]
    public Half Scale { get; init; }

    [Display(Name = "Sum")]
    public Half Sum { get; init; }

    [Display(Name = "Values")]
    public byte[] Values { get; init; } = [];
}
