/*
 * Holds the default settings for local model catalog downloads as an immutable record. It sets
 * where the catalog, download staging and intake files live relative to a root, and turns on the
 * approval, resume, manifest and hardware-fit checks. It leaves the remote, network and telemetry
 * options off, and lists the allowed source schemes and artifact formats.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Every property has an init-only default, so a bare instance carries these values and variations
/// come from object initializers or with-expressions; Display names give each setting a readable
/// label.
/// </summary>
public sealed record LocalModelCatalogBoundary
{
    [Display(Name = "Catalog Relative Path")]
    public string CatalogRelativePath { get; init; } = "Models\\Catalog\\local-model-catalog.json";

    [Display(Name = "Download Stage Relative Path")]
    public string DownloadStageRelativePath { get; init; } = "Models\\Downloads";

    [Display(Name = "Intake Relative Path")]
    public string IntakeRelativePath { get; init; } = "Models\\Intake";

    [Display(Name = "User Approval Required")]
    public bool UserApprovalRequired { get; init; } = true;

    /// <summary>
    /// False by default, as is every other flag here without an initializer.
    /// </summary>
    [Display(Name = "Remote Provider API Allowed")]
    public bool RemoteProviderApiAllowed { get; init; }

    [Display(Name = "Paid Provider API Allowed")]
    public bool PaidProviderApiAllowed { get; init; }

    [Display(Name = "Localhost Downloads Allowed")]
    public bool LocalhostDownloadsAllowed { get; init; }

    [Display(Name = "Private Network Downloads Allowed")]
    public bool PrivateNetworkDownloadsAllowed { get; init; }

    [Display(Name = "Telemetry Enabled By Default")]
    public bool TelemetryEnabledByDefault { get; init; }

    [Display(Name = "Resume Supported")]
    public bool ResumeSupported { get; init; } = true;

    [Display(Name = "Download Stage Manifest Required")]
    public bool DownloadStageManifestRequired { get; init; } = true;

    [Display(Name = "Hardware Fit Required")]
    public bool HardwareFitRequired { get; init; } = true;

    [Display(Name = "Allowed Source Schemes")]
    public IReadOnlyList<string> AllowedSourceSchemes { get; init; } = ["https", "file"];

    [Display(Name = "Allowed Artifact Formats")]
    public IReadOnlyList<string> AllowedArtifactFormats { get; init; } = ["gguf", "onnx", "safetensors"];

    [Display(Name = "No Runtime Statement")]
    public string NoRuntimeStatement { get; init; } =
        "Catalog downloads stage verified local artifacts only; they do not activate, execute, upload, call provider APIs, or enable telemetry.";
}
