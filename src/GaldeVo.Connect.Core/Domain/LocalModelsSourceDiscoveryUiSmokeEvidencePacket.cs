/*
 * An immutable evidence packet recording what a UI smoke check of the Models page source-discovery
 * flow observed. Each property carries a Display name that can serve as its human-readable label.
 * A packet built without initializers starts in the Pending state with inspection-only set and
 * every other flag false. Its text fields are non-null, its lists are empty and it holds a fresh
 * runtime-identity object.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Being a sealed record with init-only properties, instances compare by value, and a changed
/// packet is made with a with-expression copy rather than by mutation.
/// </summary>
public sealed record LocalModelsSourceDiscoveryUiSmokeEvidencePacket
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Schema")]
    public string Schema { get; init; } =
        "galdevo.installed-app.models-source-discovery-ui-smoke.v1";

    [Display(Name = "Overall State")]
    public LocalModelsSourceDiscoveryUiSmokeEvidenceState OverallState { get; init; } =
        LocalModelsSourceDiscoveryUiSmokeEvidenceState.Pending;

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } =
        "Required For Installed-App Models Source Discovery UI Smoke Evidence";

    [Display(Name = "Summary")]
    public string Summary { get; init; } = string.Empty;

    [Display(Name = "Route Tag")]
    public string RouteTag { get; init; } = "Models";

    [Display(Name = "View Model Name")]
    public string ViewModelName { get; init; } = "ModelsViewModel";

    /// <summary>
    /// These visibility flags default to false, so a packet that never sets them reports no Models
    /// page control as seen.
    /// </summary>
    [Display(Name = "Source Root Selector Visible")]
    public bool SourceRootSelectorVisible { get; init; }

    [Display(Name = "Source Discovery Controls Visible")]
    public bool SourceDiscoveryControlsVisible { get; init; }

    [Display(Name = "Candidate Selection Visible")]
    public bool CandidateSelectionVisible { get; init; }

    [Display(Name = "Review Stage Gate Visible")]
    public bool ReviewStageGateVisible { get; init; }

    [Display(Name = "Converted Output Folder Selector Visible")]
    public bool ConvertedOutputFolderSelectorVisible { get; init; }

    [Display(Name = "Converted Output Registry Binding Visible")]
    public bool ConvertedOutputRegistryBindingVisible { get; init; }

    [Display(Name = "Converted Output Review Controls Visible")]
    public bool ConvertedOutputReviewControlsVisible { get; init; }

    [Display(Name = "Converted Output Approval Stage Gate Visible")]
    public bool ConvertedOutputApprovalStageGateVisible { get; init; }

    [Display(Name = "Export Invoked From Models Page")]
    public bool ExportInvokedFromModelsPage { get; init; }

    /// <summary>
    /// The only flag that defaults to true; the side-effect flags below all default to false.
    /// </summary>
    [Display(Name = "Source Inspection Only")]
    public bool SourceInspectionOnly { get; init; } = true;

    [Display(Name = "Model Files Copied")]
    public bool ModelFilesCopied { get; init; }

    [Display(Name = "Sidecars Written")]
    public bool SidecarsWritten { get; init; }

    [Display(Name = "Model Activation Allowed")]
    public bool ModelActivationAllowed { get; init; }

    [Display(Name = "Model Load Attempted")]
    public bool ModelLoadAttempted { get; init; }

    [Display(Name = "Worker Launched")]
    public bool WorkerLaunched { get; init; }

    [Display(Name = "Provider APIs Added")]
    public bool ProviderApisAdded { get; init; }

    [Display(Name = "Network Access Enabled")]
    public bool NetworkAccessEnabled { get; init; }

    [Display(Name = "Command Execution Enabled")]
    public bool CommandExecutionEnabled { get; init; }

    [Display(Name = "Telemetry Enabled")]
    public bool TelemetryEnabled { get; init; }

    [Display(Name = "Prompt Text Accepted")]
    public bool PromptTextAccepted { get; init; }

    [Display(Name = "Generated Text Persisted")]
    public bool GeneratedTextPersisted { get; init; }

    [Display(Name = "Runtime Model Execution Enabled By Default")]
    public bool RuntimeModelExecutionEnabledByDefault { get; init; }

    [Display(Name = "Items")]
    public IReadOnlyList<LocalModelsSourceDiscoveryUiSmokeEvidenceItem> Items { get; init; } =
        Array.Empty<LocalModelsSourceDiscoveryUiSmokeEvidenceItem>();

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    [Display(Name = "Desktop App Runtime Identity")]
    public LocalDesktopAppRuntimeIdentityEvidence DesktopAppRuntimeIdentity { get; init; } =
        new();
}
