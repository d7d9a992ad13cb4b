/*
 * Picks one runtime backend for a set of options. It first probes every registered backend, then
 * applies the options' selection policy to the probe results. SelectAsync runs ProbeAllAsync,
 * which awaits each backend's probe in registry order, and then hands off to one of six policy
 * methods. Each policy method uses the FirstAvailable helpers, so registry order breaks ties. A
 * chosen probe becomes a result through Success, which also resolves a device through
 * SelectDevice. When nothing qualifies, Failure builds the result and gathers every probe's
 * diagnostics.
 */
using System.Collections.Generic;
using System.Linq;

namespace SOLVELIA.LmRuntime.Acceleration;

public sealed class RuntimeBackendSelector : IRuntimeBackendSelector
{
    /// <summary>
    /// Queried again through GetBackends on every selection; no backend list or probe result is
    /// cached here.
    /// </summary>
    private readonly IRuntimeBackendRegistry registry;

    public RuntimeBackendSelector(IRuntimeBackendRegistry registry)
    {
        this.registry = registry ?? throw new System.ArgumentNullException(nameof(registry));
    }

    public async System.Threading.Tasks.ValueTask<RuntimeSelectionResult> SelectAsync(
        RuntimeBackendOptions options,
        System.Threading.CancellationToken cancellationToken = default)
    {
        // A null options is rejected before any backend is probed, since every probe receives it.
        System.ArgumentNullException.ThrowIfNull(options);

        // Every registered backend is probed whatever the policy; this full list is what Failure
        // later copies diagnostics from.
        IReadOnlyList<RuntimeBackendProbeResult> probes = await ProbeAllAsync(options, cancellationToken).ConfigureAwait(false);

        // An enum value outside the six named policies, such as a cast integer, falls to the
        // default arm and yields a failed result rather than an exception.
        return options.Policy switch
        {
            RuntimeSelectionPolicy.RequireCpu => SelectRequiredCpu(options, probes),
            RuntimeSelectionPolicy.PreferCpu => SelectPreferredCpu(options, probes),
            RuntimeSelectionPolicy.PreferGpu => SelectPreferredGpu(options, probes),
            RuntimeSelectionPolicy.RequireGpu => SelectRequiredGpu(options, probes),
            RuntimeSelectionPolicy.PreferBackendId => SelectPreferredBackendId(options, probes),
            RuntimeSelectionPolicy.RequireBackendId => SelectRequiredBackendId(options, probes),
            _ => Failure(options, "Unsupported backend selection policy.", probes),
        };
    }

    /// <summary>
    /// Probes run one after another, not concurrently, and results keep registry order, which the
    /// first-match helpers treat as priority. An empty registry gives an empty list, and every
    /// policy then fails.
    /// </summary>
    private async System.Threading.Tasks.ValueTask<IReadOnlyList<RuntimeBackendProbeResult>> ProbeAllAsync(
        RuntimeBackendOptions options,
        System.Threading.CancellationToken cancellationToken)
    {
        List<RuntimeBackendProbeResult> results = new();

        foreach (IRuntimeBackend backend in registry.GetBackends())
        {
            // Checked between probes as well as passed into each probe, so a token cancelled
            // partway through stops before the next backend is probed.
            cancellationToken.ThrowIfCancellationRequested();
            results.Add(await backend.ProbeAsync(options, cancellationToken).ConfigureAwait(false));
        }

        return results;
    }

    /// <summary>
    /// Only an available probe whose capabilities report CPU-only execution qualifies; there is no
    /// fallback, and UsedCpuFallback stays false.
    /// </summary>
    private static RuntimeSelectionResult SelectRequiredCpu(
        RuntimeBackendOptions options,
        IReadOnlyList<RuntimeBackendProbeResult> probes)
    {
        return Success(options, FirstAvailableCpu(probes), false, "Selected required CPU backend.")
            ?? Failure(options, "No available CPU backend was registered.", probes);
    }

    /// <summary>
    /// Tries the first available CPU-capable backend, then any available backend at all. For
    /// example, probes [gpuA available, cpuB unavailable] select gpuA. UsedCpuFallback is false
    /// either way.
    /// </summary>
    private static RuntimeSelectionResult SelectPreferredCpu(
        RuntimeBackendOptions options,
        IReadOnlyList<RuntimeBackendProbeResult> probes)
    {
        return Success(options, FirstAvailableCpu(probes) ?? FirstAvailable(probes), false, "Selected preferred CPU backend.")
            ?? Failure(options, "No available backend was registered.", probes);
    }

