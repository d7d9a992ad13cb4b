/*
 * Registers a new CUDA backend on a runtime backend registry after rejecting a null registry, and
 * returns that same registry so calls can be chained.
 */
using SOLVELIA.LmRuntime.Acceleration;

namespace SOLVELIA.LmRuntime.Backends.Cuda;

public static class RuntimeBackendRegistryExtensions
{
    public static IRuntimeBackendRegistry AddSolveliaCudaBackend(this IRuntimeBackendRegistry registry)
    {
        ArgumentNullException.ThrowIfNull(registry);

        registry.Register(new CudaRuntimeBackend());
        return registry;
    }
}
