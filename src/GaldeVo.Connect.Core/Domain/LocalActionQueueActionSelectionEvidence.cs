using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Describes whether a requested action was selected from a local action queue plan.
/// </summary>
public sealed record LocalActionQueueActionSelectionEvidence
{
    /// <summary>
    /// Handles required for.
    /// </summary>
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Local Action Queue Selected Action Evidence";

    /// <summary>
    /// Gets or initializes whether the item is accepted.
    /// </summary>
    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    /// <summary>
    /// Handles requested action id present.
    /// </summary>
    [Display(Name = "Requested Action ID Present")]
    public bool RequestedActionIdPresent { get; init; }

    /// <summary>
    /// Handles requested action id matched plan.
    /// </summary>
    [Display(Name = "Requested Action ID Matched Plan")]
    public bool RequestedActionIdMatchedPlan { get; init; }

    /// <summary>
    /// Handles requested action id unique in plan.
    /// </summary>
    [Display(Name = "Requested Action ID Unique In Plan")]
    public bool RequestedActionIdUniqueInPlan { get; init; }

    /// <summary>
    /// Handles selected action type present.
    /// </summary>
    [Display(Name = "Selected Action Type Present")]
    public bool SelectedActionTypePresent { get; init; }

    /// <summary>
    /// Handles selected action reason present.
    /// </summary>
    [Display(Name = "Selected Action Reason Present")]
    public bool SelectedActionReasonPresent { get; init; }

    /// <summary>
    /// Gets or initializes whether raw shell text was persisted.
    /// </summary>
    [Display(Name = "Raw Shell Text Persisted")]
    public bool RawShellTextPersisted { get; init; }

    /// <summary>
    /// Gets or initializes whether plan parameters were persisted.
    /// </summary>
    [Display(Name = "Plan Parameters Persisted")]
    public bool PlanParametersPersisted { get; init; }

    /// <summary>
    /// Handles requested action id.
    /// </summary>
    [Display(Name = "Requested Action ID")]
    public string RequestedActionId { get; init; } = string.Empty;

    /// <summary>
    /// Handles selected action type.
    /// </summary>
    [Display(Name = "Selected Action Type")]
    public string SelectedActionType { get; init; } = string.Empty;

    /// <summary>
    /// Handles plan action count.
    /// </summary>
    [Display(Name = "Plan Action Count")]
    public int PlanActionCount { get; init; }

    /// <summary>
    /// Handles matching plan action count.
    /// </summary>
    [Display(Name = "Matching Plan Action Count")]
    public int MatchingPlanActionCount { get; init; }

    /// <summary>
    /// Handles findings.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];

    /// <summary>
    /// Creates selection evidence for a requested action against the queue plan.
    /// </summary>
    /// <param name="requestedActionId">The requested action id.</param>
    /// <param name="planActions">The plan actions.</param>
    /// <returns>A local action queue action selection evidence value.</returns>
    public static LocalActionQueueActionSelectionEvidence Create(
        string? requestedActionId,
        IReadOnlyList<LocalActionQueueActionSummary> planActions)
    {
        var findings = new List<string>();
        var actionId = requestedActionId?.Trim() ?? string.Empty;
        var requestedActionIdPresent = !string.IsNullOrWhiteSpace(actionId);

        // Plan entries with a blank id are dropped before matching, so they never count toward
        // PlanActionCount or MatchingPlanActionCount; ids and types are trimmed on copies made
        // with "with", leaving the caller's summaries as they are.
        var normalizedPlanActions = (planActions ?? [])
            .Where(action => !string.IsNullOrWhiteSpace(action.ActionId))
            .Select(action => action with
            {
                ActionId = action.ActionId.Trim(),
                ActionType = action.ActionType.Trim()
            })
            .ToArray();

        // Matching is ordinal and case-sensitive against the trimmed request, so " a1 " matches
        // "a1" but "A1" does not. A blank request skips matching entirely and yields zero matches.
        var matchedActions = requestedActionIdPresent
            ? normalizedPlanActions
                .Where(action => string.Equals(action.ActionId, actionId, StringComparison.Ordinal))
                .ToArray()
            : [];

        var matchingPlanActionCount = matchedActions.Length;
        var requestedActionIdMatchedPlan = matchingPlanActionCount > 0;
        // Uniqueness is the real gate: two plan entries sharing one id give a count of 2, which is
        // matched but not unique, and no action is selected.
        var requestedActionIdUniqueInPlan = matchingPlanActionCount == 1;
        // When the id is missing, unmatched or duplicated, a default summary stands in, so the
        // type and reason checks below read that default instead of failing on an empty array.
        var selectedAction = requestedActionIdUniqueInPlan
            ? matchedActions[0]
            : new LocalActionQueueActionSummary();
        var selectedActionTypePresent = !string.IsNullOrWhiteSpace(selectedAction.ActionType);
        var selectedActionReasonPresent = selectedAction.ReasonPresent;

        if (!requestedActionIdPresent)
        {
            findings.Add("Local action queue selected action blocked: requested action identity is required.");
        }

        // These findings are mutually exclusive, so at most one identity finding is recorded, and
        // the most basic failure is reported first.
        if (requestedActionIdPresent && !requestedActionIdMatchedPlan)
        {
            findings.Add("Local action queue selected action blocked: requested action identity is not present in the queue plan.");
        }

        if (requestedActionIdPresent && requestedActionIdMatchedPlan && !requestedActionIdUniqueInPlan)
        {
            findings.Add("Local action queue selected action blocked: requested action identity appears more than once in the queue plan.");
        }

        // Type and reason findings are raised only for a unique match, so a duplicated or unknown
        // id is not also reported as missing a type or reason.
        if (requestedActionIdUniqueInPlan && !selectedActionTypePresent)
        {
            findings.Add("Local action queue selected action blocked: selected action type is required.");
        }

        if (requestedActionIdUniqueInPlan && !selectedActionReasonPresent)
        {
            findings.Add("Local action queue selected action blocked: selected action reason is required.");
        }

        // Every check must hold; for example, a unique match with a type but no reason is still
        // rejected, with one finding.
        var isAccepted = requestedActionIdPresent
            && requestedActionIdMatchedPlan
            && requestedActionIdUniqueInPlan
            && selectedActionTypePresent
            && selectedActionReasonPresent;

        // The accepted finding is added only when no blocking finding was recorded, so Findings
        // never mixes acceptance with a block.
        if (isAccepted)
        {
            findings.Add("Local action queue selected action accepted with display-safe action type only.");
        }

        // Only the trimmed id, the selected type and counts are stored; both persistence flags are
        // always false, and no other field of the summary is copied.
        return new LocalActionQueueActionSelectionEvidence
        {
            IsAccepted = isAccepted,
            RequestedActionIdPresent = requestedActionIdPresent,
            RequestedActionIdMatchedPlan = requestedActionIdMatchedPlan,
            RequestedActionIdUniqueInPlan = requestedActionIdUniqueInPlan,
            SelectedActionTypePresent = selectedActionTypePresent,
            SelectedActionReasonPresent = selectedActionReasonPresent,
            RawShellTextPersisted = false,
            PlanParametersPersisted = false,
            RequestedActionId = actionId,
            SelectedActionType = selectedAction.ActionType,
            PlanActionCount = normalizedPlanActions.Length,
            MatchingPlanActionCount = matchingPlanActionCount,
            Findings = findings
        };
    }
}
