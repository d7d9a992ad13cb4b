using SOLVELIA.LmRuntime.Tensors;

namespace SOLVELIA.LmRuntime.Tests.Tensors;

public sealed class TensorLayoutTests
{
    [Fact]
    public void QuantizedShapeRoundTripsThroughItsBlockLayout()
    {
        var dimensions = new long[] { 64, 4 };
        TensorShape shape = TensorShape.From(dimensions);
        // Changing the source array afterwards must not change the shape, which keeps 64 × 4 = 256
        // elements.
        dimensions[0] = 1;

        QuantizedBlockTrait block = QuantizedBlockTraits.Get(GgmlTensorType.Q4_1);
        ulong bytes = TensorTypeTraitsCatalog.ComputeByteLength(GgmlTensorType.Q4_1, (ulong)shape.ElementCount);

        Assert.Equal(256, shape.ElementCount);
        Assert.Equal((32, 20), (block.BlockElementCount, block.BlockByteCount));
        // 256 elements / 32 per block = 8 blocks of 20 bytes.
        Assert.Equal(8UL * 20UL, bytes);
        Assert.Equal(shape.ElementCount, (long)(bytes / (ulong)block.BlockByteCount) * block.BlockElementCount);
        Assert.False(TensorTypeTraitsCatalog.Get(GgmlTensorType.F32).IsQuantized);
    }

    [Fact]
    public void LayoutRefusesPartialBlocksUnknownTypesAndEmptyDimensions()
    {
        // 100 is not a multiple of Q6_K's 256-element block.
        Assert.Throws<ArgumentOutOfRangeException>(() => TensorTypeTraitsCatalog.ComputeByteLength(GgmlTensorType.Q6_K, 100));
        Assert.Throws<NotSupportedException>(() => QuantizedBlockTraits.Get(GgmlTensorType.Q8_K));
        Assert.Throws<ArgumentOutOfRangeException>(() => TensorShape.From(4, 0));
        // A default shape has no elements, while From refuses a zero dimension.
        Assert.Equal(0, new TensorShape().ElementCount);
    }
}
