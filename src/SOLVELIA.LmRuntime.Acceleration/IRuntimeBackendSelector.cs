/*
 * Contract for choosing a backend asynchronously from options, yielding a success or failure
 * result.
 */
namespace SOLVELIA.LmRuntime.Acceleration;

public interface IRuntimeBackendSelector
{
    System.Threading.Tasks.ValueTask<RuntimeSelectionResult> SelectAsync(
        RuntimeBackendOptions options,
        System.Threading.CancellationToken cancellationToken = default);
}
