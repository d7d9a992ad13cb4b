/*
 * Describes a tensor's dimensions and derives its element count as the product of those
 * dimensions.
 */
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Tensors;

public sealed class TensorShape
{
    [Display(Name = "Dimensions")]
    public IReadOnlyList<long> Dimensions { get; init; } = [];

    [Display(Name = "Element Count")]
    public long ElementCount
    {
        get
        {
            // An empty shape reports zero elements, not the empty product of one.
            if (Dimensions.Count == 0)
            {
                return 0;
            }

            long elementCount = 1;
            foreach (long dimension in Dimensions)
            {
                // checked makes an overflowing product throw OverflowException; dimensions 4 and 8
                // give 32.
                elementCount = checked(elementCount * dimension);
            }

            return elementCount;
        }
    }

    public static TensorShape From(params long[] dimensions)
    {
        ArgumentNullException.ThrowIfNull(dimensions);

        // Zero or negative sizes are rejected, but an empty array passes this check and yields a
        // zero-element shape.
        if (dimensions.Any(dimension => dimension <= 0))
        {
            throw new ArgumentOutOfRangeException(
                nameof(dimensions),
                "All tensor dimensions must be positive.");
        }

        // ToArray copies the input, so later changes to the caller's array don't alter the shape.
        return new TensorShape
        {
            Dimensions = dimensions.ToArray(),
        };
    }
}