    /// <summary>
    /// Unlike PreferCpu, this never falls back to an arbitrary backend. Only a CPU-capable one is
    /// tried, and only when options allow it.
    /// </summary>
    private static RuntimeSelectionResult SelectPreferredGpu(
        RuntimeBackendOptions options,
        IReadOnlyList<RuntimeBackendProbeResult> probes)
    {
        RuntimeBackendProbeResult? gpu = FirstAvailableGpu(probes);

        RuntimeSelectionResult? selected = Success(options, gpu, false, "Selected preferred GPU backend.");

        if (selected is not null)
        {
            return selected;
        }

        if (!options.AllowCpuFallback)
        {
            return Failure(options, "No available GPU backend was registered and CPU fallback is disabled.", probes);
        }

        // Example: probes [gpuA unavailable, cpuB available] with AllowCpuFallback true select
        // cpuB and mark UsedCpuFallback true.
        return Success(options, FirstAvailableCpu(probes), true, "Preferred GPU backend was unavailable; selected CPU fallback.")
            ?? Failure(options, "No available GPU backend or CPU fallback backend was registered.", probes);
    }

    /// <summary>
    /// Strict counterpart of PreferGpu; AllowCpuFallback is not consulted.
    /// </summary>
    private static RuntimeSelectionResult SelectRequiredGpu(
        RuntimeBackendOptions options,
        IReadOnlyList<RuntimeBackendProbeResult> probes)
    {
        return Success(options, FirstAvailableGpu(probes), false, "Selected required GPU backend.")
            ?? Failure(options, "No available GPU backend was registered.", probes);
    }

    /// <summary>
    /// A blank PreferredBackendId makes FirstAvailableById return null, so this policy goes
    /// straight to the CPU fallback check rather than failing as RequireBackendId does.
    /// </summary>
    private static RuntimeSelectionResult SelectPreferredBackendId(
        RuntimeBackendOptions options,
        IReadOnlyList<RuntimeBackendProbeResult> probes)
    {
        RuntimeBackendProbeResult? preferred = FirstAvailableById(probes, options.PreferredBackendId);
        RuntimeSelectionResult? selected = Success(options, preferred, false, "Selected preferred backend ID.");

        if (selected is not null)
        {
            return selected;
        }

        if (!options.AllowCpuFallback)
        {
            return Failure(options, "Preferred backend was unavailable and CPU fallback is disabled.", probes);
        }

        return Success(options, FirstAvailableCpu(probes), true, "Preferred backend was unavailable; selected CPU fallback.")
            ?? Failure(options, "Preferred backend and CPU fallback backend were unavailable.", probes);
    }

    /// <summary>
    /// The blank check gives a clear reason. Without it, the lookup would return null and the
    /// message would read "Required backend '' was unavailable".
    /// </summary>
    private static RuntimeSelectionResult SelectRequiredBackendId(
        RuntimeBackendOptions options,
        IReadOnlyList<RuntimeBackendProbeResult> probes)
    {
        if (string.IsNullOrWhiteSpace(options.PreferredBackendId))
        {
            return Failure(options, "A backend ID is required for RequireBackendId.", probes);
        }

        // A backend that is registered but whose probe reports it unavailable fails here, even
        // when its ID matches.
        return Success(options, FirstAvailableById(probes, options.PreferredBackendId), false, "Selected required backend ID.")
            ?? Failure(options, $"Required backend '{options.PreferredBackendId}' was unavailable.", probes);
    }

    /// <summary>
    /// Each FirstAvailable helper returns the earliest matching probe in registry order, or null
    /// when none match. Callers use that null to move to the next ?? alternative.
    /// </summary>
    private static RuntimeBackendProbeResult? FirstAvailable(IReadOnlyList<RuntimeBackendProbeResult> probes)
    {
        return probes.FirstOrDefault(probe => probe.IsAvailable);
    }

    private static RuntimeBackendProbeResult? FirstAvailableCpu(IReadOnlyList<RuntimeBackendProbeResult> probes)
    {
        return probes.FirstOrDefault(probe => probe.IsAvailable && probe.Capabilities.SupportsCpuOnlyExecution);
    }

