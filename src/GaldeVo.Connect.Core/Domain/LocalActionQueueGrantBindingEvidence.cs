/*
 * Combines a queue-plan validation result, a command-grant consumption outcome and a requested
 * action id into one record that either accepts or blocks. Create builds action-selection evidence
 * from the trimmed id and the plan's actions, and dispatch-boundary evidence from the grant's
 * flags. It accepts only when four checks all pass: plan validation, action selection, grant
 * consumption and the dispatch boundary. Findings from every check are gathered in a fixed order
 * so the reason for a block can be read back. The nested evidence objects are kept next to the
 * flattened flags copied from them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalActionQueueGrantBindingEvidence
{
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Local Action Queue Grant-Bound Receipt";

    /// <summary>
    /// True only when Create found all four checks passing. A record built directly without Create
    /// keeps the default of false.
    /// </summary>
    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    [Display(Name = "Plan Validation Accepted")]
    public bool PlanValidationAccepted { get; init; }

    [Display(Name = "Requested Action ID Present")]
    public bool RequestedActionIdPresent { get; init; }

    [Display(Name = "Requested Action ID Matched Plan")]
    public bool RequestedActionIdMatchedPlan { get; init; }

    [Display(Name = "Requested Action ID Unique In Plan")]
    public bool RequestedActionIdUniqueInPlan { get; init; }

    [Display(Name = "Action Selection Accepted")]
    public bool ActionSelectionAccepted { get; init; }

    [Display(Name = "Selected Action Type Present")]
    public bool SelectedActionTypePresent { get; init; }

    [Display(Name = "Selected Action Reason Present")]
    public bool SelectedActionReasonPresent { get; init; }

    [Display(Name = "Grant Consumption Accepted")]
    public bool GrantConsumptionAccepted { get; init; }

    [Display(Name = "Command Planning Boundary Accepted")]
    public bool CommandPlanningBoundaryAccepted { get; init; }

    /// <summary>
    /// Create always sets this flag and the next three to false, whatever the grant evidence
    /// reports. The grant's own dispatch and public-site flags reach only the dispatch-boundary
    /// evidence.
    /// </summary>
    [Display(Name = "Command Dispatch Executed")]
    public bool CommandDispatchExecuted { get; init; }

    [Display(Name = "Public Site Command Dispatch Allowed")]
    public bool PublicSiteCommandDispatchAllowed { get; init; }

    [Display(Name = "Raw Shell Text Persisted")]
    public bool RawShellTextPersisted { get; init; }

    [Display(Name = "Selected Action Parameters Persisted")]
    public bool SelectedActionParametersPersisted { get; init; }

    /// <summary>
    /// Holds the trimmed id. A null request becomes an empty string here.
    /// </summary>
    [Display(Name = "Requested Action ID")]
    public string RequestedActionId { get; init; } = string.Empty;

    [Display(Name = "Selected Action Type")]
    public string SelectedActionType { get; init; } = string.Empty;

    /// <summary>
    /// Create copies both counts unchanged from the action-selection evidence.
    /// </summary>
    [Display(Name = "Plan Action Count")]
    public int PlanActionCount { get; init; }

    [Display(Name = "Matching Plan Action Count")]
    public int MatchingPlanActionCount { get; init; }

    [Display(Name = "Grant Consumption Evidence")]
    public CommandExecutionGrantConsumptionEvidence GrantConsumptionEvidence { get; init; } = new();

    [Display(Name = "Action Selection Evidence")]
    public LocalActionQueueActionSelectionEvidence ActionSelectionEvidence { get; init; } = new();

    [Display(Name = "Dispatch Boundary Evidence")]
    public LocalCommandDispatchBoundaryEvidence DispatchBoundaryEvidence { get; init; } = new();

    /// <summary>
    /// Create fills this list in order: the validation and grant blocks first, then the selection
    /// findings, then the boundary findings, then the acceptance line, which is added only when
    /// accepted.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    public static LocalActionQueueGrantBindingEvidence Create(
        LocalActionQueueValidationResult validationResult,
        CommandExecutionGrantConsumptionEvidence grantConsumptionEvidence,
        string requestedActionId,
        IReadOnlyList<LocalActionQueueActionSummary> planActions)
    {
        var findings = new List<string>();
        // Trimming happens before selection, so a request of "  a1 " is matched and stored as
        // "a1". A null id reaches the selection check as an empty string.
        var normalizedRequestedActionId = requestedActionId?.Trim() ?? string.Empty;
        var actionSelectionEvidence = LocalActionQueueActionSelectionEvidence.Create(
            normalizedRequestedActionId,
            planActions);
        // After the label, four of the nine flags are literal false and the other five come from
        // the grant consumption evidence. The boundary check therefore judges the grant's reported
        // dispatch, public-site and authority permissions.
        var dispatchBoundaryEvidence = LocalCommandDispatchBoundaryEvidence.Create(
            "active command grant consumption",
            grantConsumptionEvidence.CommandDispatchExecuted,
            false,
            false,
            false,
            false,
            grantConsumptionEvidence.PublicSiteDispatchAllowed,
            grantConsumptionEvidence.ProviderApiAuthorityAllowed,
            grantConsumptionEvidence.WikiAuthorityGrantAllowed,
            grantConsumptionEvidence.SolveliaAuthorityGrantAllowed);

        // A failed check adds its message but does not return early, so every check's findings are
        // still collected for the caller.
        if (!validationResult.Valid)
        {
            findings.Add("Local action queue grant binding blocked: queue plan validation did not accept the plan.");
        }

        if (!grantConsumptionEvidence.IsAccepted)
        {
            findings.Add("Local action queue grant binding blocked: active command grant consumption was not accepted.");
        }

        findings.AddRange(actionSelectionEvidence.Findings);
        findings.AddRange(dispatchBoundaryEvidence.Findings);

        // The selection and boundary checks gate acceptance only through their IsAccepted flags.
        // Example: the plan is valid and the grant is accepted, but the selection evidence is not
        // accepted. Then accepted is false, the selection findings are kept, and no acceptance
        // line is added.
        var accepted = validationResult.Valid &&
            actionSelectionEvidence.IsAccepted &&
            grantConsumptionEvidence.IsAccepted &&
            dispatchBoundaryEvidence.IsAccepted;

        if (accepted)
        {
            findings.Add("Local action queue grant binding accepted for command planning boundary.");
        }

        // Flattens the sub-evidence flags for display and keeps the nested objects as well.
        // CommandPlanningBoundaryAccepted always equals IsAccepted.
        return new LocalActionQueueGrantBindingEvidence
        {
            IsAccepted = accepted,
            PlanValidationAccepted = validationResult.Valid,
            RequestedActionIdPresent = actionSelectionEvidence.RequestedActionIdPresent,
            RequestedActionIdMatchedPlan = actionSelectionEvidence.RequestedActionIdMatchedPlan,
            RequestedActionIdUniqueInPlan = actionSelectionEvidence.RequestedActionIdUniqueInPlan,
            ActionSelectionAccepted = actionSelectionEvidence.IsAccepted,
            SelectedActionTypePresent = actionSelectionEvidence.SelectedActionTypePresent,
            SelectedActionReasonPresent = actionSelectionEvidence.SelectedActionReasonPresent,
            GrantConsumptionAccepted = grantConsumptionEvidence.IsAccepted,
            CommandPlanningBoundaryAccepted = accepted,
            CommandDispatchExecuted = false,
            PublicSiteCommandDispatchAllowed = false,
            RawShellTextPersisted = false,
            SelectedActionParametersPersisted = false,
            RequestedActionId = normalizedRequestedActionId,
            SelectedActionType = actionSelectionEvidence.SelectedActionType,
            PlanActionCount = actionSelectionEvidence.PlanActionCount,
            MatchingPlanActionCount = actionSelectionEvidence.MatchingPlanActionCount,
            GrantConsumptionEvidence = grantConsumptionEvidence,
            ActionSelectionEvidence = actionSelectionEvidence,
            DispatchBoundaryEvidence = dispatchBoundaryEvidence,
            Findings = findings
        };
    }
}
