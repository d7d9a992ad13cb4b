using SOLVELIA.LmRuntime.Acceleration;
using SOLVELIA.LmRuntime.Backends.CpuManaged;

namespace SOLVELIA.LmRuntime.Tests.Acceleration;

public sealed class BackendSelectionTests
{
    [Fact]
    public async Task SelectorPicksTheManagedCpuBackendFromTheRegistry()
    {
        IRuntimeBackendRegistry registry = new RuntimeBackendRegistry().AddSolveliaCpuManagedBackend();

        // Default options select the managed CPU backend on a CPU device.
        RuntimeSelectionResult result = await new RuntimeBackendSelector(registry).SelectAsync(new RuntimeBackendOptions());

        Assert.True(result.Succeeded);
        Assert.Equal(CpuManagedRuntimeBackend.BackendId, result.SelectedBackendId);
        Assert.Equal(RuntimeBackendKind.CpuManaged, result.SelectedBackendKind);
        Assert.True(result.SelectedDevice!.IsCpu);
    }

    [Fact]
    public async Task GpuPoliciesFallBackOnlyWhenAllowed()
    {
        var selector = new RuntimeBackendSelector(new RuntimeBackendRegistry().AddSolveliaCpuManagedBackend());

        // Only the CPU backend is registered. PreferGpu falls back to it only while
        // AllowCpuFallback holds, and RequireGpu never does.
        RuntimeSelectionResult fallback = await selector.SelectAsync(new RuntimeBackendOptions { Policy = RuntimeSelectionPolicy.PreferGpu });
        RuntimeSelectionResult refused = await selector.SelectAsync(new RuntimeBackendOptions { Policy = RuntimeSelectionPolicy.PreferGpu, AllowCpuFallback = false });
        RuntimeSelectionResult required = await selector.SelectAsync(new RuntimeBackendOptions { Policy = RuntimeSelectionPolicy.RequireGpu });

        Assert.True(fallback.Succeeded && fallback.UsedCpuFallback);
        Assert.False(refused.Succeeded);
        Assert.False(required.Succeeded);
        // A failed selection must say why.
        Assert.NotEmpty(required.FailureReason);
    }

    [Fact]
    public void RegistryRefusesASecondBackendWithTheSameId()
    {
        var registry = new RuntimeBackendRegistry();
        registry.AddSolveliaCpuManagedBackend();

        // Ids are unique in a registry, so a duplicate registration throws.
        Assert.Throws<InvalidOperationException>(() => registry.AddSolveliaCpuManagedBackend());
        // Lookup ignores case, and the first registration is still present after the refused
        // duplicate.
        Assert.NotNull(registry.FindById(CpuManagedRuntimeBackend.BackendId.ToUpperInvariant()));
    }
}