    private static RuntimeBackendProbeResult? FirstAvailableGpu(IReadOnlyList<RuntimeBackendProbeResult> probes)
    {
        return probes.FirstOrDefault(probe => probe.IsAvailable && probe.Capabilities.SupportsGpuExecution);
    }

    /// <summary>
    /// A blank ID returns null without scanning. The case-insensitive ordinal match means "CPU"
    /// finds a backend whose ID is "cpu".
    /// </summary>
    private static RuntimeBackendProbeResult? FirstAvailableById(
        IReadOnlyList<RuntimeBackendProbeResult> probes,
        string? backendId)
    {
        if (string.IsNullOrWhiteSpace(backendId))
        {
            return null;
        }

        return probes.FirstOrDefault(probe =>
            probe.IsAvailable &&
            string.Equals(probe.BackendId, backendId, System.StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Returns null for a null probe so callers can chain alternatives with ??; otherwise it builds
    /// a succeeded result. Diagnostics are ordered: the policy message, then any device message,
    /// then the chosen probe's own diagnostics without a backend prefix.
    /// </summary>
    private static RuntimeSelectionResult? Success(
        RuntimeBackendOptions options,
        RuntimeBackendProbeResult? probe,
        bool usedCpuFallback,
        string diagnostic)
    {
        if (probe is null)
        {
            return null;
        }

        // Device choice never makes the selection fail; an unmatched preferred device only adds a
        // diagnostic.
        RuntimeDeviceDescriptor? device = SelectDevice(probe, options.PreferredDeviceId, out string? deviceDiagnostic);

        RuntimeSelectionResult result = new()
        {
            Succeeded = true,
            Policy = options.Policy,
            SelectedBackendId = probe.BackendId,
            SelectedBackendKind = probe.BackendKind,
            SelectedCapabilities = probe.Capabilities,
            SelectedDevice = device,
            UsedCpuFallback = usedCpuFallback,
        };

        result.Diagnostics.Add(diagnostic);

        if (!string.IsNullOrWhiteSpace(deviceDiagnostic))
        {
            result.Diagnostics.Add(deviceDiagnostic);
        }

        result.Diagnostics.AddRange(probe.Diagnostics);

        return result;
    }

    /// <summary>
    /// The default device is the first one the probe lists. A preferred ID is matched
    /// case-sensitively, unlike backend IDs. Example: with devices [d0, d1], preferred "d1" returns
    /// d1 with a message, while preferred "D1" returns d0 with an unavailable message.
    /// </summary>
    private static RuntimeDeviceDescriptor? SelectDevice(
        RuntimeBackendProbeResult probe,
        string? preferredDeviceId,
        out string? diagnostic)
    {
        diagnostic = null;
        RuntimeDeviceDescriptor? defaultDevice = probe.Devices.FirstOrDefault();

        // With no devices the result is null and no diagnostic is written, even when a device was
        // requested. A blank preferred ID quietly takes the default.
        if (defaultDevice is null || string.IsNullOrWhiteSpace(preferredDeviceId))
        {
            return defaultDevice;
        }

        RuntimeDeviceDescriptor? preferredDevice = probe.Devices.FirstOrDefault(device =>
            string.Equals(device.DeviceId, preferredDeviceId, System.StringComparison.Ordinal));

        if (preferredDevice is not null)
        {
            diagnostic = $"Selected requested device '{preferredDevice.DeviceId}'.";
            return preferredDevice;
        }

        diagnostic = $"Requested device '{preferredDeviceId}' was unavailable for backend '{probe.BackendId}'; selected default device '{defaultDevice.DeviceId}'.";
        return defaultDevice;
    }

    /// <summary>
    /// Builds a failed result whose backend fields keep their defaults: empty ID, Unknown kind, and
    /// null device and capabilities. Diagnostics start with the reason, then each probe's
    /// diagnostics in registry order, each prefixed "backendId: ".
    /// </summary>
    private static RuntimeSelectionResult Failure(
        RuntimeBackendOptions options,
        string failureReason,
        IReadOnlyList<RuntimeBackendProbeResult> probes)
    {
        RuntimeSelectionResult result = new()
        {
            Succeeded = false,
            Policy = options.Policy,
            FailureReason = failureReason,
        };

        result.Diagnostics.Add(failureReason);

        foreach (RuntimeBackendProbeResult probe in probes)
        {
            result.Diagnostics.AddRange(probe.Diagnostics.Select(diagnostic => $"{probe.BackendId}: {diagnostic}"));
        }

        return result;
    }
}
