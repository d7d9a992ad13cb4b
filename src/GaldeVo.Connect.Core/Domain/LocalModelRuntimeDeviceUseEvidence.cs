/*
 * Decides which device-use claim a local model runtime may make (observed GPU execution, CPU only,
 * GPU compatibility only, or blocked) by checking an offload plan against a runtime adapter device
 * observation. The raw-value overload of Create wraps its arguments in an observation and forwards
 * to the observation overload. That overload rebuilds the observation with the caller's finding
 * prefix and merges its findings. It then runs ordered checks that build up one shared findings
 * list. The first failing check returns a blocked result through the local helper; otherwise the
 * first matching accepted branch builds the result from the same list.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Immutable result; every property is set through init, so callers derive changed copies with a
/// with expression rather than mutating.
/// </summary>
public sealed record LocalModelRuntimeDeviceUseEvidence
{
    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    [Display(Name = "Claim")]
    public LocalModelRuntimeDeviceUseClaim Claim { get; init; }

    [Display(Name = "CPU Execution Claim Allowed")]
    public bool CpuExecutionClaimAllowed { get; init; }

    [Display(Name = "GPU Execution Claim Allowed")]
    public bool GpuExecutionClaimAllowed { get; init; }

    [Display(Name = "Actual GPU Execution Evidence Present")]
    public bool ActualGpuExecutionEvidencePresent { get; init; }

    [Display(Name = "CPU Execution Evidence Present")]
    public bool CpuExecutionEvidencePresent { get; init; }

    [Display(Name = "Runtime Adapter Device Evidence Present")]
    public bool RuntimeAdapterDeviceEvidencePresent { get; init; }

    [Display(Name = "Runtime Adapter Device Kind")]
    public string RuntimeAdapterDeviceKind { get; init; } = string.Empty;

    [Display(Name = "Runtime Adapter Device Name")]
    public string RuntimeAdapterDeviceName { get; init; } = string.Empty;

    [Display(Name = "Runtime Adapter Backend Name")]
    public string RuntimeAdapterBackendName { get; init; } = string.Empty;

    [Display(Name = "Runtime Adapter Backend ID")]
    public string RuntimeAdapterBackendId { get; init; } = string.Empty;

    [Display(Name = "Runtime Adapter Device ID")]
    public string RuntimeAdapterDeviceId { get; init; } = string.Empty;

    [Display(Name = "Runtime Adapter Device Ordinal")]
    public string RuntimeAdapterDeviceOrdinal { get; init; } = string.Empty;

    /// <summary>
    /// None of the factories below assign this, so each result they produce keeps this default
    /// text.
    /// </summary>
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Actual GPU/No-GPU Runtime Evidence";

    /// <summary>
    /// Replaced in every factory result by the findings list built during Create; the empty default
    /// only applies to instances built directly.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];

    /// <summary>
    /// Passes false as the observation's CPU-execution-observed argument, so callers of this
    /// overload cannot report CPU execution; the outcome depends only on the GPU observation, the
    /// evidence flag, the device kind and the plan.
    /// </summary>
    public static LocalModelRuntimeDeviceUseEvidence Create(
        LocalModelRuntimeOffloadPlan offloadPlan,
        bool runtimeAdapterDeviceEvidencePresent,
        string runtimeAdapterDeviceKind,
        bool runtimeAdapterGpuExecutionObserved,
        string findingPrefix,
        string? runtimeAdapterDeviceName = null,
        string? runtimeAdapterBackendName = null,
        string? runtimeAdapterDeviceOrdinal = null,
        string? runtimeAdapterBackendId = null,
        string? runtimeAdapterDeviceId = null)
    {
        return Create(
            offloadPlan,
            LocalModelRuntimeAdapterDeviceObservation.Create(
                runtimeAdapterDeviceEvidencePresent,
                runtimeAdapterDeviceKind,
                false,
                runtimeAdapterGpuExecutionObserved,
                findingPrefix,
                runtimeAdapterDeviceName,
                runtimeAdapterBackendName,
                runtimeAdapterDeviceOrdinal,
                runtimeAdapterBackendId,
                runtimeAdapterDeviceId),
            findingPrefix);
    }

    public static LocalModelRuntimeDeviceUseEvidence Create(
        LocalModelRuntimeOffloadPlan offloadPlan,
        LocalModelRuntimeAdapterDeviceObservation adapterObservation,
        string findingPrefix)
    {
        // A null plan throws, but a null observation is replaced by a default-constructed one, so
        // missing adapter data is judged as absent evidence rather than failing.
        ArgumentNullException.ThrowIfNull(offloadPlan);

        var safeAdapterObservation = adapterObservation ?? new LocalModelRuntimeAdapterDeviceObservation();
        // Rebuilds the observation through its own factory with this call's finding prefix, so
        // findings produced there carry the same prefix as the ones this method adds.
        var observation = LocalModelRuntimeAdapterDeviceObservation.Create(
            safeAdapterObservation.EvidencePresent,
            safeAdapterObservation.DeviceKind,
            safeAdapterObservation.CpuExecutionObserved,
            safeAdapterObservation.GpuExecutionObserved,
            findingPrefix,
            safeAdapterObservation.DeviceName,
            safeAdapterObservation.BackendName,
            safeAdapterObservation.DeviceOrdinal,
            safeAdapterObservation.BackendId,
            safeAdapterObservation.DeviceId);
        // A rejection on the incoming observation wins even if the rebuilt one is accepted;
        // findings are merged rebuilt-first, with exact ordinal duplicates dropped, so a message
        // produced by both appears once.
        if (!safeAdapterObservation.IsAccepted)
        {
            observation = observation with
            {
                IsAccepted = false,
                Findings = observation.Findings
                    .Concat(safeAdapterObservation.Findings)
                    .Distinct(StringComparer.Ordinal)
                    .ToList()
            };
        }
        else if (safeAdapterObservation.Findings.Count > 0)
        {
            // When the incoming observation was accepted, the rebuilt acceptance is kept, but its
            // own findings are still merged in so none are lost.
            observation = observation with
            {
                Findings = observation.Findings
                    .Concat(safeAdapterObservation.Findings)
                    .Distinct(StringComparer.Ordinal)
                    .ToList()
            };
        }
        // Taken from the rebuilt observation, not from the caller's value; every result, including
        // blocked ones, reports this kind.
        var normalizedDeviceKind = observation.DeviceKind;
        var findings = new List<string>();
        // Captures observation and findings; each check appends its message before calling this,
        // so the blocked result ends with the reason for the block. The list instance itself
        // becomes the result's Findings.
        LocalModelRuntimeDeviceUseEvidence BlockedForObservation()
        {
            return Blocked(
                observation.EvidencePresent,
                normalizedDeviceKind,
                observation.DeviceName,
                observation.BackendName,
                observation.DeviceOrdinal,
                observation.BackendId,
                observation.DeviceId,
                findings);
        }

        // Seeds the output with the observation's findings so they come before any message this
        // method adds.
        findings.AddRange(observation.Findings);
        var runtimeAdapterDeviceKindIsGpu =
            LocalModelRuntimeAdapterDeviceObservation.IsGpuDeviceKind(normalizedDeviceKind);
        // A rejected observation blocks every claim before the plan is looked at.
        if (!observation.IsAccepted)
        {
            findings.Add(findingPrefix + ": runtime adapter device-use observation is malformed.");
            return BlockedForObservation();
        }

        // A plan that blocks readiness, or whose mode is unknown GPU layers or hybrid CPU/GPU,
        // blocks even a plain CPU-only observation.
        if (offloadPlan.BlocksRuntimeReadiness ||
            offloadPlan.Mode is LocalModelRuntimeOffloadMode.UnknownGpuLayers
                or LocalModelRuntimeOffloadMode.HybridCpuGpu)
        {
            findings.Add(findingPrefix + ": runtime device-use claim blocked because offload compatibility evidence blocks readiness.");
            return BlockedForObservation();
        }

        // This check and the GPU checks after it apply only when GPU execution was observed, and
        // the first failure returns. For example, GPU observed with no evidence and a non-GPU kind
        // yields only this message, not the device-kind one.
        if (observation.GpuExecutionObserved && !observation.EvidencePresent)
        {
            findings.Add(findingPrefix + ": actual GPU execution claim requires reviewed runtime adapter device-use evidence.");
            return BlockedForObservation();
        }

        // The GPU test is delegated to the observation type, so which kind strings count as GPU is
        // decided there.
        if (observation.GpuExecutionObserved && !runtimeAdapterDeviceKindIsGpu)
        {
            findings.Add(findingPrefix + ": actual GPU execution claim requires runtime adapter device kind Gpu.");
            return BlockedForObservation();
        }

        // Observed GPU use must agree with the plan: it needs GPU eligibility and a preference
        // other than CPU-only.
        if (observation.GpuExecutionObserved && !offloadPlan.GpuEligible)
        {
            findings.Add(findingPrefix + ": actual GPU execution claim requires verified GPU eligibility evidence.");
            return BlockedForObservation();
        }

        if (observation.GpuExecutionObserved &&
            offloadPlan.Preference == LocalModelRuntimeOffloadPreference.CpuOnly)
        {
            findings.Add(findingPrefix + ": actual GPU execution claim conflicts with CPU-only runtime offload preference.");
            return BlockedForObservation();
        }

        // Blank or null preferred IDs block a GPU claim here, so by the ID comparisons below both
        // preferred IDs are known to be non-blank.
        if (observation.GpuExecutionObserved && string.IsNullOrWhiteSpace(offloadPlan.PreferredBackendId))
        {
            findings.Add(findingPrefix + ": actual GPU execution claim requires a reviewed preferred backend ID.");
            return BlockedForObservation();
        }

        if (observation.GpuExecutionObserved && string.IsNullOrWhiteSpace(offloadPlan.PreferredDeviceId))
        {
            findings.Add(findingPrefix + ": actual GPU execution claim requires a reviewed preferred backend-local device ID.");
            return BlockedForObservation();
        }

        // Applies only to CPU execution without GPU execution; it blocks when the plan requires a
        // GPU and forbids CPU fallback. If GPU was also observed, the GPU branches decide instead.
        if (observation.CpuExecutionObserved &&
            !observation.GpuExecutionObserved &&
            offloadPlan.Preference == LocalModelRuntimeOffloadPreference.GpuRequired &&
            !offloadPlan.CpuFallbackAllowed)
        {
            findings.Add(findingPrefix + ": CPU execution observation conflicts with GPU-required runtime offload preference.");
            return BlockedForObservation();
        }

        // Preferred " CUDA " matches observed "cuda" after trimming and case-insensitive
        // comparison; a null observed backend ID never matches here because the preferred ID is
        // non-blank.
        if (observation.GpuExecutionObserved &&
            !RuntimeSelectionIdMatches(offloadPlan.PreferredBackendId, observation.BackendId))
        {
            // The preferred ID is non-null at this point because of the earlier blank check, and
            // it is trimmed in the message as in the comparison.
            findings.Add(findingPrefix + ": actual GPU execution claim requires runtime adapter backend ID to match preferred backend ID '" +
                         offloadPlan.PreferredBackendId!.Trim() + "'.");
            return BlockedForObservation();
        }

        // The same rule as for the backend ID, applied to the device ID within that backend.
        if (observation.GpuExecutionObserved &&
            !RuntimeSelectionIdMatches(offloadPlan.PreferredDeviceId, observation.DeviceId))
        {
            findings.Add(findingPrefix + ": actual GPU execution claim requires runtime adapter device ID to match preferred device ID '" +
                         offloadPlan.PreferredDeviceId!.Trim() + "'.");
            return BlockedForObservation();
        }

        // All GPU preconditions passed. CPU execution is allowed only when the plan permits CPU
        // fallback, while CPU evidence simply reflects what was observed.
        if (observation.GpuExecutionObserved)
        {
            findings.Add(findingPrefix + ": actual GPU execution observed by reviewed runtime adapter device-use evidence.");
            return new LocalModelRuntimeDeviceUseEvidence
            {
                IsAccepted = true,
                Claim = LocalModelRuntimeDeviceUseClaim.GpuObserved,
                CpuExecutionClaimAllowed = offloadPlan.CpuFallbackAllowed,
                GpuExecutionClaimAllowed = true,
                ActualGpuExecutionEvidencePresent = true,
                CpuExecutionEvidencePresent = observation.CpuExecutionObserved,
                RuntimeAdapterDeviceEvidencePresent = observation.EvidencePresent,
                RuntimeAdapterDeviceKind = normalizedDeviceKind,
                RuntimeAdapterDeviceName = observation.DeviceName,
                RuntimeAdapterBackendName = observation.BackendName,
                RuntimeAdapterBackendId = observation.BackendId,
                RuntimeAdapterDeviceId = observation.DeviceId,
                RuntimeAdapterDeviceOrdinal = observation.DeviceOrdinal,
                Findings = findings
            };
        }

        // CPU was observed without GPU, and no earlier check blocked it; this is the only accepted
        // branch that sets CPU execution evidence to true.
        if (observation.CpuExecutionObserved)
        {
            findings.Add(findingPrefix + ": CPU execution observed by reviewed runtime adapter device-use evidence; no GPU execution claim is made.");
            return new LocalModelRuntimeDeviceUseEvidence
            {
                IsAccepted = true,
                Claim = LocalModelRuntimeDeviceUseClaim.CpuOnly,
                CpuExecutionClaimAllowed = true,
                GpuExecutionClaimAllowed = false,
                ActualGpuExecutionEvidencePresent = false,
                CpuExecutionEvidencePresent = true,
                RuntimeAdapterDeviceEvidencePresent = observation.EvidencePresent,
                RuntimeAdapterDeviceKind = normalizedDeviceKind,
                RuntimeAdapterDeviceName = observation.DeviceName,
                RuntimeAdapterBackendName = observation.BackendName,
                RuntimeAdapterBackendId = observation.BackendId,
                RuntimeAdapterDeviceId = observation.DeviceId,
                RuntimeAdapterDeviceOrdinal = observation.DeviceOrdinal,
                Findings = findings
            };
        }

        // Nothing was observed but the plan is GPU eligible, so compatibility is reported without
        // allowing any GPU execution claim. CPU execution evidence keeps its false default.
        if (offloadPlan.GpuEligible)
        {
            findings.Add(findingPrefix + ": GPU compatibility is accepted, but actual GPU execution is not claimed without reviewed runtime adapter device-use evidence.");
            return new LocalModelRuntimeDeviceUseEvidence
            {
                IsAccepted = true,
                Claim = LocalModelRuntimeDeviceUseClaim.GpuCompatibilityOnly,
                CpuExecutionClaimAllowed = offloadPlan.CpuFallbackAllowed,
                GpuExecutionClaimAllowed = false,
                ActualGpuExecutionEvidencePresent = false,
                RuntimeAdapterDeviceEvidencePresent = observation.EvidencePresent,
                RuntimeAdapterDeviceKind = normalizedDeviceKind,
                RuntimeAdapterDeviceName = observation.DeviceName,
                RuntimeAdapterBackendName = observation.BackendName,
                RuntimeAdapterBackendId = observation.BackendId,
                RuntimeAdapterDeviceId = observation.DeviceId,
                RuntimeAdapterDeviceOrdinal = observation.DeviceOrdinal,
                Findings = findings
            };
        }

        // Neither execution was observed and the plan is not GPU eligible. The claim is CPU only,
        // like the observed-CPU branch, but CPU execution evidence stays false, which is how
        // callers can tell the two apart.
        findings.Add(findingPrefix + ": CPU-only runtime path accepted; no GPU execution claim is made.");
        return new LocalModelRuntimeDeviceUseEvidence
        {
            IsAccepted = true,
            Claim = LocalModelRuntimeDeviceUseClaim.CpuOnly,
            CpuExecutionClaimAllowed = true,
            GpuExecutionClaimAllowed = false,
            ActualGpuExecutionEvidencePresent = false,
            RuntimeAdapterDeviceEvidencePresent = observation.EvidencePresent,
            RuntimeAdapterDeviceKind = normalizedDeviceKind,
            RuntimeAdapterDeviceName = observation.DeviceName,
            RuntimeAdapterBackendName = observation.BackendName,
            RuntimeAdapterBackendId = observation.BackendId,
            RuntimeAdapterDeviceId = observation.DeviceId,
            RuntimeAdapterDeviceOrdinal = observation.DeviceOrdinal,
            Findings = findings
        };
    }

    /// <summary>
    /// Forces the claim to Blocked and every claim and evidence flag to false whatever was
    /// observed. Only the evidence-present flag and the adapter identifiers are copied, exactly as
    /// given, so a null argument leaves its property null instead of the empty default.
    /// </summary>
    private static LocalModelRuntimeDeviceUseEvidence Blocked(
        bool runtimeAdapterDeviceEvidencePresent,
        string? runtimeAdapterDeviceKind,
        string? runtimeAdapterDeviceName,
        string? runtimeAdapterBackendName,
        string? runtimeAdapterDeviceOrdinal,
        string? runtimeAdapterBackendId,
        string? runtimeAdapterDeviceId,
        IReadOnlyList<string> findings)
    {
        return new LocalModelRuntimeDeviceUseEvidence
        {
            IsAccepted = false,
            Claim = LocalModelRuntimeDeviceUseClaim.Blocked,
            CpuExecutionClaimAllowed = false,
            GpuExecutionClaimAllowed = false,
            ActualGpuExecutionEvidencePresent = false,
            CpuExecutionEvidencePresent = false,
            RuntimeAdapterDeviceEvidencePresent = runtimeAdapterDeviceEvidencePresent,
            RuntimeAdapterDeviceKind = runtimeAdapterDeviceKind!,
            RuntimeAdapterDeviceName = runtimeAdapterDeviceName!,
            RuntimeAdapterBackendName = runtimeAdapterBackendName!,
            RuntimeAdapterBackendId = runtimeAdapterBackendId!,
            RuntimeAdapterDeviceId = runtimeAdapterDeviceId!,
            RuntimeAdapterDeviceOrdinal = runtimeAdapterDeviceOrdinal!,
            Findings = findings
        };
    }

    /// <summary>
    /// A blank or null selected ID matches anything, including a null observed ID. Otherwise both
    /// IDs are trimmed and compared ordinally ignoring case, and a null observed ID never matches:
    /// "gpu0" vs " GPU0 " is true, "gpu0" vs null is false.
    /// </summary>
    private static bool RuntimeSelectionIdMatches(
        string? selectedId,
        string? observedId)
    {
        if (string.IsNullOrWhiteSpace(selectedId))
        {
            return true;
        }

        return string.Equals(
            selectedId.Trim(),
            observedId?.Trim(),
            StringComparison.OrdinalIgnoreCase);
    }
}
