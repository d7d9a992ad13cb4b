using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Describes where a local GGUF smoke-test UI evidence packet must be exported when the evidence is still pending.
/// </summary>
public sealed record LocalGgufSmokeEvidenceExportTarget
{
    /// <summary>
    /// Gets the feature requirement that the export target supports.
    /// </summary>
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Installed-App UI GGUF Smoke Evidence";

    /// <summary>
    /// Gets the recommended directory to search for a local-only evidence JSON file.
    /// </summary>
    [Display(Name = "Search Directory")]
    public string SearchDirectory { get; init; } = string.Empty;

    /// <summary>
    /// Gets the file pattern that should be used when discovering installed-app UI evidence.
    /// </summary>
    [Display(Name = "File Pattern")]
    public string FilePattern { get; init; } = "local-gguf-smoke-*.json";

    /// <summary>
    /// Gets the recommended file name for direct UI export.
    /// </summary>
    [Display(Name = "Evidence File Name")]
    public string EvidenceFileName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the recommended local-only file path for direct UI export.
    /// </summary>
    [Display(Name = "Evidence Path")]
    public string EvidencePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the helper script that can discover installed-app evidence and inspect the packet.
    /// </summary>
    [Display(Name = "Discovery Script")]
    public string DiscoveryScript { get; init; } = "Find-GaldeVoInstalledAppGgufSmokePacket.ps1";

    /// <summary>
    /// Gets a value indicating whether the evidence must come from the installed MSIX identity.
    /// </summary>
    [Display(Name = "Packaged Identity Required")]
    public bool PackagedIdentityRequired { get; init; } = true;

    /// <summary>
    /// Gets a value indicating whether token streaming observations are required.
    /// </summary>
    [Display(Name = "Token Streaming Evidence Required")]
    public bool TokenStreamingEvidenceRequired { get; init; } = true;

    /// <summary>
    /// Gets a value indicating whether cancellation observations are required.
    /// </summary>
    [Display(Name = "Cancellation Evidence Required")]
    public bool CancellationEvidenceRequired { get; init; } = true;

    /// <summary>
    /// Gets a value indicating whether runtime/offload completion observations are required.
    /// </summary>
    [Display(Name = "Runtime Offload Evidence Required")]
    public bool RuntimeOffloadEvidenceRequired { get; init; } = true;

    /// <summary>
    /// Gets a value indicating whether raw prompt text may be included in the exported evidence.
    /// </summary>
    [Display(Name = "Prompt Text Persistence Allowed")]
    public bool PromptTextPersistenceAllowed { get; init; }

    /// <summary>
    /// Gets a value indicating whether raw generated text may be included in the exported evidence.
    /// </summary>
    [Display(Name = "Generated Text Persistence Allowed")]
    public bool GeneratedTextPersistenceAllowed { get; init; }

    /// <summary>
    /// Gets a value indicating whether cloud provider APIs are allowed for this evidence packet.
    /// </summary>
    [Display(Name = "Provider APIs Added")]
    public bool ProviderApisAdded { get; init; }

    /// <summary>
    /// Gets a value indicating whether the evidence capture flow may run local commands.
    /// </summary>
    [Display(Name = "Command Execution Enabled")]
    public bool CommandExecutionEnabled { get; init; }

    /// <summary>
    /// Gets a value indicating whether telemetry upload is enabled by this evidence capture flow.
    /// </summary>
    [Display(Name = "Telemetry Enabled")]
    public bool TelemetryEnabled { get; init; }

    /// <summary>
    /// Gets a value indicating whether public-site inference is allowed by this evidence capture flow.
    /// </summary>
    [Display(Name = "Public Site Inference Enabled")]
    public bool PublicSiteInferenceEnabled { get; init; }

    /// <summary>
    /// Gets a value indicating whether generalized runtime model execution is enabled by default.
    /// </summary>
    [Display(Name = "Runtime Model Execution Enabled By Default")]
    public bool RuntimeModelExecutionEnabledByDefault { get; init; }

    /// <summary>
    /// Creates an export target from a local-only evidence path.
    /// </summary>
    /// <param name="searchDirectory">The directory that contains the local-only evidence packet.</param>
    /// <param name="evidenceFileName">The recommended evidence file name.</param>
    /// <param name="evidencePath">The recommended local-only evidence file path.</param>
    /// <returns>An export target with conservative privacy defaults.</returns>
    public static LocalGgufSmokeEvidenceExportTarget Create(string searchDirectory, string evidenceFileName, string evidencePath) =>
        new()
        {
            SearchDirectory = searchDirectory,
            EvidenceFileName = evidenceFileName,
            EvidencePath = evidencePath
        };
}
