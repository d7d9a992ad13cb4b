/*
 * Immutable records carry the outcome of a local model hub run and the hardware data for judging
 * whether a model fits a machine. The run result gathers each stage's evidence in one object: hub
 * browse, candidate selection, catalog save, download, activation, provider turn and the streamed
 * events with their generated text. Hardware requirements and a hardware profile use matching
 * fields for CPU threads, memory, disk and GPU memory. Every property has a display name for
 * presentation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Non-nullable strings, lists and nested results start as empty values or fresh instances.
/// Selected candidate, download result and provider turn stay null unless they are set, so null
/// marks a stage with nothing recorded.
/// </summary>
public sealed record LocalModelHubRunWorkflowResult
{
    [Display(Name = "Generated UTC")] public DateTimeOffset GeneratedUtc { get; init; }
    [Display(Name = "Boundary")] public LocalModelHubRunWorkflowBoundary Boundary { get; init; } = new();
    [Display(Name = "Outcome")] public LocalModelHubRunWorkflowOutcome Outcome { get; init; }
    [Display(Name = "Message")] public string Message { get; init; } = string.Empty;
    [Display(Name = "Hub Browse Result")] public LocalModelHubCatalogSearchResult HubBrowseResult { get; init; } = new();
    [Display(Name = "Selected Candidate")] public LocalModelHubCatalogCandidate? SelectedCandidate { get; init; }
    [Display(Name = "Catalog Saved")] public bool CatalogSaved { get; init; }
    [Display(Name = "Selected Catalog Entry ID")] public string SelectedCatalogEntryId { get; init; } = string.Empty;
    [Display(Name = "Download Result")] public LocalModelDownloadResult? DownloadResult { get; init; }
    [Display(Name = "Download Reused Existing Verified Model")] public bool DownloadReusedExistingVerifiedModel { get; init; }
    [Display(Name = "Activation Result")] public LocalModelLifecycleResult ActivationResult { get; init; } = new();
    [Display(Name = "Provider Turn")] public LocalModelProviderTurnStartResult? ProviderTurn { get; init; }
    [Display(Name = "Stream Events")] public IReadOnlyList<LocalModelWorkerStreamEvent> StreamEvents { get; init; } = [];
    [Display(Name = "Progress Phases")] public IReadOnlyList<LocalModelHubRunWorkflowPhaseEvidence> ProgressPhases { get; init; } = [];
    [Display(Name = "Runtime Execution Allowed")] public bool RuntimeExecutionAllowed { get; init; }
    [Display(Name = "Streaming Ready")] public bool StreamingReady { get; init; }
    [Display(Name = "Token Event Count")] public int TokenEventCount { get; init; }
    /// <summary>
    /// Defaults to Blocked, so a result built without setting the terminal kind reports Blocked.
    /// </summary>
    [Display(Name = "Terminal Kind")] public LocalModelWorkerStreamEventKind TerminalKind { get; init; } = LocalModelWorkerStreamEventKind.Blocked;
    [Display(Name = "Generated Text")] public string GeneratedText { get; init; } = string.Empty;
    [Display(Name = "Findings")] public IReadOnlyList<string> Findings { get; init; } = [];
}

/// <summary>
/// Byte amounts are held as long so that sizes above the Int32 range fit.
/// </summary>
public sealed record LocalModelHardwareRequirements
{
    [Display(Name = "Required CPU Threads")] public int RequiredCpuThreads { get; init; }
    [Display(Name = "Required Memory Bytes")] public long RequiredMemoryBytes { get; init; }
    [Display(Name = "Required Disk Bytes")] public long RequiredDiskBytes { get; init; }
    [Display(Name = "Required GPU Memory Bytes")] public long RequiredGpuMemoryBytes { get; init; }
    [Display(Name = "Expected Artifact Size Bytes")] public long ExpectedArtifactSizeBytes { get; init; }
    /// <summary>
    /// Takes the larger of the declared disk need and the artifact size. For example, 2,000,000,000
    /// required and 5,000,000,000 expected gives 5,000,000,000, and two zeros give zero.
    /// </summary>
    [Display(Name = "Effective Disk Bytes")] public long EffectiveDiskBytes => Math.Max(RequiredDiskBytes, ExpectedArtifactSizeBytes);
}

public sealed record LocalModelHardwareProfile
{
    [Display(Name = "CPU Threads")] public int CpuThreads { get; init; }
    [Display(Name = "Available Memory Bytes")] public long AvailableMemoryBytes { get; init; }
    [Display(Name = "Available Disk Bytes")] public long AvailableDiskBytes { get; init; }
    [Display(Name = "GPU Memory Bytes")] public long GpuMemoryBytes { get; init; }
    /// <summary>
    /// Unless set, the source label is "desktop-local-runtime".
    /// </summary>
    [Display(Name = "Profile Source")] public string ProfileSource { get; init; } = "desktop-local-runtime";
}
