namespace SOLVELIA.LmRuntime.Kernels.Cpu;

/// <summary>
/// Kernel body a caller asks the dispatcher for; Auto chooses between the scalar and portable
/// vector bodies only, and the hardware tiers must be requested by name.
/// </summary>
public enum CpuKernelTier
{
    Auto,

    Scalar,

    PortableVector,

    Avx2,

    Avx512,

    AdvSimd,
}
