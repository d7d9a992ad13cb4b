/*
 * Builds an immutable planner record that decides, from command-step evidence and a
 * caller-supplied action ID, whether a local command plan may go on to a later dispatch gate
 * review. Create reads the evidence, or a blank substitute when it is null, and trims the
 * identifiers. It then derives one presence or acceptance flag per check, and each failed check
 * adds a "blocked" finding. A dispatch boundary evidence object, built from the same input,
 * contributes its own findings and acceptance. The record is accepted only when every flag and the
 * boundary evidence pass.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace GaldeVo.Connect.Core.Domain;

public sealed partial record LocalCommandPlannerRecord
{
    /// <summary>
    /// Create never sets this, so every record it builds carries this default label.
    /// </summary>
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } =
        "Required For Local Command Planner Record";

    /// <summary>
    /// Create assigns this and CommandPlannerRecordAccepted from the same computed value, so the
    /// two always agree on records it builds.
    /// </summary>
    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    [Display(Name = "Command Step Evidence Present")]
    public bool CommandStepEvidencePresent { get; init; }

    [Display(Name = "Command Step Accepted")]
    public bool CommandStepAccepted { get; init; }

    [Display(Name = "Planning Boundary Accepted")]
    public bool PlanningBoundaryAccepted { get; init; }

    [Display(Name = "Requested Action ID Present")]
    public bool RequestedActionIdPresent { get; init; }

    [Display(Name = "Requested Action ID Matched Command Step")]
    public bool RequestedActionIdMatchedCommandStep { get; init; }

    [Display(Name = "Action Selection Accepted")]
    public bool ActionSelectionAccepted { get; init; }

    [Display(Name = "Selected Action Type Present")]
    public bool SelectedActionTypePresent { get; init; }

    [Display(Name = "Selected Action Reason Present")]
    public bool SelectedActionReasonPresent { get; init; }

    [Display(Name = "Receipt Plan SHA 256 Present")]
    public bool ReceiptPlanSha256Present { get; init; }

    [Display(Name = "Grant Present")]
    public bool GrantIdPresent { get; init; }

    [Display(Name = "Request Present")]
    public bool RequestIdPresent { get; init; }

    [Display(Name = "Command Planner Record Accepted")]
    public bool CommandPlannerRecordAccepted { get; init; }

    /// <summary>
    /// This and the following persistence and authority flags are false on every record built by
    /// Create, even when the evidence reports them true. The evidence's values are judged only
    /// through DispatchBoundaryEvidence.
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

    /// <summary>
    /// Holds the trimmed caller-supplied ID, not the evidence's ID. It is empty when the caller
    /// passed null or only whitespace.
    /// </summary>
    [Display(Name = "Requested Action ID")]
    public string RequestedActionId { get; init; } =
        string.Empty;

    [Display(Name = "Receipt Plan SHA 256")]
    public string ReceiptPlanSha256 { get; init; } =
        string.Empty;

    /// <summary>
    /// Taken from the evidence as is, without the trimming applied to the other identifiers.
    /// </summary>
    [Display(Name = "Selected Action Type")]
    public string SelectedActionType { get; init; } =
        string.Empty;

    [Display(Name = "Grant")]
    public string GrantId { get; init; } =
        string.Empty;

    [Display(Name = "Request")]
    public string RequestId { get; init; } =
        string.Empty;

    /// <summary>
    /// When Create receives null, this holds a newly constructed default evidence instead of null.
    /// CommandStepEvidencePresent is what tells the two cases apart.
    /// </summary>
    [Display(Name = "Command Step Evidence")]
    public LocalCommandStepEvidence CommandStepEvidence { get; init; } =
        new();

    [Display(Name = "Dispatch Boundary Evidence")]
    public LocalCommandDispatchBoundaryEvidence DispatchBoundaryEvidence { get; init; } =
        new();

    /// <summary>
    /// Holds the blocked findings in check order, then the boundary's findings, then the acceptance
    /// note when the record is accepted.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } =
        Array.Empty<string>();

    /// <summary>
    /// Missing input becomes findings rather than exceptions: a null evidence and a null ID are
    /// replaced by defaults before any field is read.
    /// </summary>
    public static LocalCommandPlannerRecord Create(
        LocalCommandStepEvidence? commandStepEvidence,
        string? requestedActionId)
    {
        var findings = new List<string>();
        var expectedActionId = requestedActionId?.Trim() ?? string.Empty;
        // The substitute lets the reads below run without null checks. Most findings that depend
        // on its fields are gated on commandStepEvidencePresent, so a blank substitute does not
        // produce field-by-field complaints.
        var evidence = commandStepEvidence ?? new LocalCommandStepEvidence();
        var receiptPlanSha256 = evidence.ReceiptPlanSha256.Trim();
        var grantId = evidence.GrantId.Trim();
        var requestId = evidence.RequestId.Trim();

        var commandStepEvidencePresent = commandStepEvidence is not null;
        // Requires both the evidence's overall acceptance and its step-specific acceptance.
        var commandStepAccepted =
            evidence.IsAccepted &&
            evidence.CommandStepAccepted;
        var planningBoundaryAccepted =
            evidence.PlanningBoundaryAccepted;
        var actionSelectionAccepted =
            evidence.ActionSelectionAccepted;
        var selectedActionTypePresent =
            evidence.SelectedActionTypePresent;
        var selectedActionReasonPresent =
            evidence.SelectedActionReasonPresent;
        var selectedActionParametersPersisted =
            evidence.SelectedActionParametersPersisted;
        var requestedActionIdPresent = expectedActionId.Length > 0;
        // Compares the evidence ID, untrimmed, with the trimmed request using ordinal,
        // case-sensitive equality. For example, a request of " act-1 " becomes "act-1", which
        // matches evidence "act-1" but not "ACT-1" or "act-1 ". An empty request never counts as a
        // match.
        var requestedActionIdMatchedCommandStep =
            requestedActionIdPresent &&
            string.Equals(
                evidence.RequestedActionId,
                expectedActionId,
                StringComparison.Ordinal);
        // Presence means a well-formed digest, not just non-empty text: exactly 64 hex characters
        // of either case. A 63-character value or one with a prefix fails.
        var receiptPlanSha256Present =
            IsSha256(receiptPlanSha256);
        var grantIdPresent = grantId.Length > 0;
        var requestIdPresent = requestId.Length > 0;

        // Plan and selected-action parameter persistence are merged into one argument, so either
        // one being true reaches the boundary check as a single parameters-persisted flag.
        var dispatchBoundaryEvidence =
            LocalCommandDispatchBoundaryEvidence.Create(
                "command-step evidence",
                evidence.CommandDispatchExecuted,
                evidence.RawShellTextPersisted,
                evidence.PlanParametersPersisted || selectedActionParametersPersisted,
                evidence.PromptTextPersisted,
                evidence.GeneratedTextPersisted,
                evidence.PublicSiteCommandDispatchAllowed,
                evidence.ProviderApiAuthorityAllowed,
                evidence.WikiAuthorityGrantAllowed,
                evidence.SolveliaAuthorityGrantAllowed);

        // With no evidence, this is the only finding the evidence checks raise. The checks below
        // that read evidence fields are gated on presence, so a null input does not also report
        // every field as missing.
        if (!commandStepEvidencePresent)
        {
            findings.Add(
                "Local command planner record blocked: command-step evidence is required.");
        }

        if (commandStepEvidencePresent && !commandStepAccepted)
        {
            findings.Add(
                "Local command planner record blocked: command-step evidence was not accepted.");
        }

        if (commandStepEvidencePresent && !planningBoundaryAccepted)
        {
            findings.Add(
                "Local command planner record blocked: planning boundary evidence was not accepted.");
        }

        if (commandStepEvidencePresent && !actionSelectionAccepted)
        {
            findings.Add(
                "Local command planner record blocked: selected action evidence was not accepted.");
        }

        if (commandStepEvidencePresent && !selectedActionTypePresent)
        {
            findings.Add(
                "Local command planner record blocked: selected action type is required.");
        }

        if (commandStepEvidencePresent && !selectedActionReasonPresent)
        {
            findings.Add(
                "Local command planner record blocked: selected action reason is required.");
        }

        // The requested-ID checks are not gated on evidence presence. An empty ID gives this
        // finding only, never the mismatch finding as well.
        if (!requestedActionIdPresent)
        {
            findings.Add(
                "Local command planner record blocked: requested action identity is required.");
        }

        if (requestedActionIdPresent && !requestedActionIdMatchedCommandStep)
        {
            findings.Add(
                "Local command planner record blocked: requested action identity does not match command-step evidence.");
        }

        if (commandStepEvidencePresent && !receiptPlanSha256Present)
        {
            findings.Add(
                "Local command planner record blocked: receipt plan SHA-256 is required.");
        }

        if (commandStepEvidencePresent && !grantIdPresent)
        {
            findings.Add(
                "Local command planner record blocked: command grant identity is required.");
        }

        if (commandStepEvidencePresent && !requestIdPresent)
        {
            findings.Add(
                "Local command planner record blocked: command request identity is required.");
        }

        // Boundary findings are appended after the record's own findings whatever the other checks
        // concluded.
        findings.AddRange(dispatchBoundaryEvidence.Findings);

        // Each term corresponds to one blocked-finding condition above, so an accepted record
        // never carries any of those findings. requestedActionIdMatchedCommandStep already implies
        // the ID is present, so it needs no separate presence term. Only the boundary's findings
        // can appear alongside acceptance.
        var commandPlannerRecordAccepted =
            commandStepEvidencePresent &&
            commandStepAccepted &&
            planningBoundaryAccepted &&
            actionSelectionAccepted &&
            selectedActionTypePresent &&
            selectedActionReasonPresent &&
            requestedActionIdMatchedCommandStep &&
            receiptPlanSha256Present &&
            grantIdPresent &&
            requestIdPresent &&
            dispatchBoundaryEvidence.IsAccepted;

        // Added after all other findings, so when present it is always the last entry.
        if (commandPlannerRecordAccepted)
        {
            findings.Add(
                "Local command planner record accepted for later local dispatch gate review.");
        }

        // The identifiers stored here are the trimmed values, apart from SelectedActionType. The
        // original evidence object, or its blank substitute, is kept alongside them for later
        // inspection.
        return new LocalCommandPlannerRecord
        {
            IsAccepted =
                commandPlannerRecordAccepted,
            CommandStepEvidencePresent =
                commandStepEvidencePresent,
            CommandStepAccepted =
                commandStepAccepted,
            PlanningBoundaryAccepted =
                planningBoundaryAccepted,
            RequestedActionIdPresent =
                requestedActionIdPresent,
            RequestedActionIdMatchedCommandStep =
                requestedActionIdMatchedCommandStep,
            ActionSelectionAccepted =
                actionSelectionAccepted,
            SelectedActionTypePresent =
                selectedActionTypePresent,
            SelectedActionReasonPresent =
                selectedActionReasonPresent,
            ReceiptPlanSha256Present =
                receiptPlanSha256Present,
            GrantIdPresent =
                grantIdPresent,
            RequestIdPresent =
                requestIdPresent,
            CommandPlannerRecordAccepted =
                commandPlannerRecordAccepted,
            CommandDispatchExecuted =
                false,
            RawShellTextPersisted =
                false,
            PlanParametersPersisted =
                false,
            SelectedActionParametersPersisted =
                false,
            PromptTextPersisted =
                false,
            GeneratedTextPersisted =
                false,
            PublicSiteCommandDispatchAllowed =
                false,
            ProviderApiAuthorityAllowed =
                false,
            WikiAuthorityGrantAllowed =
                false,
            SolveliaAuthorityGrantAllowed =
                false,
            RequestedActionId =
                expectedActionId,
            ReceiptPlanSha256 =
                receiptPlanSha256,
            SelectedActionType =
                evidence.SelectedActionType,
            GrantId =
                grantId,
            RequestId =
                requestId,
            CommandStepEvidence =
                evidence,
            DispatchBoundaryEvidence =
                dispatchBoundaryEvidence,
            Findings =
                findings
        };
    }

    /// <summary>
    /// Uses an anchored hex pattern. The caller passes a trimmed value, so leading or trailing
    /// whitespace in the evidence does not make it fail.
    /// </summary>
    private static bool IsSha256(string value)
    {
        return Sha256Regex().IsMatch(value);
    }

    /// <summary>
    /// The GeneratedRegex attribute supplies this partial method's body, which is why the record is
    /// declared partial.
    /// </summary>
    [GeneratedRegex("^[a-fA-F0-9]{64}$")]
    private static partial Regex Sha256Regex();
}
