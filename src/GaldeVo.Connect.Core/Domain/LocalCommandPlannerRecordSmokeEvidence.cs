/*
 * Judges whether one installed-app command planner run can be exported as accepted smoke evidence,
 * and records why or why not. Create takes an optional permission grant, a queue receipt, a
 * planner record and optional dispatch-eligibility evidence, and derives twenty boolean checks
 * from them. Each failed check adds a fixed finding, and the findings of the three nested inputs
 * are then appended with a source prefix. The run is accepted only when every check passes. The
 * returned record keeps the nested inputs so a reader can trace any finding back to its source.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Immutable result record; Create is the only code shown here that fills its check flags, so
/// values set through object initializers elsewhere are not cross-checked.
/// </summary>
public sealed record LocalCommandPlannerRecordSmokeEvidence
{
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Installed-App Command Planner Record Smoke";

    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    [Display(Name = "Command Grant Present")]
    public bool CommandGrantPresent { get; init; }

    [Display(Name = "Plan Validation Accepted")]
    public bool PlanValidationAccepted { get; init; }

    [Display(Name = "Grant Bound Queue Receipt Accepted")]
    public bool GrantBoundQueueReceiptAccepted { get; init; }

    [Display(Name = "Planning Boundary Accepted")]
    public bool PlanningBoundaryAccepted { get; init; }

    [Display(Name = "Command Step Accepted")]
    public bool CommandStepAccepted { get; init; }

    [Display(Name = "Planner Record Accepted")]
    public bool PlannerRecordAccepted { get; init; }

    [Display(Name = "Dispatch Eligibility Accepted")]
    public bool DispatchEligibilityAccepted { get; init; }

    [Display(Name = "Action Selection Accepted")]
    public bool ActionSelectionAccepted { get; init; }

    [Display(Name = "Selected Action Type Present")]
    public bool SelectedActionTypePresent { get; init; }

    [Display(Name = "Selected Action Type Supported")]
    public bool SelectedActionTypeSupported { get; init; }

    [Display(Name = "Selected Action Reason Present")]
    public bool SelectedActionReasonPresent { get; init; }

    /// <summary>
    /// Defaults to true, so a default-constructed instance reports dispatch as gated; Create
    /// overwrites it with the negation of the planner record's CommandDispatchExecuted.
    /// </summary>
    [Display(Name = "Command Dispatch Remains Gated")]
    public bool CommandDispatchRemainsGated { get; init; } = true;

    /// <summary>
    /// Create always writes false here and in the eight persistence and authority flags below; a
    /// planner record that claims one of these shows up only as a finding and a false IsAccepted.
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
    /// Holds the trimmed form of the caller's id, or empty when the caller passed null.
    /// </summary>
    [Display(Name = "Requested Action ID")]
    public string RequestedActionId { get; init; } = string.Empty;

    /// <summary>
    /// Empty when no grant was supplied; GrantId and RequestId are both copied from the same grant
    /// object.
    /// </summary>
    [Display(Name = "Grant")]
    public string GrantId { get; init; } = string.Empty;

    [Display(Name = "Request")]
    public string RequestId { get; init; } = string.Empty;

    [Display(Name = "Selected Action Type")]
    public string SelectedActionType { get; init; } = string.Empty;

    /// <summary>
    /// When Create gets a null receipt, record or eligibility, it stores the substituted default
    /// instance here rather than null.
    /// </summary>
    [Display(Name = "Queue Receipt")]
    public LocalActionQueueReceipt QueueReceipt { get; init; } = new();

    [Display(Name = "Planner Record")]
    public LocalCommandPlannerRecord PlannerRecord { get; init; } = new();

    [Display(Name = "Dispatch Eligibility Evidence")]
    public LocalCommandDispatchEligibilityEvidence DispatchEligibilityEvidence { get; init; } = new();

    /// <summary>
    /// Create removes duplicates with ordinal comparison and keeps first-seen order, so two
    /// findings differing only in case are both kept.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// No argument is required to be non-null: missing objects are replaced or recorded as absent.
    /// The result is decided entirely by the checks, never by an exception.
    /// </summary>
    public static LocalCommandPlannerRecordSmokeEvidence Create(
        DateTimeOffset generatedUtc,
        string requestedActionId,
        LocalPermissionGrant? grant,
        LocalActionQueueReceipt? receipt,
        LocalCommandPlannerRecord? plannerRecord,
        LocalCommandDispatchEligibilityEvidence? dispatchEligibility = null)
    {
        List<string> findings = new();
        // A null id becomes empty, and surrounding whitespace is dropped, so "  run-7 " is stored
        // and passed on as "run-7".
        string normalizedActionId = (requestedActionId ?? string.Empty).Trim();
        // Substituting default instances lets every later check read fields without null tests;
        // the grant alone stays nullable and is judged only by presence.
        LocalActionQueueReceipt queueReceipt = receipt ?? new LocalActionQueueReceipt();
        LocalCommandPlannerRecord record = plannerRecord ?? new LocalCommandPlannerRecord();
        // When no eligibility evidence is passed, it is computed from the possibly substituted
        // record and the trimmed id, so it always matches the record being judged.
        LocalCommandDispatchEligibilityEvidence eligibility = dispatchEligibility
            ?? LocalCommandDispatchEligibilityEvidence.Create(record, normalizedActionId);

        bool grantPresent = grant is not null;
        bool planValidationAccepted = queueReceipt.ValidationResult.Valid;
        // The receipt passes only if its grant-binding evidence is accepted overall and its
        // command-planning boundary is also accepted.
        bool grantBoundAccepted = queueReceipt.GrantBindingEvidence.IsAccepted
            && queueReceipt.GrantBindingEvidence.CommandPlanningBoundaryAccepted;
        bool planningBoundaryAccepted = record.PlanningBoundaryAccepted;
        bool commandStepAccepted = record.CommandStepAccepted;
        // A record must report both general acceptance and command-planner acceptance; either flag
        // alone is not enough.
        bool plannerRecordAccepted = record.IsAccepted && record.CommandPlannerRecordAccepted;
        // Dispatch eligibility likewise needs both its overall flag and its dispatch-specific
        // flag.
        bool dispatchAccepted = eligibility.IsAccepted
            && eligibility.CommandDispatchEligibilityAccepted;
        bool actionSelectionAccepted = eligibility.ActionSelectionAccepted;
        bool selectedActionTypePresent = eligibility.SelectedActionTypePresent;
        bool selectedActionTypeSupported = eligibility.SelectedActionTypeSupported;
        bool selectedActionReasonPresent = eligibility.SelectedActionReasonPresent;
        // These flags and the ones below are negations of the record's claims, so true means "the
        // record does not claim this," which lets the final AND treat them the same as the
        // acceptance checks.
        bool dispatchRemainsGated = !record.CommandDispatchExecuted;
        bool rawShellExcluded = !record.RawShellTextPersisted;
        // Persisting either the plan parameters or the selected-action parameters fails this
        // single check and produces one finding.
        bool planParametersExcluded = !record.PlanParametersPersisted
            && !record.SelectedActionParametersPersisted;
        bool promptTextExcluded = !record.PromptTextPersisted;
        bool generatedTextExcluded = !record.GeneratedTextPersisted;
        bool publicSiteCommandDispatchClosed = !record.PublicSiteCommandDispatchAllowed;
        bool providerApiAuthorityClosed = !record.ProviderApiAuthorityAllowed;
        bool wikiAuthorityClosed = !record.WikiAuthorityGrantAllowed;
        bool solveliaAuthorityClosed = !record.SolveliaAuthorityGrantAllowed;

        // Each check adds at most one finding, in a fixed order, so the same inputs always give
        // the same list.
        if (!grantPresent)
        {
            findings.Add("Installed-app command planner smoke blocked: active command execution grant is required for the requested action identity.");
        }

        if (!planValidationAccepted)
        {
            findings.Add("Installed-app command planner smoke blocked: queue plan validation did not accept.");
        }

        if (!grantBoundAccepted)
        {
            findings.Add("Installed-app command planner smoke blocked: grant-bound queue receipt did not accept.");
        }

        if (!planningBoundaryAccepted)
        {
            findings.Add("Installed-app command planner smoke blocked: planning boundary evidence did not accept.");
        }

        if (!commandStepAccepted)
        {
            findings.Add("Installed-app command planner smoke blocked: command-step evidence did not accept.");
        }

        if (!plannerRecordAccepted)
        {
            findings.Add("Installed-app command planner smoke blocked: planner record did not accept.");
        }

        if (!dispatchAccepted)
        {
            findings.Add("Installed-app command planner smoke blocked: dispatch eligibility evidence did not accept.");
        }

        if (!actionSelectionAccepted)
        {
            findings.Add("Installed-app command planner smoke blocked: selected action evidence did not accept.");
        }

        if (!selectedActionTypePresent)
        {
            findings.Add("Installed-app command planner smoke blocked: selected action type is required.");
        }

        // Support is reported only when a type is present, so a missing type yields one finding
        // instead of two; acceptance still fails in that case because the presence check is false.
        if (selectedActionTypePresent && !selectedActionTypeSupported)
        {
            findings.Add("Installed-app command planner smoke blocked: selected action type is not supported by the local dispatch lane.");
        }

        if (!selectedActionReasonPresent)
        {
            findings.Add("Installed-app command planner smoke blocked: selected action reason is required.");
        }

        if (!dispatchRemainsGated)
        {
            findings.Add("Installed-app command planner smoke blocked: planner record claims command dispatch.");
        }

        if (!rawShellExcluded)
        {
            findings.Add("Installed-app command planner smoke blocked: planner record claims raw shell text persistence.");
        }

        if (!planParametersExcluded)
        {
            findings.Add("Installed-app command planner smoke blocked: planner record claims plan parameter persistence.");
        }

        if (!promptTextExcluded)
        {
            findings.Add("Installed-app command planner smoke blocked: planner record claims prompt text persistence.");
        }

        if (!generatedTextExcluded)
        {
            findings.Add("Installed-app command planner smoke blocked: planner record claims generated text persistence.");
        }

        if (!publicSiteCommandDispatchClosed)
        {
            findings.Add("Installed-app command planner smoke blocked: planner record claims public-site command dispatch authority.");
        }

        if (!providerApiAuthorityClosed)
        {
            findings.Add("Installed-app command planner smoke blocked: planner record claims provider API command authority.");
        }

        if (!wikiAuthorityClosed)
        {
            findings.Add("Installed-app command planner smoke blocked: planner record claims wiki memory command authority.");
        }

        if (!solveliaAuthorityClosed)
        {
            findings.Add("Installed-app command planner smoke blocked: planner record claims .solvelia command authority.");
        }

        // Nested findings come after this method's own. For the receipt, only its grant-binding
        // findings are included, not other parts of the receipt.
        findings.AddRange(queueReceipt.GrantBindingEvidence.Findings.Select(finding => $"Queue receipt: {finding}"));
        findings.AddRange(record.Findings.Select(finding => $"Planner record: {finding}"));
        findings.AddRange(eligibility.Findings.Select(finding => $"Dispatch eligibility: {finding}"));

        // A plain AND of all twenty checks. For example, a run where everything passes except the
        // wiki authority check is rejected with exactly one finding of its own.
        bool accepted = grantPresent
            && planValidationAccepted
            && grantBoundAccepted
            && planningBoundaryAccepted
            && commandStepAccepted
            && plannerRecordAccepted
            && dispatchAccepted
            && actionSelectionAccepted
            && selectedActionTypePresent
            && selectedActionTypeSupported
            && selectedActionReasonPresent
            && dispatchRemainsGated
            && rawShellExcluded
            && planParametersExcluded
            && promptTextExcluded
            && generatedTextExcluded
            && publicSiteCommandDispatchClosed
            && providerApiAuthorityClosed
            && wikiAuthorityClosed
            && solveliaAuthorityClosed;

        // The success line goes after all nested findings, so an accepted result can still carry
        // informational findings from its inputs, followed by this closing line.
        if (accepted)
        {
            findings.Add("Installed-app command planner smoke accepted for export; dispatch remains gated.");
        }

        // Per-check flags are copied out individually so a reader can see which checks failed.
        // SelectedActionType comes from the eligibility evidence, not from the planner record
        // directly.
        return new LocalCommandPlannerRecordSmokeEvidence
        {
            GeneratedUtc = generatedUtc,
            IsAccepted = accepted,
            CommandGrantPresent = grantPresent,
            PlanValidationAccepted = planValidationAccepted,
            GrantBoundQueueReceiptAccepted = grantBoundAccepted,
            PlanningBoundaryAccepted = planningBoundaryAccepted,
            CommandStepAccepted = commandStepAccepted,
            PlannerRecordAccepted = plannerRecordAccepted,
            DispatchEligibilityAccepted = dispatchAccepted,
            ActionSelectionAccepted = actionSelectionAccepted,
            SelectedActionTypePresent = selectedActionTypePresent,
            SelectedActionTypeSupported = selectedActionTypeSupported,
            SelectedActionReasonPresent = selectedActionReasonPresent,
            CommandDispatchRemainsGated = dispatchRemainsGated,
            CommandDispatchExecuted = false,
            RawShellTextPersisted = false,
            PlanParametersPersisted = false,
            PromptTextPersisted = false,
            GeneratedTextPersisted = false,
            PublicSiteCommandDispatchAllowed = false,
            ProviderApiAuthorityAllowed = false,
            WikiAuthorityGrantAllowed = false,
            SolveliaAuthorityGrantAllowed = false,
            RequestedActionId = normalizedActionId,
            GrantId = grant?.GrantId ?? string.Empty,
            RequestId = grant?.RequestId ?? string.Empty,
            SelectedActionType = eligibility.SelectedActionType,
            QueueReceipt = queueReceipt,
            PlannerRecord = record,
            DispatchEligibilityEvidence = eligibility,
            Findings = findings.Distinct(StringComparer.Ordinal).ToList(),
        };
    }
}
