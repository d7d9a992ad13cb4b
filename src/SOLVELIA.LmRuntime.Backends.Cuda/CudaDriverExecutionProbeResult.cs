/*
 * Immutable record of a CUDA driver execution probe: whether it succeeded, whether the driver
 * loaded, the device count, and the selected device's name, compute capability and memory. It also
 * holds an allocation byte count, a pattern byte, proof text, a failure reason and diagnostics,
 * each with a Display label for presentation.
 */
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Backends.Cuda;

public sealed record CudaDriverExecutionProbeResult
{
    [Display(Name = "Succeeded")]
    public bool Succeeded { get; init; }

    [Display(Name = "Driver Loaded")]
    public bool DriverLoaded { get; init; }

    [Display(Name = "Device Count")]
    public int DeviceCount { get; init; }

    [Display(Name = "Selected Device Ordinal")]
    public int SelectedDeviceOrdinal { get; init; } = -1;

    [Display(Name = "Device Name")]
    public string DeviceName { get; init; } = string.Empty;

    [Display(Name = "Compute Capability Major")]
    public int ComputeCapabilityMajor { get; init; }

    [Display(Name = "Compute Capability Minor")]
    public int ComputeCapabilityMinor { get; init; }

    [Display(Name = "Device Memory Bytes")]
    public long? DeviceMemoryBytes { get; init; }

    [Display(Name = "Allocation Byte Count")]
    public int AllocationByteCount { get; init; }

    [Display(Name = "Pattern Byte")]
    public byte PatternByte { get; init; }

    [Display(Name = "Proof")]
    public string Proof { get; init; } = string.Empty;

    [Display(Name = "Failure Reason")]
    public string FailureReason { get; init; } = string.Empty;

    [Display(Name = "Diagnostics")]
    public IReadOnlyList<string> Diagnostics { get; init; } = [];
}
