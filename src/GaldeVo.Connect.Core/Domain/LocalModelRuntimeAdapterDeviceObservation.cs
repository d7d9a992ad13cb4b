/*
 * Turns a reported runtime adapter device-use observation into an immutable record that carries an
 * acceptance flag and human-readable findings. Create trims every optional string to empty, fills
 * CPU defaults when CPU execution is observed on kind Cpu, then runs checks that each clear
 * acceptance and append a prefixed finding. It finishes with at most one summary finding, added
 * only when the result is still accepted. CreateCpuObserved and CreateGpuObserved fix the
 * evidence, kind and execution flags and then delegate to Create.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System;

/// <summary>
/// Represents reviewed runtime adapter device-use evidence.
/// This is a gate-local observation model and does not start a runtime, model,
/// chat, CPU workload, GPU workload, provider call, upload, render, parse, or external command.
/// </summary>
public sealed record LocalModelRuntimeAdapterDeviceObservation
{
    /// <summary>
    /// Kinds are matched ordinally and case-sensitively against the trimmed input, so " Cpu " is
    /// accepted but "cpu" is unsupported.
    /// </summary>
    public const string CpuDeviceKind = "Cpu";
    public const string GpuDeviceKind = "Gpu";
    /// <summary>
    /// These defaults are applied only when CPU execution is observed with kind Cpu, either in
    /// Create or by CreateCpuObserved before it calls Create.
    /// </summary>
    public const string DefaultCpuDeviceName = "Managed CPU";
    public const string DefaultCpuBackendName = ".NET managed CPU";
    public const string DefaultCpuBackendId = "solvelia.lmruntime.cpu-managed";
    public const string DefaultCpuDeviceId = "cpu:managed:default";

    /// <summary>
    /// Defaults to true, so an instance built with an object initializer instead of Create counts
    /// as accepted whatever its other fields hold.
    /// </summary>
    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; } = true;

    [Display(Name = "Evidence Present")]
    public bool EvidencePresent { get; init; }

    [Display(Name = "Device Kind")]
    public string DeviceKind { get; init; } = string.Empty;

    [Display(Name = "Device Name")]
    public string DeviceName { get; init; } = string.Empty;

    [Display(Name = "Backend Name")]
    public string BackendName { get; init; } = string.Empty;

    [Display(Name = "Backend ID")]
    public string BackendId { get; init; } = string.Empty;

    [Display(Name = "Device ID")]
    public string DeviceId { get; init; } = string.Empty;

    /// <summary>
    /// Kept as free text and only trimmed; no check or default is ever applied to it.
    /// </summary>
    [Display(Name = "Device Ordinal")]
    public string DeviceOrdinal { get; init; } = string.Empty;

    /// <summary>
    /// True when any one of the five identity strings is non-blank; DeviceKind is not part of this
    /// test. A CPU-observed result from Create always has defaults filled in, so this is true for
    /// it.
    /// </summary>
    [Display(Name = "Device Identity Present")]
    public bool DeviceIdentityPresent =>
        !string.IsNullOrWhiteSpace(DeviceName)
        || !string.IsNullOrWhiteSpace(BackendName)
        || !string.IsNullOrWhiteSpace(BackendId)
        || !string.IsNullOrWhiteSpace(DeviceId)
        || !string.IsNullOrWhiteSpace(DeviceOrdinal);

    [Display(Name = "CPU Execution Observed")]
    public bool CpuExecutionObserved { get; init; }

    [Display(Name = "GPU Execution Observed")]
    public bool GpuExecutionObserved { get; init; }

    /// <summary>
    /// Create never sets this, so every instance keeps this default text.
    /// </summary>
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Runtime Adapter Device-Use Observation";

    /// <summary>
    /// Can stay empty even after Create: with no evidence and no execution observed, no check fires
    /// and no summary is added, yet the result is accepted.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>Creates a reviewed runtime adapter device-use evidence result.</summary>
    /// <param name="evidencePresent">
    /// Indicates whether reviewed runtime adapter device-use evidence is present.
    /// </param>
    /// <param name="deviceKind">Optional observed device kind, for example Cpu or Gpu.</param>
    /// <param name="cpuExecutionObserved">
    /// Indicates whether CPU execution was observed for the reviewed behavior.
    /// </param>
    /// <param name="gpuExecutionObserved">
    /// Indicates whether GPU execution was observed for the reviewed behavior.
    /// </param>
    /// <param name="findingPrefix">
    /// The prefix to use when composing reviewed runtime adapter device-use findings.
    /// </param>
    /// <param name="deviceName">Optional observed display-safe device name.</param>
    /// <param name="backendName">Optional observed display-safe backend name.</param>
    /// <param name="deviceOrdinal">Optional observed display-safe device ordinal.</param>
    /// <returns>The deterministic device-use observation result.</returns>
    public static LocalModelRuntimeAdapterDeviceObservation Create(
        bool evidencePresent,
        string? deviceKind,
        bool cpuExecutionObserved,
        bool gpuExecutionObserved,
        string findingPrefix,
        string? deviceName = null,
        string? backendName = null,
        string? deviceOrdinal = null,
        string? backendId = null,
        string? deviceId = null)
    {
        // Blank or null inputs become empty strings, so later checks and stored fields never see
        // null or surrounding whitespace.
        var normalizedDeviceKind = string.IsNullOrWhiteSpace(deviceKind) ? string.Empty : deviceKind.Trim();
        var normalizedDeviceName = string.IsNullOrWhiteSpace(deviceName) ? string.Empty : deviceName.Trim();
        var normalizedBackendName = string.IsNullOrWhiteSpace(backendName) ? string.Empty : backendName.Trim();
        var normalizedDeviceOrdinal = string.IsNullOrWhiteSpace(deviceOrdinal) ? string.Empty : deviceOrdinal.Trim();
        var normalizedBackendId = string.IsNullOrWhiteSpace(backendId) ? string.Empty : backendId.Trim();
        var normalizedDeviceId = string.IsNullOrWhiteSpace(deviceId) ? string.Empty : deviceId.Trim();
        var findings = new List<string>();
        var isAccepted = true;
        // Computed once from the trimmed kind; the kind itself is not changed later, so this stays
        // valid.
        var isSupportedDeviceKind = IsSupportedDeviceKind(normalizedDeviceKind);

        // Defaults are filled before the GPU checks run. If both CPU and GPU execution are
        // reported with kind Cpu, the name, backend and ID checks pass, and only the GPU kind
        // check at 139 fails.
        if (cpuExecutionObserved && IsCpuDeviceKind(normalizedDeviceKind))
        {
            normalizedDeviceName = string.IsNullOrWhiteSpace(normalizedDeviceName)
                ? DefaultCpuDeviceName
                : normalizedDeviceName;
            normalizedBackendName = string.IsNullOrWhiteSpace(normalizedBackendName)
                ? DefaultCpuBackendName
                : normalizedBackendName;
            normalizedBackendId = string.IsNullOrWhiteSpace(normalizedBackendId)
                ? DefaultCpuBackendId
                : normalizedBackendId;
            normalizedDeviceId = string.IsNullOrWhiteSpace(normalizedDeviceId)
                ? DefaultCpuDeviceId
                : normalizedDeviceId;
        }

        // Overlaps with the check at 169: CPU execution without evidence adds both findings. For
        // example, evidencePresent false with cpuExecutionObserved true gives two findings and
        // skips the kind checks.
        if (!evidencePresent && (cpuExecutionObserved || gpuExecutionObserved))
        {
            isAccepted = false;
            findings.Add(findingPrefix + ": observed execution requires reviewed runtime adapter device-use evidence.");
        }

        // The else-if keeps a blank kind to one finding instead of also reporting it as
        // unsupported.
        if (evidencePresent && string.IsNullOrWhiteSpace(normalizedDeviceKind))
        {
            isAccepted = false;
            findings.Add(findingPrefix + ": reviewed runtime adapter device-use evidence requires device kind Cpu or Gpu.");
        }
        else if (evidencePresent && !isSupportedDeviceKind)
        {
            isAccepted = false;
            findings.Add(findingPrefix + ": reviewed runtime adapter device kind must be Cpu or Gpu.");
        }

        // Applies even without evidence. Blank kind with evidence and GPU observed adds this
        // finding after the one at 128.
        if (gpuExecutionObserved && !IsGpuDeviceKind(normalizedDeviceKind))
        {
            isAccepted = false;
            findings.Add(findingPrefix + ": GPU execution observation requires device kind Gpu.");
        }

        // GPU fields get no defaults, and each missing one adds its own finding.
        // CreateGpuObserved("X", "A", "B") yields two findings, for backend ID and device ID, and
        // is rejected.
        if (gpuExecutionObserved && string.IsNullOrWhiteSpace(normalizedDeviceName))
        {
            isAccepted = false;
            findings.Add(findingPrefix + ": GPU execution observation requires display-safe GPU device name.");
        }

        if (gpuExecutionObserved && string.IsNullOrWhiteSpace(normalizedBackendName))
        {
            isAccepted = false;
            findings.Add(findingPrefix + ": GPU execution observation requires display-safe GPU backend name.");
        }

        if (gpuExecutionObserved && string.IsNullOrWhiteSpace(normalizedBackendId))
        {
            isAccepted = false;
            findings.Add(findingPrefix + ": GPU execution observation requires display-safe runtime backend ID.");
        }

        if (gpuExecutionObserved && string.IsNullOrWhiteSpace(normalizedDeviceId))
        {
            isAccepted = false;
            findings.Add(findingPrefix + ": GPU execution observation requires display-safe backend-local device ID.");
        }

        if (cpuExecutionObserved && !evidencePresent)
        {
            isAccepted = false;
            findings.Add(findingPrefix + ": CPU execution observation requires reviewed runtime adapter device-use evidence.");
        }

        // Only accepted results get a summary, with GPU taking priority over CPU and CPU over
        // evidence alone. An accepted result that reports both CPU and GPU execution is summarized
        // as GPU only.
        if (isAccepted && gpuExecutionObserved)
        {
            findings.Add(findingPrefix + ": runtime adapter observed GPU execution.");
        }
        else if (isAccepted && cpuExecutionObserved)
        {
            findings.Add(findingPrefix + ": runtime adapter observed CPU execution.");
        }
        else if (isAccepted && evidencePresent)
        {
            findings.Add(findingPrefix + ": runtime adapter device-use evidence is present without an execution observation.");
        }

        // The local findings list is exposed through the read-only interface; no copy is made
        // here.
        return new LocalModelRuntimeAdapterDeviceObservation
        {
            IsAccepted = isAccepted,
            EvidencePresent = evidencePresent,
            DeviceKind = normalizedDeviceKind,
            DeviceName = normalizedDeviceName,
            BackendName = normalizedBackendName,
            BackendId = normalizedBackendId,
            DeviceId = normalizedDeviceId,
            DeviceOrdinal = normalizedDeviceOrdinal,
            CpuExecutionObserved = cpuExecutionObserved,
            GpuExecutionObserved = gpuExecutionObserved,
            Findings = findings
        };
    }

    /// <summary>
    /// Evidence, kind Cpu and the CPU flag are fixed, so none of Create's rejection checks can fire
    /// and the result is always accepted with a CPU summary. Non-blank arguments are passed
    /// untrimmed, and Create trims them.
    /// </summary>
    public static LocalModelRuntimeAdapterDeviceObservation CreateCpuObserved(
        string findingPrefix,
        string? deviceName = null,
        string? backendName = null,
        string? deviceOrdinal = null,
        string? backendId = null,
        string? deviceId = null)
    {
        // Substituting defaults here duplicates Create's own CPU defaulting; either path yields
        // the same stored values.
        return Create(
            evidencePresent: true,
            deviceKind: CpuDeviceKind,
            cpuExecutionObserved: true,
            gpuExecutionObserved: false,
            findingPrefix,
            deviceName: string.IsNullOrWhiteSpace(deviceName) ? DefaultCpuDeviceName : deviceName,
            backendName: string.IsNullOrWhiteSpace(backendName) ? DefaultCpuBackendName : backendName,
            deviceOrdinal,
            backendId: string.IsNullOrWhiteSpace(backendId) ? DefaultCpuBackendId : backendId,
            deviceId: string.IsNullOrWhiteSpace(deviceId) ? DefaultCpuDeviceId : deviceId);
    }

    /// <summary>
    /// The name and backend parameters are non-nullable, but blank values still pass through to
    /// Create, which rejects them with findings. A missing backendId or deviceId also leads to
    /// rejection.
    /// </summary>
    public static LocalModelRuntimeAdapterDeviceObservation CreateGpuObserved(
        string findingPrefix,
        string deviceName,
        string backendName,
        string? deviceOrdinal = null,
        string? backendId = null,
        string? deviceId = null)
    {
        return Create(
            evidencePresent: true,
            deviceKind: GpuDeviceKind,
            cpuExecutionObserved: false,
            gpuExecutionObserved: true,
            findingPrefix,
            deviceName: deviceName,
            backendName: backendName,
            deviceOrdinal,
            backendId: backendId,
            deviceId: deviceId);
    }

    /// <summary>
    /// Exact ordinal equality; null or differently cased input returns false.
    /// </summary>
    public static bool IsCpuDeviceKind(string? deviceKind)
    {
        return string.Equals(deviceKind, CpuDeviceKind, StringComparison.Ordinal);
    }

    public static bool IsGpuDeviceKind(string? deviceKind)
    {
        return string.Equals(deviceKind, GpuDeviceKind, StringComparison.Ordinal);
    }

    /// <summary>
    /// Only the two exact constants count as supported; anything else supplied with evidence is
    /// rejected by Create.
    /// </summary>
    public static bool IsSupportedDeviceKind(string? deviceKind)
    {
        return IsCpuDeviceKind(deviceKind)
            || IsGpuDeviceKind(deviceKind);
    }
}
