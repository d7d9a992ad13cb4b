/*
 * Carries the outcome of one backend selection. On success it holds the chosen backend's ID, kind,
 * capabilities and device; on failure it holds a reason, with backend fields left at their
 * defaults. Diagnostics collects messages in order for both outcomes.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Acceleration;

public sealed class RuntimeSelectionResult
{
    [Display(Name = "Succeeded")]
    public bool Succeeded { get; set; }

    [Display(Name = "Selection Policy")]
    public RuntimeSelectionPolicy Policy { get; set; }

    [Display(Name = "Selected Backend ID")]
    public string SelectedBackendId { get; set; } = string.Empty;

    [Display(Name = "Selected Backend Kind")]
    public RuntimeBackendKind SelectedBackendKind { get; set; } = RuntimeBackendKind.Unknown;

    /// <summary>
    /// Null on failure, and also on success when the chosen probe listed no devices.
    /// </summary>
    [Display(Name = "Selected Device")]
    public RuntimeDeviceDescriptor? SelectedDevice { get; set; }

    [Display(Name = "Selected Capabilities")]
    public RuntimeBackendCapabilities? SelectedCapabilities { get; set; }

    /// <summary>
    /// True only when a GPU or backend-ID preference gave way to a CPU backend; PreferCpu choosing
    /// a non-CPU backend leaves it false.
    /// </summary>
    [Display(Name = "Used CPU Fallback")]
    public bool UsedCpuFallback { get; set; }

    /// <summary>
    /// Empty on success; on failure it equals the first Diagnostics entry.
    /// </summary>
    [Display(Name = "Failure Reason")]
    public string FailureReason { get; set; } = string.Empty;

    [Display(Name = "Diagnostics")]
    public List<string> Diagnostics { get; } = new();
}
