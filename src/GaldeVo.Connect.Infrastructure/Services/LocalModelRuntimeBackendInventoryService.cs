using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using SOLVELIA.LmRuntime.Acceleration;
using SOLVELIA.LmRuntime.Backends.CpuManaged;
using SOLVELIA.LmRuntime.Backends.Cuda;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Probes the SOLVELIA runtime backends this app ships (managed CPU and CUDA) and lists each with
/// its devices; a backend is selectable for generation only when it is available and, when it
/// needs native inference assets, an accepted package lane backs it.
/// </summary>
public sealed class LocalModelRuntimeBackendInventoryService : ILocalModelRuntimeBackendInventoryService
{
    public async Task<LocalModelRuntimeBackendInventory> LoadInventoryAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default)
    {
        // A fresh registry is built on every call, so each load probes every backend again.
        var registry = new RuntimeBackendRegistry().AddSolveliaCpuManagedBackend().AddSolveliaCudaBackend();
        var items = new List<LocalModelRuntimeBackendInventoryItem>();
        foreach (var backend in registry.GetBackends())
        {
            var probe = await backend.ProbeAsync(new RuntimeBackendOptions(), cancellationToken).ConfigureAwait(false);
            var capabilities = backend.Capabilities;
            // Only the CUDA backend gets native asset package lanes. The managed CPU backend gets
            // none, so its allowance rests on availability and on whether it uses native
            // inference.
            var lanes = backend.Id == CudaRuntimeBackend.BackendId
                ? LocalModelRuntimeNativeAssetPackageLane.CreateWindowsCudaLanes()
                : [];
            // The allowance is computed once per backend, and every device below copies its
            // SelectionAllowed. A device is never allowed on its own when its backend is not.
            var allowance = LocalModelRuntimeBackendSelectionAllowance.Create(backend.Id, probe.IsAvailable, capabilities.UsesNativeInference, lanes);
            // Findings list probe diagnostics before allowance findings. Ordinal de-duplication
            // keeps the first occurrence, so that order survives.
            items.Add(new LocalModelRuntimeBackendInventoryItem
            {
                BackendId = backend.Id,
                BackendKind = backend.Kind.ToString(),
                DisplayName = backend.DisplayName,
                BackendApiName = capabilities.BackendApiName,
                SelectionAllowed = allowance.SelectionAllowed,
                SelectionRequiresAcceptedPackageLaneReadiness = allowance.RequiresAcceptedPackageLaneReadiness,
                SelectionNativeAssetPackageLaneCount = allowance.NativeAssetPackageLaneCount,
                SelectionPackageLaneReadinessAcceptedNativeAssetPackageLaneCount = allowance.PackageLaneReadinessAcceptedNativeAssetPackageLaneCount,
                BackendAvailable = probe.IsAvailable,
                SupportsCpuOnlyExecution = capabilities.SupportsCpuOnlyExecution,
                SupportsGpuExecution = capabilities.SupportsGpuExecution,
                SupportsDeviceSelection = capabilities.SupportsDeviceSelection,
                UsesNativeInference = capabilities.UsesNativeInference,
                NativeAssetState = capabilities.NativeAssetState,
                NativeAssetPackageLanes = lanes,
                Devices = probe.Devices.Select(device => new LocalModelRuntimeDeviceInventoryItem
                {
                    BackendId = device.BackendId,
                    DeviceId = device.DeviceId,
                    DisplayName = device.DisplayName,
                    Vendor = device.Vendor,
                    BackendApiName = device.BackendApiName,
                    RuntimeIdentifier = device.RuntimeIdentifier,
                    SelectionAllowed = allowance.SelectionAllowed,
                    IsCpu = device.IsCpu,
                    IsGpu = device.IsGpu,
                    ComputeCapability = device.ComputeCapability,
                    MemoryBytes = device.MemoryBytes,
                    Findings = device.Diagnostics
                }).ToList(),
                Findings = probe.Diagnostics.Concat(allowance.Findings).Distinct(StringComparer.Ordinal).ToList()
            });
        }

        // The caller supplies the timestamp, so one inventory can be dated the same as the report
        // it belongs to.
        return new LocalModelRuntimeBackendInventory { GeneratedUtc = generatedUtc, Backends = items };
    }
}
