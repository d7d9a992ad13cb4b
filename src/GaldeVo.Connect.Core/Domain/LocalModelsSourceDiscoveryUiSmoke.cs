/*
 * Holds the records for a UI smoke check of the Models page's source-discovery flow: one captures
 * which controls were seen and whether export was invoked, the other is a single labelled piece of
 * evidence with a state. Both are immutable, init-only records whose Display attributes give each
 * property a readable label.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Every bool starts false, so a flag left unset by the initializer reads as not seen.
/// </summary>
public sealed record LocalModelsSourceDiscoveryUiSmokeObservation
{
    [Display(Name = "Route Tag")]
    public string RouteTag { get; init; } = "Models";

    [Display(Name = "View Model Name")]
    public string ViewModelName { get; init; } = "ModelsViewModel";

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
}

public sealed record LocalModelsSourceDiscoveryUiSmokeEvidenceItem
{
    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    [Display(Name = "State")]
    public LocalModelsSourceDiscoveryUiSmokeEvidenceState State { get; init; } = LocalModelsSourceDiscoveryUiSmokeEvidenceState.Pending;

    [Display(Name = "Evidence")]
    public string Evidence { get; init; } = string.Empty;

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = string.Empty;
}
