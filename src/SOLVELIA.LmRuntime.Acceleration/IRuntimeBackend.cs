/*
 * Defines a pluggable execution backend: a stable ID, a kind, a display label and a capability
 * set, plus an asynchronous probe that checks the backend against the given options and returns a
 * probe result.
 */
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Acceleration;

public interface IRuntimeBackend
{
    [Display(Name = "Backend ID")]
    string Id { get; }

    [Display(Name = "Backend Kind")]
    RuntimeBackendKind Kind { get; }

    [Display(Name = "Display Name")]
    string DisplayName { get; }

    [Display(Name = "Capabilities")]
    RuntimeBackendCapabilities Capabilities { get; }

    System.Threading.Tasks.ValueTask<RuntimeBackendProbeResult> ProbeAsync(
        RuntimeBackendOptions options,
        System.Threading.CancellationToken cancellationToken = default);
}
