/*
 * Decodes one 32-element Q4_1 block: a half scale, a half minimum, then 16 bytes of four-bit
 * values, with each output being value·scale + minimum.
 */
using System;
using System.Runtime.InteropServices;

namespace SOLVELIA.LmRuntime.Kernels.Cpu;

public static class Q4_1Dequantizer
{
    public static void DequantizeBlock(
        ReadOnlySpan<byte> source,
        Span<float> destination)
    {
        if (source.Length < 20)
        {
            throw new ArgumentException(
                "Q4_1 block requires at least 20 bytes.",
                nameof(source));
        }

        if (destination.Length < 32)
        {
            throw new ArgumentException(
                "Destination requires at least 32 elements.",
                nameof(destination));
        }

        // MemoryMarshal.Read reads the halves in host byte order, and only the first 20 bytes of a
        // longer source are used.
        float scale = (float)MemoryMarshal.Read<Half>(source[..2]);
        float minimum = (float)MemoryMarshal.Read<Half>(source.Slice(2, 2));

        for (int index = 0; index < 16; index++)
        {
            byte packed = source[4 + index];

            // Low nibbles fill outputs 0–15 and high nibbles fill 16–31. With scale 0.5, minimum
            // −4 and byte 0x92, output 0 is 2·0.5 − 4 = −3 and output 16 is 9·0.5 − 4 = 0.5.
            int lowNibble = packed & 0x0f;
            int highNibble = packed >> 4;
            destination[index] = lowNibble * scale + minimum;
            destination[index + 16] = highNibble * scale + minimum;
        }
    }
}
