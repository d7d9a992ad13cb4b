/*
 * Defines an immutable snapshot of whether a local model runtime is ready, and a fixed catalog of
 * the runtime package identifiers. The readiness record is built with init-only setters. It
 * carries the selected runtime, the stored model artifact and its sidecar files with their hashes
 * and sizes, the worker engine's reported capabilities, and a list of findings. Every property has
 * a Display name, so it can be shown or exported with a readable label. The catalog gathers its
 * package constants into one required list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Being a record, two readiness values compare equal by their property values, but Findings is
/// compared by list reference, not by contents.
/// </summary>
public sealed record LocalModelRuntimeReadiness
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Boundary")]
    public LocalModelRuntimeBoundary Boundary { get; init; } = new();

    [Display(Name = "Gate State")]
    public LocalModelRuntimeGateState GateState { get; init; }

    [Display(Name = "Runtime Kind")]
    public LocalModelRuntimeKind RuntimeKind { get; init; }

    [Display(Name = "Active Entry ID")]
    public string ActiveEntryId { get; init; } = string.Empty;

    [Display(Name = "Model Name")]
    public string ModelName { get; init; } = string.Empty;

    [Display(Name = "Model Format")]
    public LocalModelArtifactFormat ModelFormat { get; init; }

    [Display(Name = "Stored Artifact Relative Path")]
    public string StoredArtifactRelativePath { get; init; } = string.Empty;

    [Display(Name = "Stored Artifact SHA 256")]
    public string StoredArtifactSha256 { get; init; } = string.Empty;

    [Display(Name = "Stored Artifact Byte Count")]
    public long StoredArtifactByteCount { get; init; }

    [Display(Name = "Stored License Sidecar Relative Path")]
    public string StoredLicenseSidecarRelativePath { get; init; } = string.Empty;

    [Display(Name = "Stored License Sidecar SHA 256")]
    public string StoredLicenseSidecarSha256 { get; init; } = string.Empty;

    [Display(Name = "Stored Inventory Sidecar Relative Path")]
    public string StoredInventorySidecarRelativePath { get; init; } = string.Empty;

    [Display(Name = "Stored Inventory Sidecar SHA 256")]
    public string StoredInventorySidecarSha256 { get; init; } = string.Empty;

    [Display(Name = "Runtime Artifact Expectation")]
    public LocalModelRuntimeArtifactExpectation RuntimeArtifactExpectation { get; init; } = new();

    [Display(Name = "Runtime Offload Plan")]
    public LocalModelRuntimeOffloadPlan RuntimeOffloadPlan { get; init; } = new();

    [Display(Name = "Runtime Evidence Receipt SHA 256")]
    public string RuntimeEvidenceReceiptSha256 { get; init; } = string.Empty;

    [Display(Name = "Worker Contract")]
    public string WorkerContract { get; init; } = string.Empty;

    [Display(Name = "Worker Engine Kind")]
    public string WorkerEngineKind { get; init; } = string.Empty;

    /// <summary>
    /// The bool flags default to false, so an unset snapshot reports every capability as
    /// unavailable and runtime execution as not allowed.
    /// </summary>
    [Display(Name = "Worker Engine Available")]
    public bool WorkerEngineAvailable { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Local API Enabled")]
    public bool LocalApiEnabled { get; init; }

    [Display(Name = "Local API Binding")]
    public LocalModelLocalApiBinding LocalApiBinding { get; init; }

    [Display(Name = "Streaming Supported")]
    public bool StreamingSupported { get; init; }

    [Display(Name = "Cancellation Supported")]
    public bool CancellationSupported { get; init; }

    [Display(Name = "Sampling Controls Supported")]
    public bool SamplingControlsSupported { get; init; }

    [Display(Name = "Context Tracking Supported")]
    public bool ContextTrackingSupported { get; init; }

    [Display(Name = "Structured Output Validation Supported")]
    public bool StructuredOutputValidationSupported { get; init; }

    [Display(Name = "Memory Can Override Policy")]
    public bool MemoryCanOverridePolicy { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}

/// <summary>
/// Holds constant identifiers only, with no state or behavior beyond the aggregate list.
/// </summary>
public static class LocalModelRuntimePackageCatalog
{
    [Display(Name = "Current Version")]
    public const string CurrentVersion = "3.3.29";

    [Display(Name = "Acceleration Package ID")]
    public const string AccelerationPackageId = "SOLVELIA.LmRuntime.Acceleration";

    [Display(Name = "GaldeVo Package ID")]
    public const string GaldeVoPackageId = "SOLVELIA.LmRuntime.GaldeVo";

    [Display(Name = "CPU Managed Package ID")]
    public const string CpuManagedPackageId = "SOLVELIA.LmRuntime.Backends.CpuManaged";

    [Display(Name = "CUDA Package ID")]
    public const string CudaPackageId = "SOLVELIA.LmRuntime.Backends.Cuda";

    [Display(Name = "CUDA Native Windows x64 Package ID")]
    public const string CudaNativeWinX64PackageId = "SOLVELIA.LmRuntime.Backends.Cuda.Native.win-x64";

    [Display(Name = "CUDA Legacy K80 Windows x64 Package ID")]
    public const string CudaLegacyK80WinX64PackageId = "SOLVELIA.LmRuntime.Backends.Cuda.LegacyK80.win-x64";

    [Display(Name = "GGUF Package ID")]
    public const string GgufPackageId = "SOLVELIA.LmRuntime.Gguf";

    [Display(Name = "Llama Model Package ID")]
    public const string ModelsLlamaPackageId = "SOLVELIA.LmRuntime.Models.Llama";

    [Display(Name = "Tokenization Package ID")]
    public const string TokenizationPackageId = "SOLVELIA.LmRuntime.Tokenization";

    [Display(Name = "Windows x64 Runtime Identifier")]
    public const string WindowsX64RuntimeIdentifier = "win-x64";

    [Display(Name = "Windows x64 Native Asset Package Path")]
    public const string WindowsX64NativeAssetPackagePath = "runtimes/win-x64/native/";

    [Display(Name = "Required Package IDs")]
    public static IReadOnlyList<string> RequiredPackageIds { get; } =
    [
        AccelerationPackageId,
        GaldeVoPackageId,
        CpuManagedPackageId,
        CudaPackageId,
        CudaNativeWinX64PackageId,
        CudaLegacyK80WinX64PackageId,
        GgufPackageId,
        ModelsLlamaPackageId,
        TokenizationPackageId
    ];
}
