/*
 * Builds an immutable record that decides whether a local command step may move on, using the
 * planning-boundary evidence and a requested action id supplied by the caller. Create trims the
 * inputs and derives presence and acceptance flags. It passes the boundary's dispatch and
 * persistence flags to LocalCommandDispatchBoundaryEvidence.Create and adds one blocking finding
 * for each check that fails. A step is accepted only when every check passes, including the
 * dispatch result. The returned record reports all of its own dispatch, persistence and authority
 * flags as false, and it keeps the planning and dispatch evidence it was judged on.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace GaldeVo.Connect.Core.Domain;

public sealed partial record LocalCommandStepEvidence
{
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } =
        "Required For Local Command Step Evidence";

    /// <summary>
    /// True only when Create found every planning, identity and dispatch check satisfied; it always
    /// equals CommandStepAccepted.
    /// </summary>
    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    [Display(Name = "Planning Boundary Present")]
    public bool PlanningBoundaryPresent { get; init; }

    [Display(Name = "Planning Boundary Accepted")]
    public bool PlanningBoundaryAccepted { get; init; }

    [Display(Name = "Command Planning Accepted")]
    public bool CommandPlanningAccepted { get; init; }

    [Display(Name = "Requested Action ID Present")]
    public bool RequestedActionIdPresent { get; init; }

    /// <summary>
    /// False whenever no requested id was given, so the record never shows a match against an empty
    /// id.
    /// </summary>
    [Display(Name = "Requested Action ID Matched Planning Boundary")]
    public bool RequestedActionIdMatchedPlanningBoundary { get; init; }

    [Display(Name = "Action Selection Accepted")]
    public bool ActionSelectionAccepted { get; init; }

    [Display(Name = "Selected Action Type Present")]
    public bool SelectedActionTypePresent { get; init; }

    [Display(Name = "Selected Action Reason Present")]
    public bool SelectedActionReasonPresent { get; init; }

    [Display(Name = "Receipt Plan SHA 256 Present")]
    public bool ReceiptPlanSha256Present { get; init; }

    /// <summary>
    /// The display name says "Grant Present", but the value comes from a non-blank trimmed grant id
    /// in the boundary.
    /// </summary>
    [Display(Name = "Grant Present")]
    public bool GrantIdPresent { get; init; }

    [Display(Name = "Request Present")]
    public bool RequestIdPresent { get; init; }

    [Display(Name = "Command Step Accepted")]
    public bool CommandStepAccepted { get; init; }

    /// <summary>
    /// Create always sets this flag and the persistence and authority flags below to false; what
    /// the boundary actually reported is kept in DispatchBoundaryEvidence and its findings.
    /// </summary>
    [Display(Name = "Command Dispatch Executed")]
    public bool CommandDispatchExecuted { get; init; }

    [Display(Name = "Raw Shell Text Persisted")]
    public bool RawShellTextPersisted { get; init; }

    [Display(Name = "Plan Parameters Persisted")]
    public bool PlanParametersPersisted { get; init; }

    [Display(Name = "Selected Action Parameters Persisted")]
    public bool SelectedActionParametersPersisted { get; init; }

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

    [Display(Name = "Requested Action ID")]
    public string RequestedActionId { get; init; } = string.Empty;

    /// <summary>
    /// Holds the boundary's trimmed hash even when it failed the SHA-256 format check, so a bad
    /// value stays visible next to a false ReceiptPlanSha256Present.
    /// </summary>
    [Display(Name = "Receipt Plan SHA 256")]
    public string ReceiptPlanSha256 { get; init; } = string.Empty;

    [Display(Name = "Selected Action Type")]
    public string SelectedActionType { get; init; } = string.Empty;

    [Display(Name = "Grant")]
    public string GrantId { get; init; } = string.Empty;

    [Display(Name = "Request")]
    public string RequestId { get; init; } = string.Empty;

    /// <summary>
    /// When Create is given null, this holds a fresh default boundary instead of null, so readers
    /// must check PlanningBoundaryPresent rather than testing this for null.
    /// </summary>
    [Display(Name = "Planning Boundary Evidence")]
    public LocalCommandPlanningBoundaryEvidence PlanningBoundaryEvidence { get; init; } =
        new();

    [Display(Name = "Dispatch Boundary Evidence")]
    public LocalCommandDispatchBoundaryEvidence DispatchBoundaryEvidence { get; init; } =
        new();

    /// <summary>
    /// Blocking findings come first, in check order, then the dispatch findings; an accepted step
    /// adds one closing line.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Takes no other inputs and runs no command; it only judges the evidence and returns a new
    /// record.
    /// </summary>
    public static LocalCommandStepEvidence Create(
        LocalCommandPlanningBoundaryEvidence? planningBoundaryEvidence,
        string requestedActionId)
    {
        var findings = new List<string>();
        // Leading and trailing whitespace is dropped, so " act-1 " becomes "act-1", and a null id
        // becomes empty, which later counts as absent.
        var normalizedRequestedActionId = requestedActionId?.Trim() ?? string.Empty;
        // A missing boundary is replaced with a default instance so the later reads need no null
        // checks; PlanningBoundaryPresent still records that none was passed.
        var boundary =
            planningBoundaryEvidence ?? new LocalCommandPlanningBoundaryEvidence();

        // Trimming before the format check means a hash with a trailing newline or spaces is
        // judged and stored without them.
        var receiptPlanSha256 = boundary.ReceiptPlanSha256.Trim();
        var grantId = boundary.GrantId.Trim();
        var requestId = boundary.RequestId.Trim();

        var planningBoundaryPresent = planningBoundaryEvidence is not null;
        var planningBoundaryAccepted = boundary.IsAccepted;
        var commandPlanningAccepted = boundary.CommandPlanningAccepted;
        var actionSelectionAccepted = boundary.ActionSelectionAccepted;
        var selectedActionTypePresent = boundary.SelectedActionTypePresent;
        var selectedActionReasonPresent = boundary.SelectedActionReasonPresent;
        var selectedActionParametersPersisted =
            boundary.SelectedActionParametersPersisted;

        var requestedActionIdPresent =
            !string.IsNullOrWhiteSpace(normalizedRequestedActionId);

        // The boundary's id is compared without trimming and by exact ordinal value, so a boundary
        // "act-1" matches a trimmed request "act-1" but not "Act-1".
        var requestedActionIdMatchedPlanningBoundary =
            requestedActionIdPresent &&
            string.Equals(
                boundary.RequestedActionId,
                normalizedRequestedActionId,
                StringComparison.Ordinal);

        // Needs exactly 64 hex digits in either case; 63 digits, or any character outside 0-9 and
        // a-f, gives false.
        var receiptPlanSha256Present = IsSha256(receiptPlanSha256);
        var grantIdPresent = !string.IsNullOrWhiteSpace(grantId);
        var requestIdPresent = !string.IsNullOrWhiteSpace(requestId);

        // The dispatch check always gets false for provider, wiki and SOLVELIA authority, whatever
        // the boundary holds, so only the boundary's own dispatch and persistence flags can fail
        // it here.
        var dispatchBoundaryEvidence =
            LocalCommandDispatchBoundaryEvidence.Create(
                sourceBoundary: "planning boundary",
                commandDispatchExecuted: boundary.CommandDispatchExecuted,
                rawShellTextPersisted: boundary.RawShellTextPersisted,
                planParametersPersisted:
                    boundary.PlanParametersPersisted ||
                    selectedActionParametersPersisted,
                promptTextPersisted: boundary.PromptTextPersisted,
                generatedTextPersisted: boundary.GeneratedTextPersisted,
                publicSiteCommandDispatchAllowed:
                    boundary.PublicSiteCommandDispatchAllowed,
                providerApiAuthorityAllowed: false,
                wikiAuthorityGrantAllowed: false,
                solveliaAuthorityGrantAllowed: false);

        // Without a boundary, only this finding is raised for the boundary; the boundary checks
        // below are skipped so one missing input does not produce a list of repeated findings.
        if (!planningBoundaryPresent)
        {
            findings.Add("Local command step blocked: planning boundary evidence is required.");
        }

        if (planningBoundaryPresent && !planningBoundaryAccepted)
        {
            findings.Add("Local command step blocked: planning boundary evidence was not accepted.");
        }

        if (planningBoundaryPresent && !commandPlanningAccepted)
        {
            findings.Add("Local command step blocked: command planning was not accepted.");
        }

        if (planningBoundaryPresent && !actionSelectionAccepted)
        {
            findings.Add("Local command step blocked: selected action evidence was not accepted.");
        }

        if (planningBoundaryPresent && !selectedActionTypePresent)
        {
            findings.Add("Local command step blocked: selected action type is required.");
        }

        if (planningBoundaryPresent && !selectedActionReasonPresent)
        {
            findings.Add("Local command step blocked: selected action reason is required.");
        }

        // The requested-id checks do not depend on the boundary, so a missing or mismatched id is
        // reported even when no boundary was given.
        if (!requestedActionIdPresent)
        {
            findings.Add("Local command step blocked: requested action identity is required.");
        }

        // Skipped when the id is absent, so a blank id gets only the "required" finding and not a
        // mismatch as well.
        if (requestedActionIdPresent && !requestedActionIdMatchedPlanningBoundary)
        {
            findings.Add("Local command step blocked: requested action identity does not match planning boundary evidence.");
        }

        // The hash, grant and request checks use the trimmed values, so a grant id of "   " counts
        // as missing.
        if (planningBoundaryPresent && !receiptPlanSha256Present)
        {
            findings.Add("Local command step blocked: planner receipt plan SHA-256 is required.");
        }

        if (planningBoundaryPresent && !grantIdPresent)
        {
            findings.Add("Local command step blocked: command grant identity is required.");
        }

        if (planningBoundaryPresent && !requestIdPresent)
        {
            findings.Add("Local command step blocked: command request identity is required.");
        }

        // Appended after the step's own findings, so the dispatch results always come last in the
        // list.
        findings.AddRange(dispatchBoundaryEvidence.Findings);

        // Every condition from the findings above must hold. A missing requested id makes the
        // match false, so it blocks acceptance even though it has its own finding.
        var commandStepAccepted =
            planningBoundaryPresent &&
            planningBoundaryAccepted &&
            commandPlanningAccepted &&
            actionSelectionAccepted &&
            selectedActionTypePresent &&
            selectedActionReasonPresent &&
            requestedActionIdMatchedPlanningBoundary &&
            receiptPlanSha256Present &&
            grantIdPresent &&
            requestIdPresent &&
            dispatchBoundaryEvidence.IsAccepted;

        // Added only on acceptance, so an accepted record holds this line after any dispatch
        // findings.
        if (commandStepAccepted)
        {
            findings.Add("Local command step accepted for later local dispatch gate review.");
        }

        // Selected action type is copied from the boundary as-is, while the ids and hash use their
        // trimmed forms.
        return new LocalCommandStepEvidence
        {
            IsAccepted = commandStepAccepted,

            PlanningBoundaryPresent = planningBoundaryPresent,
            PlanningBoundaryAccepted = planningBoundaryAccepted,
            CommandPlanningAccepted = commandPlanningAccepted,

            RequestedActionIdPresent = requestedActionIdPresent,
            RequestedActionIdMatchedPlanningBoundary =
                requestedActionIdMatchedPlanningBoundary,

            ActionSelectionAccepted = actionSelectionAccepted,
            SelectedActionTypePresent = selectedActionTypePresent,
            SelectedActionReasonPresent = selectedActionReasonPresent,

            ReceiptPlanSha256Present = receiptPlanSha256Present,
            GrantIdPresent = grantIdPresent,
            RequestIdPresent = requestIdPresent,

            CommandStepAccepted = commandStepAccepted,
            CommandDispatchExecuted = false,
            RawShellTextPersisted = false,
            PlanParametersPersisted = false,
            SelectedActionParametersPersisted = false,
            PromptTextPersisted = false,
            GeneratedTextPersisted = false,
            PublicSiteCommandDispatchAllowed = false,
            ProviderApiAuthorityAllowed = false,
            WikiAuthorityGrantAllowed = false,
            SolveliaAuthorityGrantAllowed = false,

            RequestedActionId = normalizedRequestedActionId,
            ReceiptPlanSha256 = receiptPlanSha256,
            SelectedActionType = boundary.SelectedActionType,
            GrantId = grantId,
            RequestId = requestId,

            PlanningBoundaryEvidence = boundary,
            DispatchBoundaryEvidence = dispatchBoundaryEvidence,
            Findings = findings
        };
    }

    /// <summary>
    /// Expects an already trimmed value, as Create passes.
    /// </summary>
    private static bool IsSha256(string value)
    {
        return Sha256Regex().IsMatch(value);
    }

    /// <summary>
    /// The pattern is anchored at both ends with ^ and $, so a longer string that contains a valid
    /// hash is rejected.
    /// </summary>
    [GeneratedRegex("^[a-fA-F0-9]{64}$")]
    private static partial Regex Sha256Regex();
}
