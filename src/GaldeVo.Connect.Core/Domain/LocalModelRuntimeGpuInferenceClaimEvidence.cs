using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Reports read-only evidence required before any GPU-backed inference claim.
/// Device presence and runtime-selected device labels remain diagnostic-only; this record does not add model loading,
/// token generation, handles, pointers, prompt storage, or runtime mutation.
/// </summary>
public sealed record LocalModelRuntimeGpuInferenceClaimEvidence
{
    /// <summary>
    /// Gets whether every required actual GPU-inference evidence item is present.
    /// </summary>
    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    /// <summary>
    /// Gets whether final terminal token or completion evidence is present.
    /// </summary>
    [Display(Name = "Terminal Token Evidence Present")]
    public bool TerminalTokenEvidencePresent { get; init; }

    /// <summary>
    /// Gets whether a completed read-only token result is present.
    /// </summary>
    [Display(Name = "Completed Token Result Present")]
    public bool CompletedTokenResultPresent { get; init; }

    /// <summary>
    /// Gets whether ordered emitted-token observations are present.
    /// </summary>
    [Display(Name = "Ordered Token Observation Present")]
    public bool OrderedTokenObservationPresent { get; init; }

    /// <summary>
    /// Gets whether comparison between completed token result and emitted observations succeeded.
    /// </summary>
    [Display(Name = "Completed Token Comparison Accepted")]
    public bool CompletedTokenComparisonAccepted { get; init; }

    /// <summary>
    /// Gets whether accepted runtime device-use evidence is present.
    /// </summary>
    [Display(Name = "Runtime Device Use Evidence Accepted")]
    public bool RuntimeDeviceUseEvidenceAccepted { get; init; }

    /// <summary>
    /// Gets whether accepted runtime device-use evidence proves actual GPU execution.
    /// </summary>
    [Display(Name = "Actual GPU Execution Evidence Present")]
    public bool ActualGpuExecutionEvidencePresent { get; init; }

    /// <summary>
    /// Gets the bounded claim surface these evidence fields protect.
    /// </summary>
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Actual GGUF GPU Inference Claim";

    /// <summary>
    /// Gets deterministic findings describing missing or rejected evidence.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];

    /// <summary>
    /// Creates explicit missing-evidence state when neither terminal tokens nor runtime device-use evidence is available.
    /// </summary>
    public static LocalModelRuntimeGpuInferenceClaimEvidence CreateMissing(
        string findingPrefix = "Runtime GGUF GPU inference claim")
    {
        // Every input is false and no device-use evidence is passed, so the result is never
        // accepted and carries all five missing-evidence findings.
        return Create(
            terminalTokenEvidencePresent: false,
            completedTokenResultPresent: false,
            orderedTokenObservationPresent: false,
            completedTokenComparisonAccepted: false,
            deviceUseEvidence: null,
            findingPrefix: findingPrefix);
    }

    /// <summary>
    /// Creates evidence state from terminal token presence while preserving missing evidence for compatibility callers
    /// that do not yet provide the complete token/device evidence set.
    /// </summary>
    public static LocalModelRuntimeGpuInferenceClaimEvidence CreateFromTerminalTokenEvidence(
        bool terminalTokenEvidencePresent,
        string findingPrefix = "Runtime GGUF GPU inference claim")
    {
        // Even when terminal token evidence is present, the other token inputs are false and
        // device-use evidence is null, so this path can never produce an accepted claim.
        return Create(
            terminalTokenEvidencePresent: terminalTokenEvidencePresent,
            completedTokenResultPresent: false,
            orderedTokenObservationPresent: false,
            completedTokenComparisonAccepted: false,
            deviceUseEvidence: null,
            findingPrefix: findingPrefix);
    }

    /// <summary>
    /// Creates evidence state from completed runtime tokens and runtime device-use evidence.
    /// </summary>
    public static LocalModelRuntimeGpuInferenceClaimEvidence Create(
        bool terminalTokenEvidencePresent,
        bool completedTokenResultPresent,
        bool orderedTokenObservationPresent,
        bool completedTokenComparisonAccepted,
        LocalModelRuntimeDeviceUseEvidence? deviceUseEvidence,
        string findingPrefix = "Runtime GGUF GPU inference claim")
    {
        // Findings from the device-use evidence come first, so they appear ahead of this record's
        // own findings in the final ordered list.
        var findings = new List<string>();
        if (deviceUseEvidence is not null)
        {
            findings.AddRange(deviceUseEvidence.Findings);
        }

        // All three device-use conditions must hold; an accepted device-use record that does not
        // allow a GPU execution claim, or that lacks actual GPU execution evidence, still counts
        // as not accepted here.
        var runtimeDeviceUseEvidenceAccepted = deviceUseEvidence?.IsAccepted == true
            && deviceUseEvidence.GpuExecutionClaimAllowed
            && deviceUseEvidence.ActualGpuExecutionEvidencePresent;

        // Each missing input adds its own finding, so the findings explain every reason for
        // rejection rather than only the first one.
        if (!terminalTokenEvidencePresent)
        {
            findings.Add($"{findingPrefix}: reviewed terminal token evidence from a completed local runtime session is required.");
        }

        if (!completedTokenResultPresent)
        {
            findings.Add($"{findingPrefix}: completed read-only token result is required.");
        }

        if (!orderedTokenObservationPresent)
        {
            findings.Add($"{findingPrefix}: ordered emitted-token observations are required.");
        }

        if (!completedTokenComparisonAccepted)
        {
            // A completed result and ordered observations can both be present while this
            // comparison is still false, and it is checked separately.
            findings.Add($"{findingPrefix}: emitted token IDs must be compared with the completed read-only token result before a terminal completion claim.");
        }

        // The same finding covers a null device-use record and a rejected one, so the two cases
        // cannot be told apart from this finding alone.
        if (!runtimeDeviceUseEvidenceAccepted)
        {
            findings.Add($"{findingPrefix}: accepted runtime device-use evidence with actual GPU execution is required.");
        }

        // Acceptance is the conjunction of all five inputs; if a new evidence input is added, it
        // needs its own finding above as well as a term here.
        return new LocalModelRuntimeGpuInferenceClaimEvidence
        {
            IsAccepted = terminalTokenEvidencePresent
                && completedTokenResultPresent
                && orderedTokenObservationPresent
                && completedTokenComparisonAccepted
                && runtimeDeviceUseEvidenceAccepted,
            TerminalTokenEvidencePresent = terminalTokenEvidencePresent,
            CompletedTokenResultPresent = completedTokenResultPresent,
            OrderedTokenObservationPresent = orderedTokenObservationPresent,
            CompletedTokenComparisonAccepted = completedTokenComparisonAccepted,
            RuntimeDeviceUseEvidenceAccepted = runtimeDeviceUseEvidenceAccepted,
            ActualGpuExecutionEvidencePresent = deviceUseEvidence?.ActualGpuExecutionEvidencePresent == true,
            Findings = findings.Where(static finding => !string.IsNullOrWhiteSpace(finding))
                .Distinct(StringComparer.Ordinal)
                .ToList(),
        };
    }
}
