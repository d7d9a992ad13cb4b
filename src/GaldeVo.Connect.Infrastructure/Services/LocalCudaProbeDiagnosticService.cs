using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using SOLVELIA.LmRuntime.Backends.Cuda;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Runs the CUDA driver probe of the SOLVELIA CUDA backend on this machine and reports it as
/// diagnostic evidence only; without an NVIDIA driver the probe reports the driver as not loaded.
/// </summary>
public sealed class LocalCudaProbeDiagnosticService : ILocalCudaProbeDiagnosticService
{
    private const string FindingPrefix = "CUDA probe diagnostic";

    public Task<LocalCudaProbeDiagnosticEvidence> CreateEvidenceAsync(CancellationToken cancellationToken = default) =>
        Task.Run(() => Probe(new CudaDriverExecutionProbeOptions()), cancellationToken);

    /// <summary>Targets a Tesla K80 (compute capability 3.7 or later).</summary>
    public Task<LocalCudaProbeDiagnosticEvidence> CreateTeslaK80EvidenceAsync(CancellationToken cancellationToken = default) =>
        Task.Run(() => Probe(CudaDriverExecutionProbeOptions.RequiredForTeslaK80()), cancellationToken);

    private static LocalCudaProbeDiagnosticEvidence Probe(CudaDriverExecutionProbeOptions options)
    {
        var result = CudaDriverExecutionProbe.Execute(options);
        return LocalCudaProbeDiagnosticEvidence.Create(
            probeResultPresent: true,
            result.Succeeded,
            result.DriverLoaded,
            result.DeviceCount,
            result.SelectedDeviceOrdinal,
            result.DeviceName,
            result.ComputeCapabilityMajor,
            result.ComputeCapabilityMinor,
            result.DeviceMemoryBytes,
            result.AllocationByteCount,
            result.Proof,
            result.FailureReason,
            result.Diagnostics,
            FindingPrefix,
            options.RequiredDeviceNameContains,
            options.MinimumComputeCapabilityMajor,
            options.MinimumComputeCapabilityMinor);
    }
}
