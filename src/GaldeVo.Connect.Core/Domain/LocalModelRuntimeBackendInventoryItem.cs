/*
 * Describes one local model runtime backend for display: identity strings, capability and
 * selection flags, native asset lane counts, native asset state, package lanes, devices and
 * findings. Values are set once through init accessors, and strings and lists default to empty.
 * Computed properties turn the flags into readable sentences, while the Display attributes supply
 * the labels. SelectionStatusText reads BackendAvailable and Devices together, so both need to be
 * set for its middle case.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelRuntimeBackendInventoryItem
{
    [Display(Name = "Backend ID")]
    public string BackendId { get; init; } = string.Empty;

    [Display(Name = "Backend Kind")]
    public string BackendKind { get; init; } = string.Empty;

    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    [Display(Name = "Backend API")]
    public string BackendApiName { get; init; } = string.Empty;

    [Display(Name = "Selection Allowed")]
    public bool SelectionAllowed { get; init; }

    [Display(Name = "Selection Requires Accepted Package Lane Readiness")]
    public bool SelectionRequiresAcceptedPackageLaneReadiness { get; init; }

    [Display(Name = "Selection Native Asset Package Lane Count")]
    public int SelectionNativeAssetPackageLaneCount { get; init; }

    [Display(Name = "Selection Package Lane Readiness Accepted Native Asset Package Lane Count")]
    public int SelectionPackageLaneReadinessAcceptedNativeAssetPackageLaneCount { get; init; }

    [Display(Name = "Selection Allowance")]
    public string SelectionAllowanceText =>
        $"Selection allowance: {(SelectionRequiresAcceptedPackageLaneReadiness ? "requires accepted package lane readiness" : "does not require package lane readiness")}; lanes={SelectionNativeAssetPackageLaneCount.ToString(CultureInfo.InvariantCulture)}; accepted={SelectionPackageLaneReadinessAcceptedNativeAssetPackageLaneCount.ToString(CultureInfo.InvariantCulture)}";

    [Display(Name = "Selection Status")]
    public string SelectionStatusText =>
        SelectionAllowed
            ? "Selectable for generation"
            : BackendAvailable || Devices.Count > 0
                ? "Diagnostic-only; blocked for generation"
                : "Unavailable for generation";

    [Display(Name = "Backend Available")]
    public bool BackendAvailable { get; init; }

    [Display(Name = "Supports CPU Only Execution")]
    public bool SupportsCpuOnlyExecution { get; init; }

    [Display(Name = "Supports GPU Execution")]
    public bool SupportsGpuExecution { get; init; }

    [Display(Name = "Hardware Compatibility")]
    public string HardwareCompatibilityText =>
        SupportsCpuOnlyExecution && SupportsGpuExecution
            ? "Maximize compatibility for systems with GPUs and systems without GPUs"
            : SupportsGpuExecution
                ? "Compatibility required for systems with GPUs"
                : SupportsCpuOnlyExecution
                    ? "Compatibility required for systems without GPUs"
                    : "No runtime compatibility claim";

    [Display(Name = "Supports Device Selection")]
    public bool SupportsDeviceSelection { get; init; }

    [Display(Name = "Uses Native Inference")]
    public bool UsesNativeInference { get; init; }

    [Display(Name = "Native Asset State")]
    public string NativeAssetState { get; init; } = string.Empty;

    [Display(Name = "Native Asset Status")]
    public string NativeAssetStatusText =>
        string.IsNullOrWhiteSpace(NativeAssetState)
            ? "Native asset state not reported"
            : NativeAssetState;

    [Display(Name = "Native Asset Package Lanes")]
    public IReadOnlyList<LocalModelRuntimeNativeAssetPackageLane> NativeAssetPackageLanes { get; init; } =
        Array.Empty<LocalModelRuntimeNativeAssetPackageLane>();

    [Display(Name = "Devices")]
    public IReadOnlyList<LocalModelRuntimeDeviceInventoryItem> Devices { get; init; } =
        Array.Empty<LocalModelRuntimeDeviceInventoryItem>();

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
