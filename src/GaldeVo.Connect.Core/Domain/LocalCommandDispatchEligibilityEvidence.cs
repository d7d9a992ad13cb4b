/*
 * Decides whether a planner record's selected action may move on to owner-local executor review,
 * and keeps that decision as an immutable record. Create turns null inputs into defaults and runs
 * a series of boolean checks on the planner record and the requested action id. It also passes the
 * planner's persistence and authority flags to LocalCommandDispatchBoundaryEvidence.Create,
 * collects a finding for each failed check, and ANDs every check into IsAccepted. The result
 * copies identifying fields from the planner, keeps the planner and boundary evidence as nested
 * values, and sets its own execution, persistence and authority flags to false.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalCommandDispatchEligibilityEvidence
{
    /// <summary>
    /// Lookup ignores case under ordinal rules, so a planner type of "Click" matches "click".
    /// Create trims the type before looking it up. Any type not listed here, such as "drag", fails
    /// the support check.
    /// </summary>
    public static readonly HashSet<string> SupportedActionTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        "observe",
        "screenshot",
        "move",
        "click",
        "double_click",
        "type",
        "hotkey",
        "open_app",
        "open_url",
        "wait",
        "focus_window",
        "list_windows"
    };

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Local Command Dispatch Eligibility Review";

    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    [Display(Name = "Planner Record Present")]
    public bool PlannerRecordPresent { get; init; }

    [Display(Name = "Planner Record Accepted")]
    public bool PlannerRecordAccepted { get; init; }

    [Display(Name = "Requested Action ID Present")]
    public bool RequestedActionIdPresent { get; init; }

    [Display(Name = "Requested Action ID Matched Planner Record")]
    public bool RequestedActionIdMatchedPlannerRecord { get; init; }

    [Display(Name = "Action Selection Accepted")]
    public bool ActionSelectionAccepted { get; init; }

    [Display(Name = "Selected Action Type Present")]
    public bool SelectedActionTypePresent { get; init; }

    [Display(Name = "Selected Action Type Supported")]
    public bool SelectedActionTypeSupported { get; init; }

    [Display(Name = "Selected Action Reason Present")]
    public bool SelectedActionReasonPresent { get; init; }

    [Display(Name = "Dispatch Boundary Accepted")]
    public bool DispatchBoundaryAccepted { get; init; }

    [Display(Name = "Command Dispatch Eligibility Accepted")]
    public bool CommandDispatchEligibilityAccepted { get; init; }

    /// <summary>
    /// Create sets this and the persistence and authority flags below to false whatever the planner
    /// reports. The planner's own values show up only through DispatchBoundaryAccepted and
    /// DispatchBoundaryEvidence.
    /// </summary>
    [Display(Name = "Command Dispatch Executed")]
    public bool CommandDispatchExecuted { get; init; }

    [Display(Name = "Raw Shell Text Persisted")]
    public bool RawShellTextPersisted { get; init; }

    [Display(Name = "Plan Parameters Persisted")]
    public bool PlanParametersPersisted { get; init; }

    [Display(Name = "Prompt Text Persisted")]
    public bool PromptTextPersisted { get; init; }

    [Display(Name = "Generated Text Persisted")]
    public bool GeneratedTextPersisted { get; init; }

    [Display(Name = "Public Site Command Dispatch Allowed")]
    public bool PublicSiteCommandDispatchAllowed { get; init; }

    [Display(Name = "Provider API Authority Allowed")]
    public bool ProviderApiAuthorityAllowed { get; init; }

    [Display(Name = "Wiki Authority Grant Allowed")]
    public bool WikiAuthorityGrantAllowed { get; init; }

    [Display(Name = "SOLVELIA Authority Grant Allowed")]
    public bool SolveliaAuthorityGrantAllowed { get; init; }

    /// <summary>
    /// Stored after trimming, so it can differ from the caller's raw argument.
    /// </summary>
    [Display(Name = "Requested Action ID")]
    public string RequestedActionId { get; init; } = string.Empty;

    [Display(Name = "Receipt Plan SHA 256")]
    public string ReceiptPlanSha256 { get; init; } = string.Empty;

    [Display(Name = "Selected Action Type")]
    public string SelectedActionType { get; init; } = string.Empty;

    [Display(Name = "Grant")]
    public string GrantId { get; init; } = string.Empty;

    [Display(Name = "Request")]
    public string RequestId { get; init; } = string.Empty;

    [Display(Name = "Planner Record")]
    public LocalCommandPlannerRecord PlannerRecord { get; init; } = new();

    [Display(Name = "Dispatch Boundary Evidence")]
    public LocalCommandDispatchBoundaryEvidence DispatchBoundaryEvidence { get; init; } = new();

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// A null plannerRecord is replaced by a default instance so later property reads need no null
    /// checks. plannerPresent still records that the caller passed null.
    /// </summary>
    public static LocalCommandDispatchEligibilityEvidence Create(
        LocalCommandPlannerRecord? plannerRecord,
        string? requestedActionId)
    {
        var findings = new List<string>();
        var planner = plannerRecord ?? new LocalCommandPlannerRecord();
        // A null or whitespace-only id trims to empty and is then treated as absent.
        var requestedId = requestedActionId?.Trim() ?? string.Empty;
        var actionType = planner.SelectedActionType.Trim();
        var plannerPresent = plannerRecord is not null;
        // Both of the planner's acceptance flags must be true.
        var plannerAccepted = planner.IsAccepted && planner.CommandPlannerRecordAccepted;
        var requestedIdPresent = !string.IsNullOrWhiteSpace(requestedId);
        // Only the caller's id is trimmed, and the comparison is case-sensitive. For example, " A1
        // " becomes "A1" and matches a planner id of "A1" but not "a1" or " A1".
        var requestedIdMatched = requestedIdPresent
            && string.Equals(planner.RequestedActionId, requestedId, StringComparison.Ordinal);
        var actionSelectionAccepted = planner.ActionSelectionAccepted;
        // The planner's presence flag alone is not enough; the trimmed type must also be
        // non-blank.
        var actionTypePresent = planner.SelectedActionTypePresent
            && !string.IsNullOrWhiteSpace(actionType);
        var actionTypeSupported = actionTypePresent
            && SupportedActionTypes.Contains(actionType);
        var reasonPresent = planner.SelectedActionReasonPresent;
        // Both kinds of parameter persistence are merged into one argument, so either flag being
        // true is passed on as persisted parameters.
        var boundary = LocalCommandDispatchBoundaryEvidence.Create(
            "planner record",
            planner.CommandDispatchExecuted,
            planner.RawShellTextPersisted,
            planner.PlanParametersPersisted || planner.SelectedActionParametersPersisted,
            planner.PromptTextPersisted,
            planner.GeneratedTextPersisted,
            planner.PublicSiteCommandDispatchAllowed,
            planner.ProviderApiAuthorityAllowed,
            planner.WikiAuthorityGrantAllowed,
            planner.SolveliaAuthorityGrantAllowed);

        // Each planner-dependent check below is gated on plannerPresent, so a null planner yields
        // only the "required" finding rather than a cascade of failures read from the default
        // instance.
        if (!plannerPresent)
        {
            findings.Add("Local command dispatch eligibility blocked: planner record is required.");
        }

        if (plannerPresent && !plannerAccepted)
        {
            findings.Add("Local command dispatch eligibility blocked: planner record was not accepted.");
        }

        if (!requestedIdPresent)
        {
            findings.Add("Local command dispatch eligibility blocked: requested action identity is required.");
        }

        // A mismatch is reported only when an id was supplied, so a missing id produces one
        // finding, not two.
        if (requestedIdPresent && !requestedIdMatched)
        {
            findings.Add("Local command dispatch eligibility blocked: requested action identity does not match planner record.");
        }

        if (plannerPresent && !actionSelectionAccepted)
        {
            findings.Add("Local command dispatch eligibility blocked: selected action evidence was not accepted.");
        }

        if (plannerPresent && !actionTypePresent)
        {
            findings.Add("Local command dispatch eligibility blocked: selected action type is required.");
        }

        // Support is judged only for a present type, keeping "required" and "not supported"
        // mutually exclusive.
        if (actionTypePresent && !actionTypeSupported)
        {
            findings.Add("Local command dispatch eligibility blocked: selected action type is not supported by the local dispatch lane.");
        }

        if (plannerPresent && !reasonPresent)
        {
            findings.Add("Local command dispatch eligibility blocked: selected action reason is required.");
        }

        // Boundary findings come after the local ones, so local reasons are listed first.
        findings.AddRange(boundary.Findings);

        // Every local check and the boundary verdict must hold. Findings alone do not decide
        // acceptance.
        var accepted = plannerPresent
            && plannerAccepted
            && requestedIdPresent
            && requestedIdMatched
            && actionSelectionAccepted
            && actionTypePresent
            && actionTypeSupported
            && reasonPresent
            && boundary.IsAccepted;

        // The acceptance message is added last, after any boundary findings.
        if (accepted)
        {
            findings.Add("Local command dispatch eligibility accepted for owner-local executor review.");
        }

        // The hash, grant id and request id are copied from the planner unchanged.
        // RequestedActionId and SelectedActionType keep their trimmed forms, and the output flags
        // are fixed to false.
        return new LocalCommandDispatchEligibilityEvidence
        {
            IsAccepted = accepted,
            PlannerRecordPresent = plannerPresent,
            PlannerRecordAccepted = plannerAccepted,
            RequestedActionIdPresent = requestedIdPresent,
            RequestedActionIdMatchedPlannerRecord = requestedIdMatched,
            ActionSelectionAccepted = actionSelectionAccepted,
            SelectedActionTypePresent = actionTypePresent,
            SelectedActionTypeSupported = actionTypeSupported,
            SelectedActionReasonPresent = reasonPresent,
            DispatchBoundaryAccepted = boundary.IsAccepted,
            CommandDispatchEligibilityAccepted = accepted,
            CommandDispatchExecuted = false,
            RawShellTextPersisted = false,
            PlanParametersPersisted = false,
            PromptTextPersisted = false,
            GeneratedTextPersisted = false,
            PublicSiteCommandDispatchAllowed = false,
            ProviderApiAuthorityAllowed = false,
            WikiAuthorityGrantAllowed = false,
            SolveliaAuthorityGrantAllowed = false,
            RequestedActionId = requestedId,
            ReceiptPlanSha256 = planner.ReceiptPlanSha256,
            SelectedActionType = actionType,
            GrantId = planner.GrantId,
            RequestId = planner.RequestId,
            PlannerRecord = planner,
            DispatchBoundaryEvidence = boundary,
            Findings = findings
        };
    }
}
