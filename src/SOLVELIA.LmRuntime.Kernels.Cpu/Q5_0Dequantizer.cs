/*
 * Decodes one 32-element Q5_0 block: a half scale read in host byte order, four bytes holding one
 * high bit per element, and 16 bytes of packed low nibbles.
 */
using System;
using System.Runtime.InteropServices;

namespace SOLVELIA.LmRuntime.Kernels.Cpu;

public static class Q5_0Dequantizer
{
    public static void DequantizeBlock(
        ReadOnlySpan<byte> source,
        Span<float> destination)
    {
        if (source.Length < 22)
        {
            throw new ArgumentException(
                "Q5_0 block requires at least 22 bytes.",
                nameof(source));
        }

        if (destination.Length < 32)
        {
            throw new ArgumentException(
                "Destination requires at least 32 elements.",
                nameof(destination));
        }

        float scale = (float)MemoryMarshal.Read<Half>(source[..2]);
        ReadOnlySpan<byte> highBits = source.Slice(2, 4);
        ReadOnlySpan<byte> packedValues = source.Slice(6, 16);

        // Element i takes its nibble from byte i for i < 16 (low nibble) or from byte i − 16 (high
        // nibble). Its fifth bit is bit i % 8 of high-bit byte i / 8, so for i = 19 that is the
        // top nibble of byte 3 and bit 3 of high-bit byte 2.
        for (int index = 0; index < 32; index++)
        {
            int nibble;

            if (index < 16)
            {
                nibble = packedValues[index] & 0x0f;
            }
            else
            {
                nibble = packedValues[index - 16] >> 4;
            }

            int highBit = (highBits[index / 8] >> (index % 8)) & 0x01;
            // Five-bit values 0 to 31 are centred by subtracting 16, so the decoded range is -16
            // to 15 times the scale.
            int quantized = (nibble | (highBit << 4)) - 16;

            destination[index] = quantized * scale;
        }
    }
}
