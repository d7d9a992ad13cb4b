using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>Result of creating a receipt-only GGUF worker adapter package.</summary>
public sealed record LocalGgufWorkerAdapterPackagePublishResult
{
    /// <summary>Package-publish outcome.</summary>
    [Display(Name = "Outcome")]
    public LocalGgufWorkerAdapterPackagePublishOutcome Outcome { get; init; }

    /// <summary>Generated timestamp in UTC.</summary>
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    /// <summary>Output directory containing the adapter package.</summary>
    [Display(Name = "Adapter Output Directory")]
    public string AdapterOutputDirectory { get; init; } = string.Empty;

    /// <summary>Absolute or relative path written for the adapter package.</summary>
    [Display(Name = "Output Package Path")]
    public string OutputPackagePath { get; init; } = string.Empty;

    /// <summary>Adapter package file name.</summary>
    [Display(Name = "Output Package File Name")]
    public string OutputPackageFileName { get; init; } = string.Empty;

    /// <summary>SHA-256 digest for the package file when it exists.</summary>
    [Display(Name = "Package SHA 256")]
    public string PackageSha256 { get; init; } = string.Empty;

    /// <summary>SHA-256 digest for the adapter manifest when it exists.</summary>
    [Display(Name = "Manifest SHA 256")]
    public string ManifestSha256 { get; init; } = string.Empty;

    /// <summary>SHA-256 digest for the adapter executable when it exists.</summary>
    [Display(Name = "Executable SHA 256")]
    public string ExecutableSha256 { get; init; } = string.Empty;

    /// <summary>SHA-256 digest over the adapter file inventory.</summary>
    [Display(Name = "File Inventory SHA 256")]
    public string FileInventorySha256 { get; init; } = string.Empty;

    /// <summary>Number of files in the adapter package inventory.</summary>
    [Display(Name = "File Count")]
    public int FileCount { get; init; }

    /// <summary>SHA-256 digest for the package-manifest evidence receipt included in the package.</summary>
    [Display(Name = "Manifest Evidence Receipt SHA 256")]
    public string ManifestEvidenceReceiptSha256 { get; init; } = string.Empty;

    /// <summary>GGUF worker engine root directory.</summary>
    [Display(Name = "Engine Root Directory")]
    public string EngineRootDirectory { get; init; } = string.Empty;

    /// <summary>GGUF worker engine manifest path.</summary>
    [Display(Name = "Engine Manifest Path")]
    public string EngineManifestPath { get; init; } = string.Empty;

    /// <summary>Whether runtime execution is enabled by default.</summary>
    [Display(Name = "Runtime Execution Enabled By Default")]
    public bool RuntimeExecutionEnabledByDefault { get; init; }

    /// <summary>Whether provider APIs are allowed.</summary>
    [Display(Name = "Provider APIs Allowed")]
    public bool ProviderApisAllowed { get; init; }

    /// <summary>Whether telemetry is enabled.</summary>
    [Display(Name = "Telemetry Enabled")]
    public bool TelemetryEnabled { get; init; }

    /// <summary>Whether local command execution is allowed.</summary>
    [Display(Name = "Command Execution Allowed")]
    public bool CommandExecutionAllowed { get; init; }

    /// <summary>Validation findings.</summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}
