/*
 * Describes where exported smoke evidence for the local models source-discovery UI is found and
 * what the export produced. A target holds the search directory, file name and path, plus fixed
 * flags. Five requirement flags default to true and five capability flags default to false. Create
 * sets only the three location values, so every target it builds keeps those flag defaults. The
 * result record bundles a target with the evidence packet, its state, its hash and two timestamps.
 */
using System;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelsSourceDiscoveryUiSmokeExportTarget
{
    [System.ComponentModel.DataAnnotations.Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Installed-App Models Source Discovery UI Smoke Evidence";

    [System.ComponentModel.DataAnnotations.Display(Name = "Search Directory")]
    public string SearchDirectory { get; init; } = string.Empty;

    /// <summary>
    /// The wildcard matches any .json file whose name starts with the given prefix, so one search
    /// can find several evidence files in SearchDirectory.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Display(Name = "File Pattern")]
    public string FilePattern { get; init; } = "local-models-source-discovery-ui-smoke-*.json";

    [System.ComponentModel.DataAnnotations.Display(Name = "Evidence File Name")]
    public string EvidenceFileName { get; init; } = string.Empty;

    [System.ComponentModel.DataAnnotations.Display(Name = "Evidence Path")]
    public string EvidencePath { get; init; } = string.Empty;

    [System.ComponentModel.DataAnnotations.Display(Name = "Discovery Script")]
    public string DiscoveryScript { get; init; } = "Find-GaldeVoInstalledAppModelsSourceDiscoveryUiSmoke.ps1";

    /// <summary>
    /// This flag and the four Required flags after it default to true, and Create never sets them.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Display(Name = "Packaged Identity Required")]
    public bool PackagedIdentityRequired { get; init; } = true;

    [System.ComponentModel.DataAnnotations.Display(Name = "Source Discovery Controls Required")]
    public bool SourceDiscoveryControlsRequired { get; init; } = true;

    [System.ComponentModel.DataAnnotations.Display(Name = "Review Stage Gate Required")]
    public bool ReviewStageGateRequired { get; init; } = true;

    [System.ComponentModel.DataAnnotations.Display(Name = "Converted Output Intake Controls Required")]
    public bool ConvertedOutputIntakeControlsRequired { get; init; } = true;

    [System.ComponentModel.DataAnnotations.Display(Name = "Converted Output Approval Stage Gate Required")]
    public bool ConvertedOutputApprovalStageGateRequired { get; init; } = true;

    /// <summary>
    /// This flag and the four capability flags after it default to false. No factory in this record
    /// changes them.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Display(Name = "Provider APIs Added")]
    public bool ProviderApisAdded { get; init; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Command Execution Enabled")]
    public bool CommandExecutionEnabled { get; init; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Telemetry Enabled")]
    public bool TelemetryEnabled { get; init; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Public Site Inference Enabled")]
    public bool PublicSiteInferenceEnabled { get; init; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Runtime Model Execution Enabled By Default")]
    public bool RuntimeModelExecutionEnabledByDefault { get; init; }

    /// <summary>
    /// The three strings are stored exactly as given, with no checks. RequiredFor, FilePattern and
    /// DiscoveryScript keep their defaults.
    /// </summary>
    public static LocalModelsSourceDiscoveryUiSmokeExportTarget Create(
        string searchDirectory,
        string evidenceFileName,
        string evidencePath)
        => new()
        {
            SearchDirectory = searchDirectory,
            EvidenceFileName = evidenceFileName,
            EvidencePath = evidencePath
        };
}

/// <summary>
/// Every member has an init default, so new() gives a Pending result with empty path, name and
/// hash.
/// </summary>
public sealed record LocalModelsSourceDiscoveryUiSmokeExportResult
{
    /// <summary>
    /// Export time and PacketGeneratedUtc are kept separately. Both hold default(DateTimeOffset)
    /// until set.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Evidence Path")]
    public string EvidencePath { get; init; } = string.Empty;

    [System.ComponentModel.DataAnnotations.Display(Name = "Evidence File Name")]
    public string EvidenceFileName { get; init; } = string.Empty;

    /// <summary>
    /// Holds the hash as a string. It stays empty unless an initializer sets it.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Display(Name = "Evidence SHA 256")]
    public string EvidenceSha256 { get; init; } = string.Empty;

    [System.ComponentModel.DataAnnotations.Display(Name = "Packet State")]
    public LocalModelsSourceDiscoveryUiSmokeEvidenceState PacketState { get; init; } = LocalModelsSourceDiscoveryUiSmokeEvidenceState.Pending;

    /// <summary>
    /// The default is a target built with new(), not Create. Its search directory, file name and
    /// path are empty, but its flags keep their defaults.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Display(Name = "Export Target")]
    public LocalModelsSourceDiscoveryUiSmokeExportTarget ExportTarget { get; init; } = new();

    [System.ComponentModel.DataAnnotations.Display(Name = "Packet Generated UTC")]
    public DateTimeOffset PacketGeneratedUtc { get; init; }

    [System.ComponentModel.DataAnnotations.Display(Name = "Packet")]
    public LocalModelsSourceDiscoveryUiSmokeEvidencePacket Packet { get; init; } = new();
}
