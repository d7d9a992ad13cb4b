/*
 * Immutable records describe a local model worker engine package and the evidence from one
 * generated-output session. The package record holds the executable, its hash, launch arguments,
 * listed files, license, revision and permission flags. Every property is init-only and carries a
 * Display label. Strings and collections default to empty values, so an object built without
 * initializers holds no null members.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Describes one file in the package by relative path and SHA-256. Role falls back to
/// "support-file" and RequiredFor to a fixed phrase when they are not set.
/// </summary>
public sealed record LocalModelWorkerEngineManifestFile
{
    [Display(Name = "Relative Path")]
    public string RelativePath { get; init; } = string.Empty;

    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    [Display(Name = "Role")]
    public string Role { get; init; } = "support-file";

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Local Worker Engine Package";
}

public sealed record LocalModelWorkerEngineManifest
{
    [Display(Name = "Schema Version")]
    public string SchemaVersion { get; init; } = "galdevo.local-model-worker-engine.v1";

    [Display(Name = "Engine Kind")]
    public string EngineKind { get; init; } = "GGUF";

    [Display(Name = "Worker Contract")]
    public string WorkerContract { get; init; } = string.Empty;

    [Display(Name = "Adapter Protocol")]
    public string AdapterProtocol { get; init; } = string.Empty;

    [Display(Name = "Executable Relative Path")]
    public string ExecutableRelativePath { get; init; } = string.Empty;

    [Display(Name = "Executable SHA 256")]
    public string ExecutableSha256 { get; init; } = string.Empty;

    /// <summary>
    /// Arguments and Files start as empty arrays. Record value equality compares these list
    /// properties by reference, so two manifests whose lists hold the same items but are different
    /// instances are not equal.
    /// </summary>
    [Display(Name = "Arguments")]
    public IReadOnlyList<string> Arguments { get; init; } = Array.Empty<string>();

    [Display(Name = "Files")]
    public IReadOnlyList<LocalModelWorkerEngineManifestFile> Files { get; init; } = Array.Empty<LocalModelWorkerEngineManifestFile>();

    [Display(Name = "License ID")]
    public string LicenseId { get; init; } = string.Empty;

    [Display(Name = "Revision")]
    public string Revision { get; init; } = string.Empty;

    /// <summary>
    /// All five permission flags are plain bools, so each is false unless an initializer sets it to
    /// true.
    /// </summary>
    [Display(Name = "Local Use Allowed")]
    public bool LocalUseAllowed { get; init; }

    [Display(Name = "Network Access Allowed")]
    public bool NetworkAccessAllowed { get; init; }

    [Display(Name = "Provider APIs Allowed")]
    public bool ProviderApisAllowed { get; init; }

    [Display(Name = "Telemetry Allowed")]
    public bool TelemetryAllowed { get; init; }

    [Display(Name = "Command Execution Allowed")]
    public bool CommandExecutionAllowed { get; init; }

    /// <summary>
    /// Without an initializer, CreatedUtc holds default(DateTimeOffset).
    /// </summary>
    [Display(Name = "Created UTC")]
    public DateTimeOffset CreatedUtc { get; init; }
}

/// <summary>
/// Counts generated tokens, emitted token events and streamed characters for a session, with no
/// range checks here. TerminalKind defaults to Completed and TerminalEventCount to 1.
/// </summary>
public sealed record LocalModelWorkerGeneratedOutputEvidence
{
    [Display(Name = "Schema Version")]
    public string SchemaVersion { get; init; } = "galdevo.local-model-worker-generated-output-evidence.v1";

    [Display(Name = "Session ID")]
    public string SessionId { get; init; } = string.Empty;

    [Display(Name = "Terminal Kind")]
    public LocalModelWorkerStreamEventKind TerminalKind { get; init; } = LocalModelWorkerStreamEventKind.Completed;

    [Display(Name = "Runtime Evidence Receipt SHA 256")]
    public string RuntimeEvidenceReceiptSha256 { get; init; } = string.Empty;

    [Display(Name = "Generated Token Count")]
    public int GeneratedTokenCount { get; init; }

    [Display(Name = "Emitted Token Event Count")]
    public int EmittedTokenEventCount { get; init; }

    [Display(Name = "Streamed Content Character Count")]
    public int StreamedContentCharacterCount { get; init; }

    [Display(Name = "Terminal Event Count")]
    public int TerminalEventCount { get; init; } = 1;

    [Display(Name = "Completed")]
    public bool Completed { get; init; }

    [Display(Name = "Cancelled")]
    public bool Cancelled { get; init; }

    /// <summary>
    /// Both persistence flags default to false.
    /// </summary>
    [Display(Name = "Prompt Text Persisted")]
    public bool PromptTextPersisted { get; init; }

    [Display(Name = "Generated Text Persisted")]
    public bool GeneratedTextPersisted { get; init; }

    /// <summary>
    /// Starts as a new observation instance, so it is not null unless an initializer sets it so.
    /// </summary>
    [Display(Name = "Runtime Adapter Device Observation")]
    public LocalModelRuntimeAdapterDeviceObservation RuntimeAdapterDeviceObservation { get; init; } = new();
}
