/*
 * Compares the CPU/GPU offload plan carried by a worker handoff with the plan from runtime
 * readiness, field by field. Each group of mismatched fields adds one prefixed finding, and
 * acceptance means the list is empty. A missing handoff plan ends the check with a single finding.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Verifies that worker-start and worker-stream handoffs preserve the bounded CPU/GPU offload
/// plan published by runtime readiness, without carrying prompt or model content.
/// </summary>
public sealed record LocalModelWorkerRuntimeOffloadHandoffEvidence
{
    /// <summary>
    /// Computed from Findings on every read, so it cannot disagree with the list.
    /// </summary>
    [Display(Name = "Accepted")]
    public bool IsAccepted => Findings.Count == 0;

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// The prefix marks which handoff, start or stream, produced the findings. The readiness plan
    /// is the reference that the handoff copy must match.
    /// </summary>
    public static LocalModelWorkerRuntimeOffloadHandoffEvidence Create(
        LocalModelRuntimeOffloadPlan? handoffPlan,
        LocalModelRuntimeOffloadPlan readinessPlan,
        string findingPrefix)
    {
        var findings = new List<string>();
        // With no handoff plan there are no fields to compare, so this one finding is returned
        // right away.
        if (handoffPlan is null)
        {
            findings.Add($"{findingPrefix}: runtime offload plan is missing from worker handoff.");
            return new LocalModelWorkerRuntimeOffloadHandoffEvidence
            {
                Findings = findings,
            };
        }

        if (handoffPlan.Preference != readinessPlan.Preference)
        {
            findings.Add($"{findingPrefix}: runtime offload preference does not match runtime readiness.");
        }

        if (handoffPlan.Mode != readinessPlan.Mode)
        {
            findings.Add($"{findingPrefix}: runtime offload mode does not match runtime readiness.");
        }

        // All four booleans share one finding, so only GpuEligible differing still yields the
        // single "boolean evidence" message. The two GPU memory byte counts below are grouped the
        // same way.
        if (handoffPlan.CpuFallbackAllowed != readinessPlan.CpuFallbackAllowed
            || handoffPlan.GpuEligible != readinessPlan.GpuEligible
            || handoffPlan.GpuMemoryRequired != readinessPlan.GpuMemoryRequired
            || handoffPlan.BlocksRuntimeReadiness != readinessPlan.BlocksRuntimeReadiness)
        {
            findings.Add($"{findingPrefix}: runtime offload boolean evidence does not match runtime readiness.");
        }

        if (handoffPlan.RequiredGpuMemoryBytes != readinessPlan.RequiredGpuMemoryBytes
            || handoffPlan.LocalGpuMemoryBytes != readinessPlan.LocalGpuMemoryBytes)
        {
            findings.Add($"{findingPrefix}: runtime offload GPU memory evidence does not match runtime readiness.");
        }

        // The hardware profile source compares ordinally, so a difference only in case is
        // reported.
        if (!string.Equals(
                handoffPlan.HardwareProfileSource,
                readinessPlan.HardwareProfileSource,
                StringComparison.Ordinal))
        {
            findings.Add($"{findingPrefix}: runtime offload hardware profile source does not match runtime readiness.");
        }

        // Ordinal Distinct drops any repeated message and keeps the order in which findings were
        // added.
        return new LocalModelWorkerRuntimeOffloadHandoffEvidence
        {
            Findings = findings.Distinct(StringComparer.Ordinal).ToList(),
        };
    }
}
