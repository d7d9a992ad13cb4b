using SOLVELIA.LmRuntime.Acceleration;
using SOLVELIA.LmRuntime.Backends.CpuManaged;
using SOLVELIA.LmRuntime.Backends.Cuda;

namespace SOLVELIA.LmRuntime.Tests.Cuda;

public class CudaBackendTests
{
    [Fact]
    public async Task WithoutCudaDriverProbeFailsAndSelectorFallsBackToCpu()
    {
        // This assumes a machine without a CUDA driver. The probe then reports the missing library
        // as a DllNotFoundException instead of throwing.
        var probe = CudaDriverExecutionProbe.Execute(CudaDriverExecutionProbeOptions.RequiredForTeslaK80());
        Assert.False(probe.Succeeded);
        Assert.False(probe.DriverLoaded);
        Assert.Equal(nameof(DllNotFoundException), probe.FailureReason);
        Assert.Contains("CUDA driver library was not found on this system.", probe.Diagnostics);

        // CUDA is registered before CPU, so the selector must probe CUDA, find it unavailable, and
        // fall back.
        var registry = new RuntimeBackendRegistry().AddSolveliaCudaBackend().AddSolveliaCpuManagedBackend();
        var options = new RuntimeBackendOptions { Policy = RuntimeSelectionPolicy.PreferGpu };
        var cuda = await registry.FindById(CudaRuntimeBackend.BackendId)!.ProbeAsync(options);
        Assert.False(cuda.IsAvailable);
        Assert.Equal(RuntimeBackendKind.Accelerated, cuda.BackendKind);
        // Both native generation lanes are reported as not ready.
        Assert.Equal(2, cuda.Capabilities.NativeGenerationPackageLanes.Count(lane => !lane.IsPackageLaneReady));

        var selection = await new RuntimeBackendSelector(registry).SelectAsync(options);
        Assert.True(selection.Succeeded);
        Assert.True(selection.UsedCpuFallback);
        Assert.Equal(CpuManagedRuntimeBackend.BackendId, selection.SelectedBackendId);

        // The same options are mutated so that only the fallback permission changes. The refusal
        // must then include CUDA's own diagnostic line, prefixed with its id.
        options.AllowCpuFallback = false;
        var refused = await new RuntimeBackendSelector(registry).SelectAsync(options);
        Assert.False(refused.Succeeded);
        Assert.Contains(refused.Diagnostics, line => line.StartsWith(CudaRuntimeBackend.BackendId + ": ", StringComparison.Ordinal));
    }
}
