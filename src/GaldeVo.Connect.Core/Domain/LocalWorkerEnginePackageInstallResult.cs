/*
 * Immutable record reporting the result of installing a local worker engine package: an outcome, a
 * timestamp, where the engine root and manifest landed, hash strings for the package, manifest,
 * executable, file inventory and evidence receipt, a file count, four capability flags and a list
 * of findings. Display attributes label each property.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalWorkerEnginePackageInstallResult
{
    /// <summary>
    /// Left unset, Outcome is the enum's zero value.
    /// </summary>
    [Display(Name = "Outcome")]
    public LocalWorkerEnginePackageInstallOutcome Outcome { get; init; }

    /// <summary>
    /// Left unset, this is default(DateTimeOffset), not the current time.
    /// </summary>
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Engine Kind")]
    public string EngineKind { get; init; } = string.Empty;

    [Display(Name = "Source Package File Name")]
    public string SourcePackageFileName { get; init; } = string.Empty;

    /// <summary>
    /// All hash properties are plain strings, empty by default; the record does not check their
    /// length or format.
    /// </summary>
    [Display(Name = "Package SHA 256")]
    public string PackageSha256 { get; init; } = string.Empty;

    [Display(Name = "Engine Root Directory")]
    public string EngineRootDirectory { get; init; } = string.Empty;

    [Display(Name = "Engine Manifest Path")]
    public string EngineManifestPath { get; init; } = string.Empty;

    [Display(Name = "Manifest SHA 256")]
    public string ManifestSha256 { get; init; } = string.Empty;

    [Display(Name = "Executable SHA 256")]
    public string ExecutableSha256 { get; init; } = string.Empty;

    [Display(Name = "File Inventory SHA 256")]
    public string FileInventorySha256 { get; init; } = string.Empty;

    /// <summary>
    /// Stays 0 unless set, so a zero count alone does not show whether files were counted.
    /// </summary>
    [Display(Name = "File Count")]
    public int FileCount { get; init; }

    [Display(Name = "Manifest Evidence Receipt SHA 256")]
    public string ManifestEvidenceReceiptSha256 { get; init; } = string.Empty;

    /// <summary>
    /// This and the next three flags default to false, so a result built without setting them
    /// reports each capability as off.
    /// </summary>
    [Display(Name = "Runtime Execution Enabled By Default")]
    public bool RuntimeExecutionEnabledByDefault { get; init; }

    [Display(Name = "Provider APIs Allowed")]
    public bool ProviderApisAllowed { get; init; }

    [Display(Name = "Telemetry Enabled")]
    public bool TelemetryEnabled { get; init; }

    [Display(Name = "Command Execution Allowed")]
    public bool CommandExecutionAllowed { get; init; }

    /// <summary>
    /// Starts as an empty array rather than null, so readers can enumerate it without a null check.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
