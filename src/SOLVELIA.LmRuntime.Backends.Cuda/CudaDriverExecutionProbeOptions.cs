using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Backends.Cuda;

/// <summary>
/// Carries selection and memory proof settings for the CUDA driver execution probe.
/// </summary>
public sealed record CudaDriverExecutionProbeOptions
{
    /// <summary>
    /// Gets the optional device name substring used by the Tesla K80 host proof.
    /// </summary>
    [Display(Name = "Required Device Name Contains")]
    public string RequiredDeviceNameContains { get; init; } = string.Empty;

    /// <summary>
    /// Gets the minimum compute capability major version.
    /// </summary>
    [Display(Name = "Minimum Compute Capability Major")]
    public int MinimumComputeCapabilityMajor { get; init; }

    /// <summary>
    /// Gets the minimum compute capability minor version for the selected major version.
    /// </summary>
    [Display(Name = "Minimum Compute Capability Minor")]
    public int MinimumComputeCapabilityMinor { get; init; }

    /// <summary>
    /// Gets the requested device allocation byte count before bounded normalization.
    /// </summary>
    [Display(Name = "Allocation Byte Count")]
    public int AllocationByteCount { get; init; } = 16;

    /// <summary>
    /// Gets the bounded device allocation byte count actually used by the memory round trip.
    /// </summary>
    [Display(Name = "Normalized Allocation Byte Count")]
    public int NormalizedAllocationByteCount => Math.Clamp(AllocationByteCount, 1, 4096);

    /// <summary>
    /// Gets the byte pattern written to the selected device allocation.
    /// </summary>
    [Display(Name = "Pattern Byte")]
    public byte PatternByte { get; init; } = 0x5A;

    /// <summary>
    /// Creates options for the required Tesla K80 host-device proof.
    /// </summary>
    /// <returns>The options used for the K80 proof.</returns>
    public static CudaDriverExecutionProbeOptions RequiredForTeslaK80()
    {
        // Chooses the first device whose name contains "K80" and whose capability is at least 3.7.
        // It uses a 32-byte round trip with the pattern 0xA5.
        return new CudaDriverExecutionProbeOptions
        {
            RequiredDeviceNameContains = "K80",
            MinimumComputeCapabilityMajor = 3,
            MinimumComputeCapabilityMinor = 7,
            AllocationByteCount = 32,
            PatternByte = 0xA5
        };
    }
}
