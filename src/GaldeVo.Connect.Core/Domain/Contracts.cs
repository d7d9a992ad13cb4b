/*
 * Decides whether a local model runtime backend may be chosen for generation, and checks a
 * requested backend or device selection against an inventory of backends. The allowance factory
 * combines availability, whether native inference is used and the number of accepted package lanes
 * into one flag with explanatory findings. The inventory checks an offload plan's preferred
 * backend and device against its items, collecting every blocking reason before returning an
 * accepted flag. It also ranks backends and devices to pick CPU and GPU selector candidates, which
 * it hands to the candidate factory along with itself.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelRuntimeBackendSelectionAllowance
{
    [Display(Name = "Selection Allowed")]
    public bool SelectionAllowed { get; init; }

    [Display(Name = "Backend Available")]
    public bool BackendAvailable { get; init; }

    [Display(Name = "Requires Accepted Package Lane Readiness")]
    public bool RequiresAcceptedPackageLaneReadiness { get; init; }

    [Display(Name = "Native Asset Package Lane Count")]
    public int NativeAssetPackageLaneCount { get; init; }

    [Display(Name = "Package Lane Readiness Accepted Native Asset Package Lane Count")]
    public int PackageLaneReadinessAcceptedNativeAssetPackageLaneCount { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Selection is allowed only for an available backend that either skips native inference or has
    /// at least one accepted lane. For example, an available native backend with three lanes, none
    /// accepted, gives SelectionAllowed false, a lane count of 3, an accepted count of 0 and one
    /// finding.
    /// </summary>
    public static LocalModelRuntimeBackendSelectionAllowance Create(
        string backendId,
        bool backendAvailable,
        bool usesNativeInference,
        IReadOnlyList<LocalModelRuntimeNativeAssetPackageLane>? nativeAssetPackageLanes)
    {
        // A blank or whitespace ID becomes "unknown", and only the finding text uses it, since the
        // record stores no backend ID.
        var normalizedBackendId = string.IsNullOrWhiteSpace(backendId) ? "unknown" : backendId.Trim();
        // Null lanes are treated as an empty list, so both counts are 0 and a native backend is
        // then blocked.
        var lanes = nativeAssetPackageLanes ?? Array.Empty<LocalModelRuntimeNativeAssetPackageLane>();
        var acceptedPackageLaneCount = lanes.Count(lane => lane.PackageLaneReadiness.IsAccepted);
        var findings = new List<string>();
        if (!backendAvailable)
        {
            findings.Add($"Runtime backend selection allowance: backend ID '{normalizedBackendId}' is visible but unavailable for generation selection.");
        }

        // This cannot fire together with the unavailable finding above, because it requires the
        // backend to be available.
        if (backendAvailable && usesNativeInference && acceptedPackageLaneCount == 0)
        {
            findings.Add($"Runtime backend selection allowance: backend ID '{normalizedBackendId}' reported available, but accepted package lane readiness is required for generation selection.");
        }

        return new LocalModelRuntimeBackendSelectionAllowance
        {
            SelectionAllowed = backendAvailable && (!usesNativeInference || acceptedPackageLaneCount > 0),
            BackendAvailable = backendAvailable,
            RequiresAcceptedPackageLaneReadiness = usesNativeInference,
            NativeAssetPackageLaneCount = lanes.Count,
            PackageLaneReadinessAcceptedNativeAssetPackageLaneCount = acceptedPackageLaneCount,
            Findings = findings.Distinct(StringComparer.Ordinal).ToList()
        };
    }
}

public sealed record LocalModelRuntimeBackendInventory
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Backends")]
    public IReadOnlyList<LocalModelRuntimeBackendInventoryItem> Backends { get; init; } =
        Array.Empty<LocalModelRuntimeBackendInventoryItem>();

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Returns evidence carrying the accepted flag, this inventory and the findings that explain
    /// the result.
    /// </summary>
    public LocalModelRuntimeBackendInventorySelectionEvidence ValidateSelection(
        LocalModelRuntimeOffloadPlan offloadPlan)
    {
        ArgumentNullException.ThrowIfNull(offloadPlan);
        var findings = new List<string>();
        // Either ID alone counts as a direct selector, but the backend lookup below still matches
        // on PreferredBackendId even when only a device ID was given.
        var hasDirectSelector = !string.IsNullOrWhiteSpace(offloadPlan.PreferredBackendId) ||
                                !string.IsNullOrWhiteSpace(offloadPlan.PreferredDeviceId);
        // With no selector, the plan is accepted without consulting any backend.
        if (!hasDirectSelector)
        {
            findings.Add(
                "Runtime backend inventory: automatic backend selection remains active; no direct backend/device selector was requested.");
            return new LocalModelRuntimeBackendInventorySelectionEvidence(
                IsAccepted: true,
                this,
                findings);
        }

        // The match ignores case, and if several items share an ID the first in list order wins.
        var backend = Backends.FirstOrDefault(item =>
            string.Equals(item.BackendId, offloadPlan.PreferredBackendId, StringComparison.OrdinalIgnoreCase));
        if (backend is null)
        {
            findings.Add(
                $"Runtime backend inventory blocked: preferred backend ID '{offloadPlan.PreferredBackendId}' is not present in local runtime backend inventory.");
            return new LocalModelRuntimeBackendInventorySelectionEvidence(
                IsAccepted: false,
                this,
                findings);
        }

        // The checks below do not stop at the first failure. Each failing rule clears the flag and
        // adds its own finding, so the caller sees every reason at once.
        var acceptedForSelection = true;
        findings.Add(
            $"Runtime backend inventory: preferred backend ID '{backend.BackendId}' is present in local runtime backend inventory.");
        if (!backend.SelectionAllowed)
        {
            acceptedForSelection = false;
            findings.Add(
                $"Runtime backend inventory blocked: preferred backend ID '{backend.BackendId}' is diagnostic-only or unavailable for generation.");
        }

        // Only the GpuRequired preference adds GPU checks, and other preferences skip them.
        if (offloadPlan.Preference == LocalModelRuntimeOffloadPreference.GpuRequired &&
            !backend.SupportsGpuExecution)
        {
            acceptedForSelection = false;
            findings.Add(
                $"Runtime backend inventory blocked: GPU-required preference cannot use backend ID '{backend.BackendId}' because it does not support GPU execution.");
        }

        if (!string.IsNullOrWhiteSpace(offloadPlan.PreferredDeviceId))
        {
            // The device is looked up only among the chosen backend's devices, ignoring case.
            var device = backend.Devices.FirstOrDefault(item =>
                string.Equals(item.DeviceId, offloadPlan.PreferredDeviceId, StringComparison.OrdinalIgnoreCase));
            if (device is null)
            {
                acceptedForSelection = false;
                findings.Add(
                    $"Runtime backend inventory blocked: preferred device ID '{offloadPlan.PreferredDeviceId}' is not present for backend ID '{backend.BackendId}'.");
            }
            else
            {
                findings.Add(
                    $"Runtime backend inventory: preferred device ID '{device.DeviceId}' is present for backend ID '{backend.BackendId}'.");
                if (!device.SelectionAllowed)
                {
                    acceptedForSelection = false;
                    findings.Add(
                        $"Runtime backend inventory blocked: preferred device ID '{device.DeviceId}' is diagnostic-only or unavailable for generation.");
                }

                if (offloadPlan.Preference == LocalModelRuntimeOffloadPreference.GpuRequired && !device.IsGpu)
                {
                    acceptedForSelection = false;
                    findings.Add(
                        $"Runtime backend inventory blocked: GPU-required preference cannot use device ID '{device.DeviceId}' because it is not GPU execution evidence.");
                }
            }
        }

        // Duplicate findings are removed using ordinal comparison before they are returned.
        return new LocalModelRuntimeBackendInventorySelectionEvidence(
            acceptedForSelection,
            this,
            findings.Distinct(StringComparer.Ordinal).ToList());
    }

    /// <summary>
    /// Filters to CPU-capable backends and ranks allowed ones first, then orders by ID ignoring
    /// case. For example, an allowed "b" beats a disallowed "a". If no backend qualifies, both
    /// backend and device are null.
    /// </summary>
    public LocalModelRuntimeBackendSelectorCandidate CreateCpuSelectorCandidate()
    {
        var backend = Backends
            .Where(item => item.SupportsCpuOnlyExecution)
            .OrderByDescending(item => item.SelectionAllowed)
            .ThenBy(item => item.BackendId, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();
        // The device comes only from the chosen backend's CPU devices. A backend without one gives
        // a null device, even if another backend has a CPU device.
        var device = backend?.Devices
            .Where(item => item.IsCpu)
            .OrderByDescending(item => item.SelectionAllowed)
            .ThenBy(item => item.DeviceId, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();

        return LocalModelRuntimeBackendSelectorCandidate.Create(
            "Required For systems without GPUs",
            "cpu",
            LocalModelRuntimeOffloadPreference.CpuOnly,
            backend,
            device,
            this);
    }

    public LocalModelRuntimeBackendSelectorCandidate CreateGpuSelectorCandidate()
    {
        // Pairs each GPU-capable backend with each of its GPU devices, or with a null device
        // through DefaultIfEmpty when it has none. The pairs are ranked by combined allowance,
        // then device presence, then backend availability, then backend ID and device ID ignoring
        // case.
        var bestMatch = Backends
            .SelectMany(backend => backend.Devices
                .Where(device => device.IsGpu)
                .DefaultIfEmpty()
                .Select(device => (backend, device)))
            .Where(item => item.backend.SupportsGpuExecution)
            .OrderByDescending(item => item.backend.SelectionAllowed && (item.device?.SelectionAllowed ?? true))
            .ThenByDescending(item => item.device is not null)
            .ThenByDescending(item => item.backend.BackendAvailable)
            .ThenBy(item => item.backend.BackendId, StringComparer.OrdinalIgnoreCase)
            .ThenBy(item => item.device?.DeviceId ?? string.Empty, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();

        // With no GPU-capable backend, FirstOrDefault yields a default tuple, so both backend and
        // device passed here are null.
        return LocalModelRuntimeBackendSelectorCandidate.Create(
            "Required For systems with GPUs",
            "gpu",
            LocalModelRuntimeOffloadPreference.GpuRequired,
            bestMatch.backend,
            bestMatch.device,
            this);
    }

    /// <summary>
    /// Delegates entirely to the action plan factory, passing this inventory.
    /// </summary>
    public LocalModelRuntimeNativeGenerationReadinessActionPlan CreateNativeGenerationReadinessActionPlan() =>
        LocalModelRuntimeNativeGenerationReadinessActionPlan.Create(this);
}
