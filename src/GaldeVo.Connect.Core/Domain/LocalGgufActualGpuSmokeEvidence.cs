/*
 * Builds a verdict on whether a local GGUF smoke test proved real GPU execution, based on runtime
 * device-use evidence. Create first uses FromDeviceUse to copy the reported adapter fields. It
 * then sorts the input into one of three cases and sets State and Findings to match. State stays
 * Pending when GPU use is simply not claimed. It becomes Blocked when upstream evidence is
 * rejected or a required GPU detail is missing, and Passed only when every check clears.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalGgufActualGpuSmokeEvidence
{
    [Display(Name = "State")]
    public LocalGgufSmokeTestEvidenceState State { get; init; } = LocalGgufSmokeTestEvidenceState.Pending;
    [Display(Name = "Is Accepted")]
    public bool IsAccepted => State == LocalGgufSmokeTestEvidenceState.Passed;
    [Display(Name = "Actual GPU Execution Evidence Present")]
    public bool ActualGpuExecutionEvidencePresent { get; init; }
    [Display(Name = "Runtime GPU Execution Claim Allowed")]
    public bool RuntimeGpuExecutionClaimAllowed { get; init; }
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
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Actual GPU Runtime Evidence";
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    public static LocalGgufActualGpuSmokeEvidence Create(
        LocalModelRuntimeDeviceUseEvidence runtimeDeviceUseEvidence,
        string findingPrefix)
    {
        // Only the evidence is null-checked; a null findingPrefix concatenates as an empty string
        // under C# rules.
        ArgumentNullException.ThrowIfNull(runtimeDeviceUseEvidence);

        // The adapter fields are copied before any check, so Blocked and Pending results still
        // show what the runtime reported.
        var evidence = FromDeviceUse(runtimeDeviceUseEvidence);
        var findings = new List<string>();
        var smokeState = LocalGgufSmokeTestEvidenceState.Pending;

        // Rejected upstream evidence blocks the result at once, whatever the GPU flags say.
        if (!runtimeDeviceUseEvidence.IsAccepted)
        {
            findings.Add(findingPrefix + ": runtime device-use evidence is blocked, so actual GPU runtime evidence is blocked.");
            smokeState = LocalGgufSmokeTestEvidenceState.Blocked;
        }
        else if (runtimeDeviceUseEvidence.Claim != LocalModelRuntimeDeviceUseClaim.GpuObserved
                 || !runtimeDeviceUseEvidence.ActualGpuExecutionEvidencePresent
                 || !runtimeDeviceUseEvidence.GpuExecutionClaimAllowed)
        {
            findings.Add(findingPrefix + ": actual GPU runtime execution remains unclaimed until reviewed adapter evidence records GPU execution.");
        }
        else
        {
            // Each requirement is checked on its own so every gap gets its own finding; for
            // example, a blank device name and a blank backend name give two findings and Blocked.
            if (!runtimeDeviceUseEvidence.RuntimeAdapterDeviceEvidencePresent)
            {
                findings.Add(findingPrefix + ": actual GPU runtime evidence requires reviewed runtime adapter device-use evidence.");
            }

            if (!LocalModelRuntimeAdapterDeviceObservation.IsGpuDeviceKind(runtimeDeviceUseEvidence.RuntimeAdapterDeviceKind))
            {
                findings.Add(findingPrefix + ": actual GPU runtime evidence requires runtime adapter device kind Gpu.");
            }

            if (string.IsNullOrWhiteSpace(runtimeDeviceUseEvidence.RuntimeAdapterDeviceName))
            {
                findings.Add(findingPrefix + ": actual GPU runtime evidence requires a display-safe GPU device name.");
            }

            if (string.IsNullOrWhiteSpace(runtimeDeviceUseEvidence.RuntimeAdapterBackendName))
            {
                findings.Add(findingPrefix + ": actual GPU runtime evidence requires a display-safe GPU backend name.");
            }

            // The success finding is added only when no gap was found, so a Passed result carries
            // exactly one finding.
            if (findings.Count == 0)
            {
                findings.Add(findingPrefix + ": actual GPU runtime execution is proven by reviewed adapter device-use evidence.");
                smokeState = LocalGgufSmokeTestEvidenceState.Passed;
            }
            else
            {
                smokeState = LocalGgufSmokeTestEvidenceState.Blocked;
            }
        }

        // The with-expression keeps the copied adapter fields and replaces only the verdict and
        // its findings.
        return evidence with
        {
            State = smokeState,
            Findings = findings,
        };
    }

    /// <summary>
    /// Copies the GPU flags and adapter identity fields unchanged; State keeps its Pending default
    /// and Findings stays empty until Create replaces them.
    /// </summary>
    private static LocalGgufActualGpuSmokeEvidence FromDeviceUse(LocalModelRuntimeDeviceUseEvidence evidence)
    {
        return new LocalGgufActualGpuSmokeEvidence
        {
            ActualGpuExecutionEvidencePresent = evidence.ActualGpuExecutionEvidencePresent,
            RuntimeGpuExecutionClaimAllowed = evidence.GpuExecutionClaimAllowed,
            RuntimeAdapterDeviceEvidencePresent = evidence.RuntimeAdapterDeviceEvidencePresent,
            RuntimeAdapterDeviceKind = evidence.RuntimeAdapterDeviceKind,
            RuntimeAdapterDeviceName = evidence.RuntimeAdapterDeviceName,
            RuntimeAdapterBackendName = evidence.RuntimeAdapterBackendName,
            RuntimeAdapterBackendId = evidence.RuntimeAdapterBackendId,
            RuntimeAdapterDeviceId = evidence.RuntimeAdapterDeviceId,
            RuntimeAdapterDeviceOrdinal = evidence.RuntimeAdapterDeviceOrdinal,
        };
    }
}
