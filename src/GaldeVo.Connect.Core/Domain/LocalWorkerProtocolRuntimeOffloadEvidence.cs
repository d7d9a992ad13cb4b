/*
 * Decides whether a runtime offload plan may be handed to a worker and returns the plan with its
 * acceptance and findings. Create first checks that the protocol object was present and parsed,
 * then parses the preference and mode names. It then checks memory numbers, backend/device
 * selection, blocking flags, and consistency between mode, eligibility flag and preference.
 * Findings are collected throughout and deduplicated at the end.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalWorkerProtocolRuntimeOffloadEvidence(
    bool IsAccepted,
    LocalWorkerProtocolRuntimeOffload RuntimeOffload,
    IReadOnlyList<string> Findings)
{
    public static LocalWorkerProtocolRuntimeOffloadEvidence Create(
        LocalWorkerProtocolRuntimeOffload? runtimeOffload,
        bool protocolObjectPresent,
        string findingPrefix)
    {
        var findings = new List<string>();
        // Presence and parsing are separate signals, so an absent object that is also null reports
        // both findings.
        if (!protocolObjectPresent)
        {
            findings.Add($"{findingPrefix}: runtime offload protocol object is required.");
        }

        // A null plan stops validation early and returns the Empty placeholder, so the result from
        // Create never carries a null RuntimeOffload.
        if (runtimeOffload is null)
        {
            findings.Add($"{findingPrefix}: runtime offload protocol object is malformed.");
            return new LocalWorkerProtocolRuntimeOffloadEvidence(
                false,
                LocalWorkerProtocolRuntimeOffload.Empty,
                findings);
        }

        // Enum.TryParse is case-sensitive here and also accepts numeric strings, which parse even
        // when no member has that value.
        var preferenceSupported = Enum.TryParse<LocalModelRuntimeOffloadPreference>(runtimeOffload.Preference, out var preference);
        if (!preferenceSupported)
        {
            findings.Add($"{findingPrefix}: runtime offload preference is not supported.");
        }

        var modeSupported = Enum.TryParse<LocalModelRuntimeOffloadMode>(runtimeOffload.Mode, out var mode);
        if (!modeSupported)
        {
            findings.Add($"{findingPrefix}: runtime offload mode is not supported.");
        }

        if (runtimeOffload.RequiredGpuMemoryBytes < 0 || runtimeOffload.LocalGpuMemoryBytes < 0)
        {
            findings.Add($"{findingPrefix}: runtime offload GPU memory evidence must not be negative.");
        }

        // Backend and device findings are merged into this list, so they share the caller's prefix
        // and the final deduplication.
        findings.AddRange(LocalModelRuntimeBackendDeviceSelection.Create(
            runtimeOffload.PreferredBackendId,
            runtimeOffload.PreferredDeviceId).Validate(findingPrefix).Findings);

        if (runtimeOffload.BlocksRuntimeReadiness)
        {
            findings.Add($"{findingPrefix}: runtime offload plan blocks runtime readiness and cannot be handed to a worker.");
        }

        // Mode-based checks run only when the mode parsed, because otherwise mode holds the enum
        // default rather than the plan's value.
        if (modeSupported
            && (mode is LocalModelRuntimeOffloadMode.InvalidEvidence or LocalModelRuntimeOffloadMode.GpuRequiredNotSatisfied))
        {
            findings.Add($"{findingPrefix}: runtime offload mode cannot be handed to a worker while it is blocked.");
        }

        if (modeSupported
            && mode == LocalModelRuntimeOffloadMode.GpuEligible
            && !runtimeOffload.GpuEligible)
        {
            findings.Add($"{findingPrefix}: runtime offload GPU eligibility evidence does not match the mode.");
        }

        if (runtimeOffload.GpuMemoryRequired && runtimeOffload.RequiredGpuMemoryBytes <= 0)
        {
            findings.Add($"{findingPrefix}: runtime offload required GPU memory bytes are missing.");
        }

        // For example, an eligible plan with 4 GiB local and 6 GiB required is rejected; when
        // RequiredGpuMemoryBytes is 0, any non-negative local value passes.
        if (runtimeOffload.GpuEligible
            && runtimeOffload.LocalGpuMemoryBytes < runtimeOffload.RequiredGpuMemoryBytes)
        {
            findings.Add($"{findingPrefix}: runtime offload local GPU memory evidence does not satisfy the requirement.");
        }

        // A GPU-required preference needs both a GpuEligible mode and the GpuEligible flag, and
        // must forbid CPU fallback; an unparsed mode fails the first check.
        if (preferenceSupported && preference == LocalModelRuntimeOffloadPreference.GpuRequired)
        {
            if (!modeSupported
                || mode != LocalModelRuntimeOffloadMode.GpuEligible
                || !runtimeOffload.GpuEligible)
            {
                findings.Add($"{findingPrefix}: GPU-required runtime offload needs verified GPU eligibility evidence.");
            }

            if (runtimeOffload.CpuFallbackAllowed)
            {
                findings.Add($"{findingPrefix}: GPU-required runtime offload must not allow CPU fallback.");
            }
        }

        // Distinct drops repeated texts and keeps their first-seen order; acceptance depends only
        // on whether any finding exists, so deduplication cannot change it.
        return new LocalWorkerProtocolRuntimeOffloadEvidence(
            findings.Count == 0,
            runtimeOffload,
            findings.Distinct(StringComparer.Ordinal).ToList());
    }
}
