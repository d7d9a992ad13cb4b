/*
 * Holds one snapshot of local GGUF smoke-test evidence as an immutable record whose values are set
 * only through object initializers or with-expressions. Each property carries a DataAnnotations
 * Display attribute with a readable label, so code that reads that metadata can render the packet
 * as labeled rows. Unfilled members fall back to Pending state, empty strings, zero counts, false
 * flags, new nested evidence objects and empty lists, so readers meet no null on them unless a
 * caller assigns one.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Generated record equality compares Items and Findings through the list objects' own Equals,
/// which for arrays means reference identity, so two packets built with separately created but
/// identical arrays are not equal. A with-expression copies members shallowly, so the copy shares
/// its lists and nested evidence objects with the source.
/// </summary>
public sealed record LocalGgufSmokeTestEvidencePacket
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    /// <summary>
    /// Set explicitly to Pending, so a packet created without naming a state reports Pending
    /// whatever numeric value the enum gives its members.
    /// </summary>
    [Display(Name = "Overall State")]
    public LocalGgufSmokeTestEvidenceState OverallState { get; init; } = LocalGgufSmokeTestEvidenceState.Pending;

    [Display(Name = "Summary")]
    public string Summary { get; init; } = string.Empty;

    /// <summary>
    /// Default contract identifier for every packet; an initializer may replace it, and nothing
    /// here checks the value.
    /// </summary>
    [Display(Name = "Worker Contract")]
    public string WorkerContract { get; init; } = "galdevo.runtime.gguf.chat-instruct.v1";

    [Display(Name = "Runtime Gate State")]
    public LocalModelRuntimeGateState RuntimeGateState { get; init; }

    [Display(Name = "Active Model Entry ID")]
    public string ActiveModelEntryId { get; init; } = string.Empty;

    [Display(Name = "Active Model Name")]
    public string ActiveModelName { get; init; } = string.Empty;

    [Display(Name = "Active Model Format")]
    public LocalModelArtifactFormat ActiveModelFormat { get; init; }

    [Display(Name = "Active Model Artifact SHA 256")]
    public string ActiveModelArtifactSha256 { get; init; } = string.Empty;

    /// <summary>
    /// Declared as long because a model file over int.MaxValue bytes, about 2.1 billion, would
    /// overflow an int count.
    /// </summary>
    [Display(Name = "Active Model Artifact Byte Count")]
    public long ActiveModelArtifactByteCount { get; init; }

    [Display(Name = "Active Model Evidence")]
    public LocalGgufSmokeActiveModelEvidence ActiveModelEvidence { get; init; } = new();

    [Display(Name = "Runtime Evidence Receipt SHA 256")]
    public string RuntimeEvidenceReceiptSha256 { get; init; } = string.Empty;

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    /// <summary>
    /// Stores the enum member's name, "Auto", rather than the enum value, so consumers compare text
    /// and renaming the enum member changes what new packets carry.
    /// </summary>
    [Display(Name = "Runtime Offload Preference")]
    public string RuntimeOffloadPreference { get; init; } = LocalModelRuntimeOffloadPreference.Auto.ToString();

    /// <summary>
    /// Likewise stored as text, "CpuOnly" by default, so the two offload fields hold names, not
    /// enum values.
    /// </summary>
    [Display(Name = "Runtime Offload Mode")]
    public string RuntimeOffloadMode { get; init; } = LocalModelRuntimeOffloadMode.CpuOnly.ToString();

    /// <summary>
    /// The only boolean here that defaults to true; every other flag starts false until set.
    /// </summary>
    [Display(Name = "Runtime Offload CPU Fallback Allowed")]
    public bool RuntimeOffloadCpuFallbackAllowed { get; init; } = true;

    [Display(Name = "Runtime Offload GPU Eligible")]
    public bool RuntimeOffloadGpuEligible { get; init; }

    [Display(Name = "Runtime Offload GPU Memory Required")]
    public bool RuntimeOffloadGpuMemoryRequired { get; init; }

    /// <summary>
    /// Byte counts stay zero until filled in, so zero cannot be told apart from an unset value by
    /// this record alone.
    /// </summary>
    [Display(Name = "Runtime Offload Required GPU Memory Bytes")]
    public long RuntimeOffloadRequiredGpuMemoryBytes { get; init; }

    [Display(Name = "Runtime Offload Local GPU Memory Bytes")]
    public long RuntimeOffloadLocalGpuMemoryBytes { get; init; }

    [Display(Name = "Runtime Offload Hardware Profile Source")]
    public string RuntimeOffloadHardwareProfileSource { get; init; } = string.Empty;

    [Display(Name = "Runtime Offload Blocks Readiness")]
    public bool RuntimeOffloadBlocksReadiness { get; init; }

    /// <summary>
    /// Each new packet runs its own new() here, so freshly constructed packets do not share this
    /// object, though with-expression copies do.
    /// </summary>
    [Display(Name = "Runtime Device Use Evidence")]
    public LocalModelRuntimeDeviceUseEvidence RuntimeDeviceUseEvidence { get; init; } = new();

    [Display(Name = "Actual GPU Smoke Evidence")]
    public LocalGgufActualGpuSmokeEvidence ActualGpuSmokeEvidence { get; init; } = new();

    [Display(Name = "K80 GPU Smoke Evidence")]
    public LocalGgufK80GpuSmokeEvidence K80GpuSmokeEvidence { get; init; } = new();

    [Display(Name = "Runtime Device Use Claim")]
    public LocalModelRuntimeDeviceUseClaim RuntimeDeviceUseClaim { get; init; }

    [Display(Name = "Actual GPU Execution Evidence Present")]
    public bool ActualGpuExecutionEvidencePresent { get; init; }

    [Display(Name = "CPU Execution Evidence Present")]
    public bool CpuExecutionEvidencePresent { get; init; }

    [Display(Name = "GPU Execution Claim Allowed")]
    public bool RuntimeGpuExecutionClaimAllowed { get; init; }

    [Display(Name = "Worker Engine Available")]
    public bool WorkerEngineAvailable { get; init; }

    [Display(Name = "Worker Engine Root Directory")]
    public string WorkerEngineRootDirectory { get; init; } = string.Empty;

    [Display(Name = "Worker Engine Manifest Evidence Receipt SHA 256")]
    public string WorkerEngineManifestEvidenceReceiptSha256 { get; init; } = string.Empty;

    [Display(Name = "Worker Engine Manifest SHA 256")]
    public string WorkerEngineManifestSha256 { get; init; } = string.Empty;

    [Display(Name = "Worker Engine Executable SHA 256")]
    public string WorkerEngineExecutableSha256 { get; init; } = string.Empty;

    [Display(Name = "Worker Engine File Inventory SHA 256")]
    public string WorkerEngineFileInventorySha256 { get; init; } = string.Empty;

    [Display(Name = "Worker Engine File Count")]
    public int WorkerEngineFileCount { get; init; }

    [Display(Name = "Worker Session Registry Path")]
    public string WorkerSessionRegistryPath { get; init; } = string.Empty;

    [Display(Name = "Latest Worker Session ID")]
    public string LatestWorkerSessionId { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to the text "None" rather than an empty string, so a check for a missing latest
    /// session must compare against "None".
    /// </summary>
    [Display(Name = "Latest Worker Terminal Kind")]
    public string LatestWorkerTerminalKind { get; init; } = "None";

    /// <summary>
    /// Same "None" default as the terminal kind, kept as text rather than an enum.
    /// </summary>
    [Display(Name = "Latest Worker State")]
    public string LatestWorkerState { get; init; } = "None";

    [Display(Name = "Latest Worker Token Event Count")]
    public int LatestWorkerTokenEventCount { get; init; }

    [Display(Name = "Latest Worker Streamed Content Character Count")]
    public int LatestWorkerStreamedContentCharacterCount { get; init; }

    [Display(Name = "Latest Worker Terminal Event Count")]
    public int LatestWorkerTerminalEventCount { get; init; }

    [Display(Name = "Latest Worker Runtime Evidence Receipt SHA 256")]
    public string LatestWorkerRuntimeEvidenceReceiptSha256 { get; init; } = string.Empty;

    [Display(Name = "Latest Worker Manifest Evidence Receipt SHA 256")]
    public string LatestWorkerManifestEvidenceReceiptSha256 { get; init; } = string.Empty;

    [Display(Name = "Latest Worker Manifest SHA 256")]
    public string LatestWorkerManifestSha256 { get; init; } = string.Empty;

    [Display(Name = "Latest Worker Executable SHA 256")]
    public string LatestWorkerExecutableSha256 { get; init; } = string.Empty;

    [Display(Name = "Latest Worker Prompt Text Persisted")]
    public bool LatestWorkerPromptTextPersisted { get; init; }

    [Display(Name = "Latest Worker Generated Text Persisted")]
    public bool LatestWorkerGeneratedTextPersisted { get; init; }

    /// <summary>
    /// Completed-session fields are separate from the latest-session fields, so they can describe a
    /// different, earlier session than the one above.
    /// </summary>
    [Display(Name = "Latest Completed Worker Session ID")]
    public string LatestCompletedWorkerSessionId { get; init; } = string.Empty;

    [Display(Name = "Latest Completed Worker Token Event Count")]
    public int LatestCompletedWorkerTokenEventCount { get; init; }

    [Display(Name = "Latest Completed Worker Streamed Content Character Count")]
    public int LatestCompletedWorkerStreamedContentCharacterCount { get; init; }

    [Display(Name = "Latest Cancelled Worker Session ID")]
    public string LatestCancelledWorkerSessionId { get; init; } = string.Empty;

    [Display(Name = "Latest Cancelled Worker Terminal Event Count")]
    public int LatestCancelledWorkerTerminalEventCount { get; init; }

    [Display(Name = "Registry Prompt Text Persisted")]
    public bool RegistryPromptTextPersisted { get; init; }

    [Display(Name = "Registry Generated Text Persisted")]
    public bool RegistryGeneratedTextPersisted { get; init; }

    /// <summary>
    /// The Closed() factory runs in the property initializer for each constructed packet, so the
    /// default comes from that method rather than a parameterless constructor.
    /// </summary>
    [Display(Name = "Registry Privacy Evidence")]
    public LocalModelWorkerTerminalArtifactPrivacyEvidence RegistryPrivacyEvidence { get; init; }
        = LocalModelWorkerTerminalArtifactPrivacyEvidence.Closed();

    [Display(Name = "Token Streaming Evidence Present")]
    public bool TokenStreamingEvidencePresent { get; init; }

    [Display(Name = "Cancellation Evidence Present")]
    public bool CancellationEvidencePresent { get; init; }

    /// <summary>
    /// Array.Empty returns one cached empty array, so every packet left at its default shares that
    /// instance, which is harmless because it cannot hold elements.
    /// </summary>
    [Display(Name = "Items")]
    public IReadOnlyList<LocalGgufSmokeTestEvidenceItem> Items { get; init; } = Array.Empty<LocalGgufSmokeTestEvidenceItem>();

    /// <summary>
    /// Findings are plain strings with no structure, defaulting to the same kind of shared empty
    /// array as Items.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Constructed per packet like the other nested evidence defaults, so a packet left unfilled
    /// still carries a non-null identity object.
    /// </summary>
    [Display(Name = "Desktop App Runtime Identity")]
    public LocalDesktopAppRuntimeIdentityEvidence DesktopAppRuntimeIdentity { get; init; } = new();
}
