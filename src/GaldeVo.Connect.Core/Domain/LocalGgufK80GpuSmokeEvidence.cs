/*
 * Turns an already computed actual-GPU smoke-test record into a K80-specific verdict. Create
 * copies the adapter identifiers from that record, checks the device name for "K80" and the
 * backend name or id for "CUDA", and passes only when the upstream record passed and both checks
 * hold. An upstream Blocked state carries over as Blocked, and every other failing case stays
 * Pending. Findings explain the outcome with messages prefixed by the caller's tag.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

/// <summary>
/// Create sets every property except RequiredFor, which keeps its default text.
/// </summary>
public sealed record LocalGgufK80GpuSmokeEvidence
{
    [Display(Name = "State")]
    public LocalGgufSmokeTestEvidenceState State { get; init; } = LocalGgufSmokeTestEvidenceState.Pending;

    /// <summary>
    /// Derived from State rather than stored, so it can never disagree with State.
    /// </summary>
    [Display(Name = "Is Accepted")]
    public bool IsAccepted => State == LocalGgufSmokeTestEvidenceState.Passed;

    [Display(Name = "K80 Device Matched")]
    public bool K80DeviceMatched { get; init; }

    [Display(Name = "CUDA Backend Matched")]
    public bool CudaBackendMatched { get; init; }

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
    public string RequiredFor { get; init; } = "Required For K80 GPU Runtime Evidence";

    /// <summary>
    /// Create always leaves at least one entry here, because each branch adds a message.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    public static LocalGgufK80GpuSmokeEvidence Create(LocalGgufActualGpuSmokeEvidence actualGpuEvidence, string findingPrefix)
    {
        ArgumentNullException.ThrowIfNull(actualGpuEvidence);
        var runtimeAdapterDeviceName = actualGpuEvidence.RuntimeAdapterDeviceName;
        var runtimeAdapterBackendName = actualGpuEvidence.RuntimeAdapterBackendName;
        var runtimeAdapterBackendId = actualGpuEvidence.RuntimeAdapterBackendId;
        // Ordinal ignore-case substring test, so a name such as "Tesla k80" matches.
        var k80DeviceMatched = runtimeAdapterDeviceName.Contains("K80", StringComparison.OrdinalIgnoreCase);
        // Either source is enough, and both are compared ignoring case, so the differing literal
        // casing makes no difference.
        var cudaBackendMatched = runtimeAdapterBackendName.Contains("CUDA", StringComparison.OrdinalIgnoreCase)
            || runtimeAdapterBackendId.Contains("cuda", StringComparison.OrdinalIgnoreCase);
        var findings = new List<string>();
        // Stays Pending unless upstream is blocked or every K80 check passes.
        var state = LocalGgufSmokeTestEvidenceState.Pending;

        // Tested before IsAccepted so an upstream block is reported as Blocked rather than falling
        // into the Pending branch.
        if (actualGpuEvidence.State == LocalGgufSmokeTestEvidenceState.Blocked)
        {
            findings.Add($"{findingPrefix}: K80 GPU runtime evidence is blocked because actual GPU runtime evidence is blocked.");
            state = LocalGgufSmokeTestEvidenceState.Blocked;
        }
        else if (!actualGpuEvidence.IsAccepted)
        {
            findings.Add($"{findingPrefix}: K80 GPU runtime execution remains unclaimed until actual GPU runtime evidence passes.");
        }
        else
        {
            // Both checks run independently, so a record missing both gets two findings and stays
            // Pending.
            if (!k80DeviceMatched)
            {
                findings.Add($"{findingPrefix}: K80 GPU runtime evidence requires an observed display-safe device name containing K80.");
            }

            if (!cudaBackendMatched)
            {
                findings.Add($"{findingPrefix}: K80 GPU runtime evidence requires observed CUDA backend evidence.");
            }

            // The list is still empty only when both checks matched, since this branch began with
            // no findings.
            if (findings.Count == 0)
            {
                findings.Add($"{findingPrefix}: K80 GPU runtime execution is proven by reviewed CUDA adapter device-use evidence.");
                state = LocalGgufSmokeTestEvidenceState.Passed;
            }
        }

        // The match flags and adapter fields are copied in every branch, so they show the observed
        // values even when State is not Passed.
        return new LocalGgufK80GpuSmokeEvidence
        {
            State = state,
            K80DeviceMatched = k80DeviceMatched,
            CudaBackendMatched = cudaBackendMatched,
            RuntimeAdapterDeviceName = runtimeAdapterDeviceName,
            RuntimeAdapterBackendName = runtimeAdapterBackendName,
            RuntimeAdapterBackendId = runtimeAdapterBackendId,
            RuntimeAdapterDeviceId = actualGpuEvidence.RuntimeAdapterDeviceId,
            RuntimeAdapterDeviceOrdinal = actualGpuEvidence.RuntimeAdapterDeviceOrdinal,
            Findings = findings
        };
    }
}
