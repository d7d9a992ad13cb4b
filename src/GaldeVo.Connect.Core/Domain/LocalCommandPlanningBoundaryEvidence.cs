/*
 * Decides whether a grant-bound queue receipt and a requested action identity may pass the local
 * command planning boundary, and records why as an immutable evidence record. Create reads the
 * receipt's grant binding and the binding's nested grant consumption evidence, and derives one
 * flag per check. It adds a blocking finding for each failed check, then appends the findings of a
 * dispatch boundary evidence built from the same inputs. Acceptance requires every check and the
 * dispatch evidence to pass. The returned record keeps the nested binding and dispatch evidence,
 * but reports its own dispatch and persistence flags as false.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace GaldeVo.Connect.Core.Domain;

public sealed partial record LocalCommandPlanningBoundaryEvidence
{
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Local Command Planner Grant-Bound Receipt";

    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    [Display(Name = "Receipt Present")]
    public bool ReceiptPresent { get; init; }

    [Display(Name = "Receipt Validation Accepted")]
    public bool ReceiptValidationAccepted { get; init; }

    [Display(Name = "Receipt Plan SHA 256 Present")]
    public bool ReceiptPlanSha256Present { get; init; }

    [Display(Name = "Grant Binding Accepted")]
    public bool GrantBindingAccepted { get; init; }

    [Display(Name = "Grant Binding Planning Accepted")]
    public bool GrantBindingPlanningAccepted { get; init; }

    [Display(Name = "Grant Consumption Accepted")]
    public bool GrantConsumptionAccepted { get; init; }

    [Display(Name = "Requested Action ID Present")]
    public bool RequestedActionIdPresent { get; init; }

    [Display(Name = "Requested Action ID Matched Receipt")]
    public bool RequestedActionIdMatchedReceipt { get; init; }

    [Display(Name = "Action Selection Accepted")]
    public bool ActionSelectionAccepted { get; init; }

    [Display(Name = "Selected Action Type Present")]
    public bool SelectedActionTypePresent { get; init; }

    [Display(Name = "Selected Action Reason Present")]
    public bool SelectedActionReasonPresent { get; init; }

    [Display(Name = "Command Planning Accepted")]
    public bool CommandPlanningAccepted { get; init; }

    /// <summary>
    /// Create always sets this and the persistence and public-dispatch flags below to false; the
    /// upstream values for these concerns are passed into DispatchBoundaryEvidence instead.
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

    [Display(Name = "Requested Action ID")]
    public string RequestedActionId { get; init; } = string.Empty;

    [Display(Name = "Receipt Plan SHA 256")]
    public string ReceiptPlanSha256 { get; init; } = string.Empty;

    [Display(Name = "Selected Action Type")]
    public string SelectedActionType { get; init; } = string.Empty;

    /// <summary>
    /// Create copies this from the grant consumption evidence, not from the grant binding;
    /// RequestId below is sourced the same way.
    /// </summary>
    [Display(Name = "Grant")]
    public string GrantId { get; init; } = string.Empty;

    [Display(Name = "Request")]
    public string RequestId { get; init; } = string.Empty;

    [Display(Name = "Grant Binding Evidence")]
    public LocalActionQueueGrantBindingEvidence GrantBindingEvidence { get; init; } = new();

    [Display(Name = "Dispatch Boundary Evidence")]
    public LocalCommandDispatchBoundaryEvidence DispatchBoundaryEvidence { get; init; } = new();

    /// <summary>
    /// Order is the planner's blocking findings in check order, then the dispatch evidence
    /// findings, then the acceptance message when accepted.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// A null receipt does not throw: a default grant binding is substituted, so every
    /// binding-based check still runs and reports against that default.
    /// </summary>
    public static LocalCommandPlanningBoundaryEvidence Create(
        LocalActionQueueReceipt? receipt,
        string? requestedActionId)
    {
        var findings = new List<string>();
        // Trimming means " act-1 " is compared as "act-1", and a whitespace-only id becomes empty
        // and fails the presence check.
        var normalizedRequestedActionId = requestedActionId?.Trim() ?? string.Empty;
        var grantBinding = receipt?.GrantBindingEvidence ?? new LocalActionQueueGrantBindingEvidence();
        var grantConsumption = grantBinding.GrantConsumptionEvidence;
        // The trimmed hash is what gets validated and stored, so surrounding whitespace does not
        // by itself fail the 64-hex-character check.
        var receiptPlanSha256 = receipt?.PlanSha256?.Trim() ?? string.Empty;

        var receiptPresent = receipt is not null;
        // Comparing with true turns the null produced by a missing receipt into false.
        var receiptValidationAccepted = receipt?.ValidationResult.Valid == true;
        var receiptPlanSha256Present = IsSha256(receiptPlanSha256);
        var grantBindingAccepted = grantBinding.IsAccepted;
        var grantBindingPlanningAccepted = grantBinding.CommandPlanningBoundaryAccepted;
        // Consumption must be accepted overall and also accept the planning boundary specifically;
        // either flag alone is not enough.
        var grantConsumptionAccepted = grantConsumption.IsAccepted
                                       && grantConsumption.CommandPlanningBoundaryAccepted;
        // Both the binding's own flag and its nested selection evidence must agree that the
        // selection was accepted.
        var actionSelectionAccepted = grantBinding.ActionSelectionAccepted
                                      && grantBinding.ActionSelectionEvidence.IsAccepted;
        var selectedActionTypePresent = grantBinding.SelectedActionTypePresent;
        var selectedActionReasonPresent = grantBinding.SelectedActionReasonPresent;
        // Either source reporting persisted parameters counts; the result feeds the dispatch
        // evidence's planParametersPersisted argument.
        var selectedActionParametersPersisted = grantBinding.SelectedActionParametersPersisted
                                                || grantBinding.ActionSelectionEvidence.PlanParametersPersisted;
        var requestedActionIdPresent = !string.IsNullOrWhiteSpace(normalizedRequestedActionId);
        // Ordinal comparison is case-sensitive and the receipt side is not trimmed, so "Act-1"
        // against a bound "act-1" fails. When the id is absent this short-circuits to false, so
        // only the "required" finding is added.
        var requestedActionIdMatchedReceipt = requestedActionIdPresent
                                              && string.Equals(
                                                  grantBinding.RequestedActionId,
                                                  normalizedRequestedActionId,
                                                  StringComparison.Ordinal);

        // Binding and consumption flags are combined with OR, so a dispatch or public-site
        // permission reported by either one reaches this evidence. Prompt and generated text are
        // passed as constant false. Its IsAccepted gates overall acceptance, and its findings are
        // merged below.
        var dispatchBoundaryEvidence = LocalCommandDispatchBoundaryEvidence.Create(
            "queue receipt",
            grantBinding.CommandDispatchExecuted || grantConsumption.CommandDispatchExecuted,
            rawShellTextPersisted: grantBinding.RawShellTextPersisted,
            planParametersPersisted: selectedActionParametersPersisted,
            promptTextPersisted: false,
            generatedTextPersisted: false,
            publicSiteCommandDispatchAllowed: grantBinding.PublicSiteCommandDispatchAllowed
                                              || grantConsumption.PublicSiteDispatchAllowed,
            providerApiAuthorityAllowed: grantConsumption.ProviderApiAuthorityAllowed,
            wikiAuthorityGrantAllowed: grantConsumption.WikiAuthorityGrantAllowed,
            solveliaAuthorityGrantAllowed: grantConsumption.SolveliaAuthorityGrantAllowed);

        if (!receiptPresent)
        {
            findings.Add("Local command planner blocked: queue receipt is required.");
        }

        // Guarding on receiptPresent keeps a missing receipt from also producing validation and
        // hash findings. The binding checks below have no such guard and report on whatever
        // binding was used.
        if (receiptPresent && !receiptValidationAccepted)
        {
            findings.Add("Local command planner blocked: queue receipt validation did not accept the plan.");
        }

        if (receiptPresent && !receiptPlanSha256Present)
        {
            findings.Add("Local command planner blocked: queue receipt plan SHA-256 is required.");
        }

        if (!grantBindingAccepted)
        {
            findings.Add("Local command planner blocked: queue receipt grant binding was not accepted.");
        }

        if (!grantBindingPlanningAccepted)
        {
            findings.Add("Local command planner blocked: queue receipt did not accept command planning.");
        }

        if (!grantConsumptionAccepted)
        {
            findings.Add("Local command planner blocked: active command grant consumption was not accepted.");
        }

        if (!actionSelectionAccepted)
        {
            findings.Add("Local command planner blocked: selected action evidence was not accepted.");
        }

        // Type and reason findings appear only once selection itself passed, although both flags
        // still count toward acceptance.
        if (actionSelectionAccepted && !selectedActionTypePresent)
        {
            findings.Add("Local command planner blocked: selected action type is required.");
        }

        if (actionSelectionAccepted && !selectedActionReasonPresent)
        {
            findings.Add("Local command planner blocked: selected action reason is required.");
        }

        if (!requestedActionIdPresent)
        {
            findings.Add("Local command planner blocked: requested action identity is required.");
        }

        if (requestedActionIdPresent && !requestedActionIdMatchedReceipt)
        {
            findings.Add("Local command planner blocked: requested action identity does not match the grant-bound queue receipt.");
        }

        // Dispatch findings follow the planner's own findings.
        findings.AddRange(dispatchBoundaryEvidence.Findings);

        // requestedActionIdMatchedReceipt already implies the id was present, so presence is not
        // listed separately.
        var accepted = receiptPresent
                       && receiptValidationAccepted
                       && receiptPlanSha256Present
                       && grantBindingAccepted
                       && grantBindingPlanningAccepted
                       && grantConsumptionAccepted
                       && actionSelectionAccepted
                       && selectedActionTypePresent
                       && selectedActionReasonPresent
                       && requestedActionIdMatchedReceipt
                       && dispatchBoundaryEvidence.IsAccepted;

        // The acceptance message is always the last finding.
        if (accepted)
        {
            findings.Add("Local command planner accepted grant-bound queue receipt for planning boundary.");
        }

        // When the receipt was null, GrantBindingEvidence is the substituted default binding, and
        // GrantId and RequestId come from that binding's consumption evidence.
        return new LocalCommandPlanningBoundaryEvidence
        {
            IsAccepted = accepted,
            ReceiptPresent = receiptPresent,
            ReceiptValidationAccepted = receiptValidationAccepted,
            ReceiptPlanSha256Present = receiptPlanSha256Present,
            GrantBindingAccepted = grantBindingAccepted,
            GrantBindingPlanningAccepted = grantBindingPlanningAccepted,
            GrantConsumptionAccepted = grantConsumptionAccepted,
            RequestedActionIdPresent = requestedActionIdPresent,
            RequestedActionIdMatchedReceipt = requestedActionIdMatchedReceipt,
            ActionSelectionAccepted = actionSelectionAccepted,
            SelectedActionTypePresent = selectedActionTypePresent,
            SelectedActionReasonPresent = selectedActionReasonPresent,
            CommandPlanningAccepted = accepted,
            CommandDispatchExecuted = false,
            RawShellTextPersisted = false,
            PlanParametersPersisted = false,
            SelectedActionParametersPersisted = false,
            PromptTextPersisted = false,
            GeneratedTextPersisted = false,
            PublicSiteCommandDispatchAllowed = false,
            RequestedActionId = normalizedRequestedActionId,
            ReceiptPlanSha256 = receiptPlanSha256,
            SelectedActionType = grantBinding.SelectedActionType,
            GrantId = grantConsumption.GrantId,
            RequestId = grantConsumption.RequestId,
            GrantBindingEvidence = grantBinding,
            DispatchBoundaryEvidence = dispatchBoundaryEvidence,
            Findings = findings
        };
    }

    /// <summary>
    /// Requires exactly 64 hexadecimal characters of either case. An empty string, a 63-character
    /// value, or a value with a prefix is rejected.
    /// </summary>
    private static bool IsSha256(string value)
    {
        return Sha256Regex().IsMatch(value);
    }

    /// <summary>
    /// The source-generated pattern is anchored at both ends, so a valid hash embedded in a longer
    /// string does not match.
    /// </summary>
    [GeneratedRegex("^[a-fA-F0-9]{64}$")]
    private static partial Regex Sha256Regex();
}
