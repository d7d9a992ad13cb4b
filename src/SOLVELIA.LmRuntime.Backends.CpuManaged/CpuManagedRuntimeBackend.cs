namespace SOLVELIA.LmRuntime.Backends.CpuManaged;

using System.ComponentModel.DataAnnotations;
using System.Runtime.InteropServices;
using SOLVELIA.LmRuntime.Acceleration;

/// <summary>Managed .NET CPU backend available without GPU hardware or native GPU assets.</summary>
public sealed class CpuManagedRuntimeBackend : IRuntimeBackend
{
    public const string BackendId = "solvelia.lmruntime.cpu-managed";

    public CpuManagedRuntimeBackend()
    {
        // Capabilities are built once per instance and the same object is returned by every probe,
        // so changes made through a probe result are visible to later probes.
        this.Capabilities = new RuntimeBackendCapabilities
        {
            UsesGpuAcceleration = false,
            UsesNativeInference = false,
            SupportsCpuOnlyExecution = true,
            SupportsGpuExecution = false,
            SupportsGguf = true,
            SupportsLlama = true,
            SupportsStreaming = true,
            SupportsDeviceSelection = false,
            SupportsMemoryQuery = false,
            BackendApiName = ".NET managed CPU",
            NativeAssetState = "not-required"
        };
        // The identifier of the running process is recorded, so the capability list names the
        // platform the backend was constructed on rather than a fixed set.
        this.Capabilities.RuntimeIdentifiers.Add(RuntimeInformation.RuntimeIdentifier);
        this.Capabilities.Diagnostics.Add("Managed .NET backend is available for systems without GPUs and requires no native assets.");
    }

    [Display(Name = "Backend ID")]
    public string Id { get { return BackendId; } }

    [Display(Name = "Backend Kind")]
    public RuntimeBackendKind Kind { get { return RuntimeBackendKind.CpuManaged; } }

    [Display(Name = "Display Name")]
    public string DisplayName { get { return "SOLVELIA managed CPU backend"; } }

    [Display(Name = "Capabilities")]
    public RuntimeBackendCapabilities Capabilities { get; }

    public ValueTask<RuntimeBackendProbeResult> ProbeAsync(RuntimeBackendOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);

        cancellationToken.ThrowIfCancellationRequested();
        // Completes synchronously: availability is always true because managed execution needs no
        // hardware or native assets, so probing only validates arguments and honours cancellation
        // before returning.
        return ValueTask.FromResult(new RuntimeBackendProbeResult
        {
            BackendId = this.Id,
            BackendKind = this.Kind,
            IsAvailable = true,
            Capabilities = this.Capabilities,
            Devices =
            {
                new RuntimeDeviceDescriptor
                {
                    // Each device repeats the backend id and kind so a descriptor stays
                    // attributable once devices from several backends are merged.
                    BackendId = this.Id,
                    BackendKind = this.Kind,
                    DeviceId = "cpu:managed:default",
                    DisplayName = "Managed CPU",
                    Vendor = ".NET",
                    BackendApiName = this.Capabilities.BackendApiName,
                    RuntimeIdentifier = RuntimeInformation.RuntimeIdentifier,
                    IsCpu = true,
                    IsGpu = false,
                    ComputeCapability = "managed"
                }
            },
            Diagnostics = { "Compatibility required for systems without GPUs selected; no native GPU asset package is required for this result." }
        });
    }
}

public static class RuntimeBackendRegistryExtensions
{
    public static IRuntimeBackendRegistry AddSolveliaCpuManagedBackend(this IRuntimeBackendRegistry registry)
    {
        ArgumentNullException.ThrowIfNull(registry);
        // Every call registers a new instance.
        registry.Register(new CpuManagedRuntimeBackend());
        // Returning the registry allows chained registration calls.
        return registry;
    }
}
