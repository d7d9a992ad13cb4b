using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Represents safe evidence read from a verified worker engine manifest.
/// </summary>
public sealed record LocalModelWorkerEngineManifestEvidenceReceipt
{
    /// <summary>The manifest evidence schema version.</summary>
    [Display(Name = "Schema Version")]
    public string SchemaVersion { get; init; } = "galdevo.local-model-worker-engine-evidence.v1";

    /// <summary>The runtime engine kind.</summary>
    [Display(Name = "Engine Kind")]
    public string EngineKind { get; init; } = string.Empty;

    /// <summary>The supported worker contract name.</summary>
    [Display(Name = "Worker Contract")]
    public string WorkerContract { get; init; } = string.Empty;

    /// <summary>The adapter protocol name supplied by the manifest.</summary>
    [Display(Name = "Adapter Protocol")]
    public string AdapterProtocol { get; init; } = string.Empty;

    /// <summary>The manifest path relative to the engine root.</summary>
    [Display(Name = "Manifest Relative Path")]
    public string ManifestRelativePath { get; init; } = string.Empty;

    /// <summary>The executable path relative to the engine root.</summary>
    [Display(Name = "Executable Relative Path")]
    public string ExecutableRelativePath { get; init; } = string.Empty;

    /// <summary>The manifest file SHA-256 value.</summary>
    [Display(Name = "Manifest SHA 256")]
    public string ManifestSha256 { get; init; } = string.Empty;

    /// <summary>The executable file SHA-256 value.</summary>
    [Display(Name = "Executable SHA 256")]
    public string ExecutableSha256 { get; init; } = string.Empty;

    /// <summary>The manifest file inventory digest.</summary>
    [Display(Name = "File Inventory SHA 256")]
    public string FileInventorySha256 { get; init; } = string.Empty;

    /// <summary>The number of files listed in the file inventory.</summary>
    [Display(Name = "File Count")]
    public int FileCount { get; init; }

    /// <summary>The declared adapter license identifier.</summary>
    [Display(Name = "License ID")]
    public string LicenseId { get; init; } = string.Empty;

    /// <summary>The declared adapter revision.</summary>
    [Display(Name = "Revision")]
    public string Revision { get; init; } = string.Empty;

    /// <summary>Whether local use is explicitly allowed.</summary>
    [Display(Name = "Local Use Allowed")]
    public bool LocalUseAllowed { get; init; }

    /// <summary>Whether network access is explicitly allowed. This evidence requires this value to be false.</summary>
    [Display(Name = "Network Access Allowed")]
    public bool NetworkAccessAllowed { get; init; }

    /// <summary>Whether provider APIs are explicitly allowed. This evidence requires this value to be false.</summary>
    [Display(Name = "Provider APIs Allowed")]
    public bool ProviderApisAllowed { get; init; }

    /// <summary>Whether telemetry is explicitly allowed. This evidence requires this value to be false.</summary>
    [Display(Name = "Telemetry Allowed")]
    public bool TelemetryAllowed { get; init; }

    /// <summary>Whether command execution is explicitly allowed by the manifest.</summary>
    [Display(Name = "Command Execution Allowed")]
    public bool CommandExecutionAllowed { get; init; }

    /// <summary>
    /// The UTC timestamp associated with manifest creation, or <see cref="DateTimeOffset.MinValue"/>
    /// when the manifest contains an unavailable or invalid creation timestamp.
    /// </summary>
    [Display(Name = "Created UTC")]
    public DateTimeOffset CreatedUtc { get; init; }
}

/// <summary>
/// Represents the full verification evidence for a local model worker engine manifest.
/// </summary>
public sealed record LocalModelWorkerEngineManifestEvidence
{
    /// <summary>Whether the manifest verified successfully.</summary>
    [Display(Name = "Verified")]
    public bool IsVerified { get; init; }

    /// <summary>The runtime engine kind.</summary>
    [Display(Name = "Engine Kind")]
    public string EngineKind { get; init; } = string.Empty;

    /// <summary>The supported worker contract name.</summary>
    [Display(Name = "Worker Contract")]
    public string WorkerContract { get; init; } = string.Empty;

    /// <summary>The full path to the verified engine root directory.</summary>
    [Display(Name = "Engine Root Directory")]
    public string EngineRootDirectory { get; init; } = string.Empty;

    /// <summary>The full path to the manifest evidence file.</summary>
    [Display(Name = "Engine Manifest Path")]
    public string EngineManifestPath { get; init; } = string.Empty;

    /// <summary>The manifest file SHA-256 value.</summary>
    [Display(Name = "Manifest SHA 256")]
    public string ManifestSha256 { get; init; } = string.Empty;

    /// <summary>The executable path relative to the engine root.</summary>
    [Display(Name = "Executable Relative Path")]
    public string ExecutableRelativePath { get; init; } = string.Empty;

    /// <summary>The executable file SHA-256 value.</summary>
    [Display(Name = "Executable SHA 256")]
    public string ExecutableSha256 { get; init; } = string.Empty;

    /// <summary>The manifest file inventory digest.</summary>
    [Display(Name = "File Inventory SHA 256")]
    public string FileInventorySha256 { get; init; } = string.Empty;

    /// <summary>The number of files listed in the file inventory.</summary>
    [Display(Name = "File Count")]
    public int FileCount { get; init; }

    /// <summary>The SHA-256 digest of the copied manifest evidence receipt.</summary>
    [Display(Name = "Manifest Evidence Receipt SHA 256")]
    public string ManifestEvidenceReceiptSha256 { get; init; } = string.Empty;

    /// <summary>The adapter protocol name supplied by the manifest.</summary>
    [Display(Name = "Adapter Protocol")]
    public string AdapterProtocol { get; init; } = string.Empty;

    /// <summary>The declared adapter license identifier.</summary>
    [Display(Name = "License ID")]
    public string LicenseId { get; init; } = string.Empty;

    /// <summary>The declared adapter revision.</summary>
    [Display(Name = "Revision")]
    public string Revision { get; init; } = string.Empty;

    /// <summary>Safe findings produced while reading or normalizing the manifest evidence.</summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
