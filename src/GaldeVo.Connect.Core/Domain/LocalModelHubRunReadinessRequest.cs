/*
 * Carries the inputs for judging whether a Hub-selected local model may run: the prompt, the
 * selected and active entry IDs, candidate and progress counts, four approval checkboxes, and
 * SOLVELIA memory readiness.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelHubRunReadinessRequest
{
    [Display(Name = "Prompt Text")]
    public string PromptText { get; init; } = string.Empty;
    [Display(Name = "Selected Catalog Entry ID")]
    public string SelectedCatalogEntryId { get; init; } = string.Empty;
    [Display(Name = "Active Entry ID")]
    public string ActiveEntryId { get; init; } = string.Empty;
    /// <summary>
    /// When they are not initialised, the counts default to zero and the approval flags to false,
    /// meaning unchecked.
    /// </summary>
    [Display(Name = "Hub Catalog Candidate Count")]
    public int HubCatalogCandidateCount { get; init; }
    [Display(Name = "Download Approval Checked")]
    public bool DownloadApprovalChecked { get; init; }
    [Display(Name = "Activation Approval Checked")]
    public bool ActivationApprovalChecked { get; init; }
    [Display(Name = "Runtime Approval Checked")]
    public bool RuntimeApprovalChecked { get; init; }
    [Display(Name = "Worker Approval Checked")]
    public bool WorkerApprovalChecked { get; init; }
    [Display(Name = "Progress Phase Count")]
    public int ProgressPhaseCount { get; init; }
    /// <summary>
    /// This defaults to the Missing() result rather than null, so an unset request carries the
    /// missing state.
    /// </summary>
    [Display(Name = "SOLVELIA Memory Readiness")]
    public LocalModelSolveliaMemoryRunReadiness SolveliaMemoryReadiness { get; init; } = LocalModelSolveliaMemoryRunReadiness.Missing();
}
