/*
 * Immutable records describing local model worker sessions and the registry document that groups
 * them. Each session record holds digest strings, counters, flags and nested plan and observation
 * objects. The registry wraps a list of these records with a schema version, an update time and
 * its own persistence flags. Display attributes supply readable labels for every property.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Strings default to empty, the findings list to an empty collection and nested objects to fresh
/// instances. A record built with no initializers therefore has no null references except
/// TerminalKind, and its timestamps stay at DateTimeOffset's default.
/// </summary>
public sealed record LocalModelWorkerSessionRecord
{
    [Display(Name = "Session ID")] public string SessionId { get; init; } = string.Empty;
    [Display(Name = "Model Entry ID")] public string ModelEntryId { get; init; } = string.Empty;
    [Display(Name = "Worker Contract")] public string WorkerContract { get; init; } = string.Empty;
    [Display(Name = "Runtime Evidence Receipt SHA 256")] public string RuntimeEvidenceReceiptSha256 { get; init; } = string.Empty;
    [Display(Name = "Worker Engine Manifest Evidence Receipt SHA 256")] public string WorkerEngineManifestEvidenceReceiptSha256 { get; init; } = string.Empty;
    [Display(Name = "Worker Engine Manifest SHA 256")] public string WorkerEngineManifestSha256 { get; init; } = string.Empty;
    [Display(Name = "Worker Engine Executable SHA 256")] public string WorkerEngineExecutableSha256 { get; init; } = string.Empty;
    [Display(Name = "Prompt SHA 256")] public string PromptSha256 { get; init; } = string.Empty;
    [Display(Name = "Runtime Offload Plan")] public LocalModelRuntimeOffloadPlan RuntimeOffloadPlan { get; init; } = new();
    [Display(Name = "Runtime Adapter Device Observation")] public LocalModelRuntimeAdapterDeviceObservation RuntimeAdapterDeviceObservation { get; init; } = new();
    [Display(Name = "Started UTC")] public DateTimeOffset StartedUtc { get; init; }
    [Display(Name = "Last Updated UTC")] public DateTimeOffset LastUpdatedUtc { get; init; }
    [Display(Name = "State")] public LocalModelWorkerSessionState State { get; init; }
    /// <summary>
    /// Nullable, unlike State, so a session with no recorded terminal event kind leaves this null.
    /// </summary>
    [Display(Name = "Terminal Kind")] public LocalModelWorkerStreamEventKind? TerminalKind { get; init; }
    [Display(Name = "Streaming Enabled")] public bool StreamingEnabled { get; init; }
    [Display(Name = "Cancellation Enabled")] public bool CancellationEnabled { get; init; }
    /// <summary>
    /// Plain ints that start at zero; nothing here checks their range.
    /// </summary>
    [Display(Name = "Generated Token Count")] public int GeneratedTokenCount { get; init; }
    [Display(Name = "Token Event Count")] public int TokenEventCount { get; init; }
    [Display(Name = "Streamed Content Character Count")] public int StreamedContentCharacterCount { get; init; }
    [Display(Name = "Terminal Event Count")] public int TerminalEventCount { get; init; }
    [Display(Name = "Prompt Text Persisted")] public bool PromptTextPersisted { get; init; }
    [Display(Name = "Generated Text Persisted")] public bool GeneratedTextPersisted { get; init; }
    [Display(Name = "Findings")] public IReadOnlyList<string> Findings { get; init; } = [];
}

public sealed record LocalModelWorkerSessionRegistryDocument
{
    /// <summary>
    /// The fixed default means a document built with object initializers carries this version
    /// unless it is set explicitly. Because setters are init-only, a changed document is made as a
    /// copy with a with expression.
    /// </summary>
    [Display(Name = "Schema Version")] public string SchemaVersion { get; init; } = "galdevo.local-model-worker-session-registry.v1";
    [Display(Name = "Updated UTC")] public DateTimeOffset UpdatedUtc { get; init; }
    [Display(Name = "Prompt Text Persisted")] public bool PromptTextPersisted { get; init; }
    [Display(Name = "Generated Text Persisted")] public bool GeneratedTextPersisted { get; init; }
    /// <summary>
    /// Defaults to an empty list, so a new registry holds no sessions.
    /// </summary>
    [Display(Name = "Sessions")] public IReadOnlyList<LocalModelWorkerSessionRecord> Sessions { get; init; } = [];
}
