namespace SOLVELIA.LmRuntime.Kernels.Cpu;

/// <summary>
/// Block sizes of the 32-element GGUF quantization formats read by the mapped weight sources:
/// Q8_0 is a half scale and 32 signed bytes, Q4_0 a half scale and 16 bytes of packed nibbles.
/// </summary>
public static class QuantizationFormatLayout
{
    public const int Q8_0BlockValueCount = 32;
    public const int Q8_0BlockByteCount = 34;
    public const int Q4_0BlockValueCount = 32;
    public const int Q4_0BlockByteCount = 18;
}
