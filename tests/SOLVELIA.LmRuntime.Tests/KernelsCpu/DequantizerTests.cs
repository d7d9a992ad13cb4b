using System.Buffers.Binary;
using SOLVELIA.LmRuntime.Kernels.Cpu;

namespace SOLVELIA.LmRuntime.Tests.KernelsCpu;

public class DequantizerTests
{
    [Fact]
    public void Q4_1AddsTheMinimumToEachScaledNibble()
    {
        byte[] block = new byte[20];
        WriteHalf(block, 0, 0.5f);
        WriteHalf(block, 2, -2f);
        // The low nibble 3 gives values[0] = 3 × 0.5 − 2 = −0.5. The high nibble 15 goes to
        // values[16] = 15 × 0.5 − 2 = 5.5. Zero nibbles give the minimum, −2.
        block[4] = 0xF3;
        float[] values = new float[32];

        Q4_1Dequantizer.DequantizeBlock(block, values);

        Assert.Equal(-0.5f, values[0]);
        Assert.Equal(5.5f, values[16]);
        Assert.Equal(-2f, values[1]);
    }

    [Fact]
    public void Q5_0CentresTheFiveBitValueOnSixteen()
    {
        byte[] block = new byte[22];
        WriteHalf(block, 0, 0.25f);
        BinaryPrimitives.WriteUInt32LittleEndian(block.AsSpan(2), (1u << 0) | (1u << 17));
        block[6] = 0x01;
        // Element 17 takes nibble 15 plus its high bit: (15 + 16 − 16) × 0.25 = 3.75. Element 1
        // has neither: (0 − 16) × 0.25 = −4.
        block[7] = 0xF0;
        float[] values = new float[32];

        Q5_0Dequantizer.DequantizeBlock(block, values);

        Assert.Equal(0.25f, values[0]);
        Assert.Equal(-4f, values[1]);
        Assert.Equal(-4f, values[16]);
        Assert.Equal(3.75f, values[17]);
    }

    [Fact]
    public void Q6_KJoinsLowAndHighBitsUnderSignedSixteenElementScales()
    {
        byte[] block = new byte[210];
        block[0] = 0x21;
        // Element 0 is nibble 1 with high bits 01, giving 17 − 32 = −15, then × scale 2 × 0.5 =
        // −15. Element 32 gets high bits 10: 32 − 32 = 0. Element 64 is ql[0]'s high nibble: (2 −
        // 32) × (−1) × 0.5 = 15.
        block[128] = 0b0000_1001;
        // The second 128 elements start at ql 64, qh 32 and scale 8, so element 144 is (15 − 32) ×
        // 3 × 0.5 = −25.5.
        block[64 + 16] = 0x0F;
        block[192 + 0] = 2;
        block[192 + 2] = 5;
        block[192 + 4] = unchecked((byte)(sbyte)-1);
        block[192 + 9] = 3;
        WriteHalf(block, 208, 0.5f);
        float[] values = new float[256];

        Q6_KDequantizer.DequantizeBlock(block, values);

        Assert.Equal(-15f, values[0]);
        Assert.Equal(0f, values[32]);
        Assert.Equal(15f, values[64]);
        Assert.Equal(-25.5f, values[128 + 16]);
    }

    internal static void WriteHalf(byte[] block, int offset, float value) =>
        BinaryPrimitives.WriteUInt16LittleEndian(block.AsSpan(offset), BitConverter.HalfToUInt16Bits((Half)value));
}
