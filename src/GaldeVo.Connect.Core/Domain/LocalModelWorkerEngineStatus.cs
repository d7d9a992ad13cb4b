/*
 * Defines two immutable records for a local model worker engine: an install request naming an
 * engine kind, a source package path and an explicit user-approval flag, and a status snapshot of
 * contract support, availability, file and manifest hashes, manifest metadata, permission flags
 * and findings. Each property carries a Display label for readable presentation. The records hold
 * no logic, so defaults set what an unset property reports.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalWorkerEnginePackageInstallRequest
{
    [Display(Name = "Engine Kind")]
    public string EngineKind { get; init; } = LocalWorkerEngineBoundary.LocalModelEngineKind;

    [Display(Name = "Source Package Path")]
    public string SourcePackagePath { get; init; } = string.Empty;

    [Display(Name = "User Approved Install")]
    public bool UserApprovedInstall { get; init; }
}

/// <summary>
/// Unset strings read as empty and unset flags as false, so a new status reports an unsupported
/// contract and an unavailable engine until filled in.
/// </summary>
public sealed record LocalModelWorkerEngineStatus
{
    [Display(Name = "Worker Contract")]
    public string WorkerContract { get; init; } = string.Empty;

    [Display(Name = "Engine Kind")]
    public string EngineKind { get; init; } = string.Empty;

    [Display(Name = "Contract Supported")]
    public bool ContractSupported { get; init; }

    [Display(Name = "Engine Available")]
    public bool EngineAvailable { get; init; }

    [Display(Name = "Engine Root Directory")]
    public string EngineRootDirectory { get; init; } = string.Empty;

    [Display(Name = "Engine Manifest Path")]
    public string EngineManifestPath { get; init; } = string.Empty;

    [Display(Name = "Engine Manifest SHA 256")]
    public string EngineManifestSha256 { get; init; } = string.Empty;

    [Display(Name = "Engine Executable SHA 256")]
    public string EngineExecutableSha256 { get; init; } = string.Empty;

    [Display(Name = "File Inventory SHA 256")]
    public string FileInventorySha256 { get; init; } = string.Empty;

    [Display(Name = "File Count")]
    public int FileCount { get; init; }

    [Display(Name = "Engine Executable Relative Path")]
    public string EngineExecutableRelativePath { get; init; } = string.Empty;

    [Display(Name = "Manifest Evidence Receipt SHA 256")]
    public string ManifestEvidenceReceiptSha256 { get; init; } = string.Empty;

    [Display(Name = "Manifest License ID")]
    public string ManifestLicenseId { get; init; } = string.Empty;

    [Display(Name = "Manifest Revision")]
    public string ManifestRevision { get; init; } = string.Empty;

    [Display(Name = "Manifest Adapter Protocol")]
    public string ManifestAdapterProtocol { get; init; } = string.Empty;

    [Display(Name = "Manifest Gate Statement")]
    public string ManifestGateStatement { get; init; } = string.Empty;

    [Display(Name = "Process Launch Enabled By Default")]
    public bool ProcessLaunchEnabledByDefault { get; init; }

    [Display(Name = "Shell Execution Allowed")]
    public bool ShellExecutionAllowed { get; init; }

    [Display(Name = "Network Access Allowed")]
    public bool NetworkAccessAllowed { get; init; }

    [Display(Name = "Provider APIs Allowed")]
    public bool ProviderApisAllowed { get; init; }

    [Display(Name = "Telemetry Allowed")]
    public bool TelemetryAllowed { get; init; }

    [Display(Name = "Command Execution Allowed")]
    public bool CommandExecutionAllowed { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
