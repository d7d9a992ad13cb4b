/*
 * Decides whether a managed GGUF runtime may use an adapter, and later which device-use
 * observation may be reported once generation has run. The preflight record gathers findings from
 * four sources: the offload protocol evidence, the adapter observation, the offload preference
 * checked against GPU/CPU execution, and backend/device ID matching. It is accepted only when no
 * finding was raised. The terminal record passes the generation observation through only when that
 * observation is accepted, present, matches the selected adapter identity, reports execution, and,
 * for GPU, is backed by token counts. In every other case after a valid selection it returns a
 * copy of the selected observation with its execution flags cleared.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.Collections.Generic;
using System.Linq;
using System;

/// <summary>
/// Evidence for runtime handoff selected from persisted GGUF artifact metadata.
/// </summary>
public sealed record LocalGgufManagedRuntimeHandoffEvidence(
    bool IsAccepted,
    LocalGgufManagedRuntimeHandoff Handoff,
    IReadOnlyList<string> Findings);

/// <summary>
/// Evidence for adapter selection before managed GGUF runtime allocation.
/// </summary>
public sealed record LocalGgufManagedRuntimeAdapterPreflightEvidence(
    bool IsAccepted,
    LocalModelRuntimeAdapterDeviceObservation AdapterObservation,
    IReadOnlyList<string> Findings)
{
    /// <summary>
    /// Creates adapter selection evidence from the reviewed GGUF runtime offload protocol gate and caller-provided device observation.
    /// </summary>
    public static LocalGgufManagedRuntimeAdapterPreflightEvidence Create(
        LocalWorkerProtocolRuntimeOffloadEvidence runtimeOffloadEvidence,
        string adapterDeviceKind,
        string findingPrefix)
    {
        // A blank kind becomes an empty string so the observation records evidence as absent;
        // otherwise it is trimmed, so " Gpu " is classified as "Gpu".
        var normalizedAdapterDeviceKind = string.IsNullOrWhiteSpace(adapterDeviceKind)
            ? string.Empty
            : adapterDeviceKind.Trim();
        // Evidence presence comes from the kind being non-empty, and the CPU and GPU execution
        // flags come from the observation's own classifiers. The result feeds the overload below,
        // so both entry points share one set of checks.
        var observation = LocalModelRuntimeAdapterDeviceObservation.Create(
            string.IsNullOrWhiteSpace(normalizedAdapterDeviceKind) is false,
            normalizedAdapterDeviceKind,
            LocalModelRuntimeAdapterDeviceObservation.IsCpuDeviceKind(normalizedAdapterDeviceKind),
            LocalModelRuntimeAdapterDeviceObservation.IsGpuDeviceKind(normalizedAdapterDeviceKind),
            findingPrefix);

        return Create(runtimeOffloadEvidence, observation, findingPrefix);
    }

    /// <summary>
    /// Creates adapter selection evidence from the reviewed GGUF runtime offload protocol gate and reviewed adapter device observation.
    /// </summary>
    public static LocalGgufManagedRuntimeAdapterPreflightEvidence Create(
        LocalWorkerProtocolRuntimeOffloadEvidence runtimeOffloadEvidence,
        LocalModelRuntimeAdapterDeviceObservation adapterObservation,
        string findingPrefix,
        IReadOnlyList<string>? selectionFindings = null)
    {
        // Only the offload evidence is null-checked. A null adapter observation is replaced by a
        // default-constructed one below instead of throwing.
        ArgumentNullException.ThrowIfNull(runtimeOffloadEvidence);

        var findings = new List<string>();
        // Upstream findings are carried forward, and acceptance at the end depends only on the
        // findings count being zero. Any upstream finding therefore rejects this preflight as
        // well.
        findings.AddRange(runtimeOffloadEvidence.Findings);
        if (runtimeOffloadEvidence.IsAccepted is false)
        {
            findings.Add(findingPrefix + ": runtime offload protocol evidence must be accepted before managed GGUF adapter device preflight.");
        }

        var observation = adapterObservation ?? new LocalModelRuntimeAdapterDeviceObservation();
        var observed = observation.DeviceKind;
        if (observation.EvidencePresent is false)
        {
            findings.Add(findingPrefix + ": managed GGUF adapter selection requires reviewed runtime adapter device-use evidence.");
        }

        if (observation.IsAccepted is false)
        {
            findings.Add(findingPrefix + ": managed GGUF adapter selection produced malformed runtime adapter device-use evidence.");
        }

        // The supported-kind check runs only when evidence is present, so absent evidence does not
        // also produce an unsupported-kind finding.
        if (observation.EvidencePresent && LocalModelRuntimeAdapterDeviceObservation.IsSupportedDeviceKind(observed) is false)
        {
            findings.Add(findingPrefix + ": managed GGUF adapter device preflight requires device kind Cpu or Gpu.");
        }

        // The parse is case-sensitive. If the preference fails to parse, neither the GPU-required
        // rule nor the CPU-only rule is applied, and identity checks treat the request as not
        // GPU-required.
        var validOffloadPreference = Enum.TryParse(
            runtimeOffloadEvidence.RuntimeOffload.Preference,
            ignoreCase: false,
            out LocalModelRuntimeOffloadPreference preference);
        if (validOffloadPreference && preference == LocalModelRuntimeOffloadPreference.GpuRequired && observation.GpuExecutionObserved is false)
        {
            findings.Add(findingPrefix + ": GPU-required runtime offload requires a reviewed GPU-capable adapter path before managed GGUF runtime allocation; current adapter device kind is " + (string.IsNullOrWhiteSpace(observed) ? "missing" : observed) + ".");
        }

        if (validOffloadPreference && preference == LocalModelRuntimeOffloadPreference.CpuOnly && observation.GpuExecutionObserved)
        {
            findings.Add(findingPrefix + ": CPU-only runtime offload cannot select a GPU adapter path before managed GGUF runtime allocation.");
        }

        AddAdapterIdentityFindings(runtimeOffloadEvidence.RuntimeOffload, observation, findingPrefix, validOffloadPreference && preference == LocalModelRuntimeOffloadPreference.GpuRequired, findings);

        // Selection and observation findings are appended only when something has already failed.
        // They explain a rejection but cannot cause one on their own.
        if (findings.Count > 0)
        {
            if (selectionFindings is not null)
            {
                findings.AddRange(selectionFindings.Where(finding => string.IsNullOrWhiteSpace(finding) is false));
            }

            findings.AddRange(observation.Findings);
        }

        // An ordinal Distinct drops repeated messages, such as one raised both upstream and here,
        // and keeps first-occurrence order.
        return new LocalGgufManagedRuntimeAdapterPreflightEvidence(
            findings.Count is 0,
            observation,
            findings.Distinct(StringComparer.Ordinal).ToList());
    }

    private static void AddAdapterIdentityFindings(
        LocalWorkerProtocolRuntimeOffload runtimeOffload,
        LocalModelRuntimeAdapterDeviceObservation observation,
        string findingPrefix,
        bool gpuRequired,
        ICollection<string> findings)
    {
        // Without device-use evidence there is no observed identity to compare, and the
        // missing-evidence finding has already been recorded.
        if (observation.EvidencePresent is false)
        {
            return;
        }

        // GPU-required offload needs both preferred IDs to be present, even before they are
        // matched.
        if (gpuRequired && string.IsNullOrWhiteSpace(runtimeOffload.PreferredBackendId))
        {
            findings.Add(findingPrefix + ": GPU-required managed GGUF adapter preflight requires a reviewed preferred backend ID before model allocation.");
        }

        if (gpuRequired && string.IsNullOrWhiteSpace(runtimeOffload.PreferredDeviceId))
        {
            findings.Add(findingPrefix + ": GPU-required managed GGUF adapter preflight requires a reviewed preferred backend-local device ID before model allocation.");
        }

        // A non-blank preferred ID must equal the observed ID after trimming, ignoring case. For
        // example, preferred " CUDA0 " matches observed "cuda0".
        if (string.IsNullOrWhiteSpace(runtimeOffload.PreferredBackendId) is false
            && RuntimeSelectionIdMatches(runtimeOffload.PreferredBackendId, observation.BackendId) is false)
        {
            findings.Add(findingPrefix + ": managed GGUF adapter selected backend ID must match preferred backend ID '" + runtimeOffload.PreferredBackendId.Trim() + "' before model allocation.");
        }

        if (string.IsNullOrWhiteSpace(runtimeOffload.PreferredDeviceId) is false
            && RuntimeSelectionIdMatches(runtimeOffload.PreferredDeviceId, observation.DeviceId) is false)
        {
            findings.Add(findingPrefix + ": managed GGUF adapter selected backend-local device ID must match preferred device ID '" + runtimeOffload.PreferredDeviceId.Trim() + "' before model allocation.");
        }
    }

    /// <summary>
    /// A blank preferred ID places no constraint. A null observed ID never matches a non-blank
    /// preferred ID, because Equals against null returns false.
    /// </summary>
    private static bool RuntimeSelectionIdMatches(string preferredId, string observedId)
    {
        if (string.IsNullOrWhiteSpace(preferredId))
        {
            return true;
        }

        return string.Equals(preferredId.Trim(), observedId?.Trim(), StringComparison.OrdinalIgnoreCase);
    }
}

/// <summary>
/// Evidence for terminal runtime device-use reconciliation fixed before runtime generation.
/// </summary>
public sealed record LocalGgufManagedRuntimeTerminalDeviceEvidence(
    bool IsAccepted,
    LocalModelRuntimeAdapterDeviceObservation AdapterObservation,
    IReadOnlyList<string> Findings)
{
    /// <summary>
    /// Chooses the terminal device-use observation allowed for runtime/contract callers.
    /// </summary>
    public static LocalGgufManagedRuntimeTerminalDeviceEvidence Create(
        LocalModelRuntimeAdapterDeviceObservation selectedObservation,
        LocalModelRuntimeAdapterDeviceObservation generationObservation,
        bool runtimeGenerationReturned,
        bool completedTokenEvidenceAccepted,
        int completedReadOnlyTokenCount,
        int emittedTokenEventCount,
        string findingPrefix)
    {
        // Null inputs are replaced with default observations so the checks below can read
        // properties without null guards.
        var selected = selectedObservation ?? new LocalModelRuntimeAdapterDeviceObservation();
        var generation = generationObservation ?? new LocalModelRuntimeAdapterDeviceObservation();
        var findings = new List<string>();

        // With no accepted, present selection there is nothing to reconcile. The selection is
        // returned unchanged, carrying its own acceptance and no findings.
        if (selected.IsAccepted is false || selected.EvidencePresent is false)
        {
            return new LocalGgufManagedRuntimeTerminalDeviceEvidence(
                selected.IsAccepted,
                selected,
                findings);
        }

        // Before generation returns, the selected execution flags describe intent, not execution,
        // so a cleared copy is returned. IsAccepted stays true here and in later branches; those
        // findings explain the downgrade rather than reject the result.
        if (runtimeGenerationReturned is false
            && (selected.CpuExecutionObserved || selected.GpuExecutionObserved))
        {
            findings.Add(findingPrefix + ": selected adapter evidence is not runtime execution evidence until managed GGUF generation returns.");
            return new LocalGgufManagedRuntimeTerminalDeviceEvidence(
                IsAccepted: true,
                AdapterObservation: WithoutExecutionObservation(selected, findingPrefix),
                Findings: findings);
        }

        // Acceptance here mirrors generation.IsAccepted. An unaccepted generation observation
        // rejects the result, while an accepted but absent one still yields acceptance with the
        // downgraded selection.
        if (generation.IsAccepted is false || generation.EvidencePresent is false)
        {
            findings.Add(findingPrefix + ": completed generation result must provide reviewed runtime device-use evidence before execution can be claimed.");
            findings.AddRange(generation.Findings);
            return new LocalGgufManagedRuntimeTerminalDeviceEvidence(
                generation.IsAccepted,
                WithoutExecutionObservation(selected, findingPrefix),
                findings.Distinct(StringComparer.Ordinal).ToList());
        }

        // A generation observation from a different device kind, backend or device cannot be
        // credited to the selected adapter.
        if (RuntimeObservationMatchesSelectedAdapter(selected, generation) is false)
        {
            findings.Add(findingPrefix + ": completed generation runtime device-use evidence must match selected adapter identity before execution can be claimed.");
            findings.AddRange(generation.Findings);
            return new LocalGgufManagedRuntimeTerminalDeviceEvidence(
                IsAccepted: true,
                AdapterObservation: WithoutExecutionObservation(selected, findingPrefix),
                Findings: findings.Distinct(StringComparer.Ordinal).ToList());
        }

        // All three conditions must hold. Accepted token evidence with 0 emitted token events, for
        // instance, is not enough.
        var actualExecutionTokenEvidenceAccepted = completedTokenEvidenceAccepted
            && completedReadOnlyTokenCount > 0
            && emittedTokenEventCount > 0;
        // Only a GPU claim needs token backing; CPU execution reaches the pass-through below
        // without it.
        if (generation.GpuExecutionObserved && actualExecutionTokenEvidenceAccepted is false)
        {
            findings.Add(findingPrefix + ": selected GPU adapter evidence is retained without an actual GPU execution claim until completed token evidence, emitted token evidence, and generation device-use evidence are accepted.");
            return new LocalGgufManagedRuntimeTerminalDeviceEvidence(
                IsAccepted: true,
                AdapterObservation: WithoutExecutionObservation(selected, findingPrefix),
                Findings: findings);
        }

        // This is the single path that returns the generation observation itself, flags included.
        if (generation.CpuExecutionObserved || generation.GpuExecutionObserved)
        {
            return new LocalGgufManagedRuntimeTerminalDeviceEvidence(
                IsAccepted: true,
                AdapterObservation: generation,
                Findings: findings);
        }

        // Reaching this point means a matching, accepted generation observation that claims
        // neither CPU nor GPU execution.
        findings.Add(findingPrefix + ": completed generation runtime device-use evidence did not report CPU or GPU execution.");
        return new LocalGgufManagedRuntimeTerminalDeviceEvidence(
            IsAccepted: true,
            AdapterObservation: WithoutExecutionObservation(selected, findingPrefix),
            Findings: findings);
    }

    private static bool RuntimeObservationMatchesSelectedAdapter(
        LocalModelRuntimeAdapterDeviceObservation selected,
        LocalModelRuntimeAdapterDeviceObservation generation)
    {
        // Device kind must match exactly, with ordinal comparison. Backend and device IDs use the
        // lenient match, where a blank selected ID accepts any generation ID.
        return string.Equals(selected.DeviceKind, generation.DeviceKind, StringComparison.Ordinal)
            && RuntimeSelectionIdMatches(selected.BackendId, generation.BackendId)
            && RuntimeSelectionIdMatches(selected.DeviceId, generation.DeviceId);
    }

    /// <summary>
    /// Same rule as the preflight matcher: blank means unconstrained, otherwise the comparison is
    /// trimmed and case-insensitive.
    /// </summary>
    private static bool RuntimeSelectionIdMatches(string selectedId, string observedId)
    {
        if (string.IsNullOrWhiteSpace(selectedId))
        {
            return true;
        }

        return string.Equals(selectedId.Trim(), observedId?.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Rebuilds the observation through Create with both execution flags false, keeping name,
    /// backend, ordinal and ID fields. Callers still see which adapter was selected, without an
    /// execution claim.
    /// </summary>
    private static LocalModelRuntimeAdapterDeviceObservation WithoutExecutionObservation(
        LocalModelRuntimeAdapterDeviceObservation observation,
        string findingPrefix)
    {
        return LocalModelRuntimeAdapterDeviceObservation.Create(
            observation.EvidencePresent,
            observation.DeviceKind,
            cpuExecutionObserved: false,
            gpuExecutionObserved: false,
            findingPrefix,
            observation.DeviceName,
            observation.BackendName,
            observation.DeviceOrdinal,
            observation.BackendId,
            observation.DeviceId);
    }
}
