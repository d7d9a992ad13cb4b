/*
 * Combines earlier command-dispatch eligibility evidence with a desktop window observation into an
 * immutable record that says whether an owner-local command dispatch counts as executed. Create
 * trims the caller's inputs and checks each one against the eligibility evidence, keeping a
 * true/false result for every check. It also builds a list of findings that names the first
 * failing stage of each check. Dispatch counts as executed only when every check passes, the
 * action type is list_windows, the grant has not expired at the evidence time, and the observation
 * accepted without persisting titles, paths, prompt or generated text.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace GaldeVo.Connect.Core.Domain;

public sealed partial record LocalCommandDispatchExecutionEvidence
{
    /// <summary>
    /// Only this action type has an executor lane. The comparison ignores case, but the stored
    /// ExecutionLane is always this lowercase constant, not the caller's casing.
    /// </summary>
    private const string ListWindowsActionType = "list_windows";

    /// <summary>
    /// Create never sets this property, so every record it builds carries this default text.
    /// </summary>
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Owner-Local Command Dispatch Execution";

    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    /// <summary>
    /// Create sets this to the same value as CommandDispatchExecuted: true only when the executor
    /// checks and the observation both accepted.
    /// </summary>
    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    [Display(Name = "Dispatch Eligibility Present")]
    public bool DispatchEligibilityPresent { get; init; }

    [Display(Name = "Dispatch Eligibility Accepted")]
    public bool DispatchEligibilityAccepted { get; init; }

    [Display(Name = "Requested Action ID Present")]
    public bool RequestedActionIdPresent { get; init; }

    [Display(Name = "Requested Action ID Matched Eligibility")]
    public bool RequestedActionIdMatchedEligibility { get; init; }

    [Display(Name = "Plan SHA 256 Present")]
    public bool PlanSha256Present { get; init; }

    [Display(Name = "Plan SHA 256 Matched Eligibility")]
    public bool PlanSha256MatchedEligibility { get; init; }

    [Display(Name = "Action Located In Plan")]
    public bool ActionLocatedInPlan { get; init; }

    [Display(Name = "Selected Action Type Present")]
    public bool SelectedActionTypePresent { get; init; }

    [Display(Name = "Selected Action Type Matched Eligibility")]
    public bool SelectedActionTypeMatchedEligibility { get; init; }

    [Display(Name = "Execution Lane Supported")]
    public bool ExecutionLaneSupported { get; init; }

    [Display(Name = "Execution Observation Accepted")]
    public bool ExecutionObservationAccepted { get; init; }

    [Display(Name = "Command Dispatch Executed")]
    public bool CommandDispatchExecuted { get; init; }

    [Display(Name = "Grant Active At Execution")]
    public bool GrantActiveAtExecution { get; init; }

    /// <summary>
    /// Create writes false into this flag and every persistence or authority flag down to
    /// ProcessPathsPersisted, whatever the inputs are.
    /// </summary>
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

    [Display(Name = "Window Titles Persisted")]
    public bool WindowTitlesPersisted { get; init; }

    [Display(Name = "Process Paths Persisted")]
    public bool ProcessPathsPersisted { get; init; }

    [Display(Name = "Requested Action ID")]
    public string RequestedActionId { get; init; } = string.Empty;

    [Display(Name = "Plan SHA 256")]
    public string PlanSha256 { get; init; } = string.Empty;

    [Display(Name = "Selected Action Type")]
    public string SelectedActionType { get; init; } = string.Empty;

    [Display(Name = "Execution Lane")]
    public string ExecutionLane { get; init; } = string.Empty;

    /// <summary>
    /// Copied from the observation even when execution was not accepted, so a nonzero count does
    /// not by itself mean the dispatch ran.
    /// </summary>
    [Display(Name = "Visible Window Count")]
    public int VisibleWindowCount { get; init; }

    [Display(Name = "Grant")]
    public string GrantId { get; init; } = string.Empty;

    [Display(Name = "Request")]
    public string RequestId { get; init; } = string.Empty;

    /// <summary>
    /// When Create receives null eligibility it stores a fresh empty instance here, so check
    /// DispatchEligibilityPresent rather than this property to tell whether evidence was supplied.
    /// </summary>
    [Display(Name = "Dispatch Eligibility Evidence")]
    public LocalCommandDispatchEligibilityEvidence DispatchEligibilityEvidence { get; init; } = new();

    [Display(Name = "Desktop Window Observation")]
    public LocalDesktopWindowObservation DesktopWindowObservation { get; init; } = new();

    /// <summary>
    /// Create deduplicates with ordinal comparison and keeps the first occurrence, so the order of
    /// the checks decides the order of the findings.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// None of the arguments need to be non-null. A null eligibility, observation or string is
    /// replaced with an empty default, and the check that depends on it then fails.
    /// </summary>
    public static LocalCommandDispatchExecutionEvidence Create(
        DateTimeOffset generatedUtc,
        LocalCommandDispatchEligibilityEvidence dispatchEligibility,
        string requestedActionId,
        string planSha256,
        bool actionLocatedInPlan,
        string selectedActionTypeFromPlan,
        LocalDesktopWindowObservation desktopWindowObservation)
    {
        var findings = new List<string>();
        // The fallback lets the property chains below run without null checks. Whether evidence
        // was actually supplied is judged from the original argument instead.
        var eligibility = dispatchEligibility ?? new LocalCommandDispatchEligibilityEvidence();
        // A null becomes empty and surrounding whitespace is removed, so " abc " is both compared
        // and stored as "abc".
        var normalizedRequestedActionId = requestedActionId?.Trim() ?? string.Empty;
        var normalizedPlanSha = planSha256?.Trim() ?? string.Empty;
        var normalizedSelectedActionType = selectedActionTypeFromPlan?.Trim() ?? string.Empty;
        var observation = desktopWindowObservation ?? new LocalDesktopWindowObservation();

        var dispatchEligibilityPresent = dispatchEligibility is not null;
        // Both eligibility flags must be true. An eligibility record that is accepted overall but
        // not for command dispatch still blocks execution.
        var dispatchEligibilityAccepted = eligibility.IsAccepted && eligibility.CommandDispatchEligibilityAccepted;
        var grantConsumption = eligibility.PlannerRecord.CommandStepEvidence.PlanningBoundaryEvidence.GrantBindingEvidence.GrantConsumptionEvidence;
        // The grant must come from the consumption evidence nested under the planner record, have
        // the same case-sensitive id, and expire strictly after generatedUtc. For example, an
        // expiry of 12:00:00 with generatedUtc at 12:00:00 gives false.
        var grantActiveAtExecution = dispatchEligibilityAccepted
            && grantConsumption.IsAccepted
            && !string.IsNullOrWhiteSpace(eligibility.GrantId)
            && string.Equals(grantConsumption.GrantId, eligibility.GrantId, StringComparison.Ordinal)
            && grantConsumption.GrantExpiresUtc > generatedUtc;

        var requestedActionIdPresent = !string.IsNullOrWhiteSpace(normalizedRequestedActionId);
        // The action id comparison is ordinal and case-sensitive, unlike the hash and type
        // comparisons below. Only the caller's value is trimmed.
        var requestedActionIdMatched = requestedActionIdPresent
            && string.Equals(eligibility.RequestedActionId, normalizedRequestedActionId, StringComparison.Ordinal);
        // The hash counts as present only if it is exactly 64 hex digits. A 63-character value or
        // a "sha256:" prefix counts as absent, not as a mismatch. The match ignores case, so an
        // uppercase hash equals a lowercase receipt hash.
        var planSha256Present = IsSha256(normalizedPlanSha);
        var planSha256Matched = planSha256Present
            && string.Equals(eligibility.ReceiptPlanSha256, normalizedPlanSha, StringComparison.OrdinalIgnoreCase);
        var selectedActionTypePresent = !string.IsNullOrWhiteSpace(normalizedSelectedActionType);
        var selectedActionTypeMatched = selectedActionTypePresent
            && string.Equals(eligibility.SelectedActionType, normalizedSelectedActionType, StringComparison.OrdinalIgnoreCase);
        // A lane exists only when the type both matched eligibility and is list_windows. For
        // example, "LIST_WINDOWS" that matches eligibility still yields lane "list_windows".
        var executionLaneSupported = selectedActionTypeMatched
            && normalizedSelectedActionType.Equals(ListWindowsActionType, StringComparison.OrdinalIgnoreCase);
        var executionLane = executionLaneSupported ? ListWindowsActionType : string.Empty;
        // The observation must have captured a visible-window count and must report none of the
        // four persistence flags. Any one of them rejects it.
        var observationAccepted = observation.IsAccepted
            && observation.VisibleWindowCountCaptured
            && !observation.WindowTitlesPersisted
            && !observation.ProcessPathsPersisted
            && !observation.PromptTextPersisted
            && !observation.GeneratedTextPersisted;

        // This combines every executor check except the observation. The observation is folded in
        // at the executed step below, which lets the observation finding appear only after all
        // else passed.
        var executionAccepted = dispatchEligibilityPresent
            && dispatchEligibilityAccepted
            && requestedActionIdMatched
            && planSha256Matched
            && actionLocatedInPlan
            && selectedActionTypeMatched
            && executionLaneSupported
            && grantActiveAtExecution;

        // Each check reports only its first failing stage. A missing value produces "required" and
        // never also "does not match", because the mismatch findings require presence.
        if (!dispatchEligibilityPresent)
        {
            findings.Add("Owner-local command dispatch execution blocked: dispatch eligibility evidence is required.");
        }

        if (dispatchEligibilityPresent && !dispatchEligibilityAccepted)
        {
            findings.Add("Owner-local command dispatch execution blocked: dispatch eligibility did not accept.");
        }

        // This message is added whenever eligibility accepted but any grant condition above
        // failed, including a grant id mismatch or unaccepted consumption, not only the expiry
        // comparison.
        if (dispatchEligibilityAccepted && !grantActiveAtExecution)
        {
            findings.Add("Owner-local command dispatch execution blocked: the bound approval expired before execution.");
        }

        if (!requestedActionIdPresent)
        {
            findings.Add("Owner-local command dispatch execution blocked: requested action identity is required.");
        }

        if (requestedActionIdPresent && !requestedActionIdMatched)
        {
            findings.Add("Owner-local command dispatch execution blocked: requested action identity does not match dispatch eligibility.");
        }

        if (!planSha256Present)
        {
            findings.Add("Owner-local command dispatch execution blocked: source plan SHA-256 is required.");
        }

        if (planSha256Present && !planSha256Matched)
        {
            findings.Add("Owner-local command dispatch execution blocked: source plan SHA-256 does not match dispatch eligibility.");
        }

        if (!actionLocatedInPlan)
        {
            findings.Add("Owner-local command dispatch execution blocked: requested action was not located in the source plan.");
        }

        // Gated on the action being located, so a missing action with a blank type yields only the
        // not-located finding.
        if (actionLocatedInPlan && !selectedActionTypePresent)
        {
            findings.Add("Owner-local command dispatch execution blocked: selected action type is required.");
        }

        if (selectedActionTypePresent && !selectedActionTypeMatched)
        {
            findings.Add("Owner-local command dispatch execution blocked: selected action type does not match dispatch eligibility.");
        }

        if (selectedActionTypeMatched && !executionLaneSupported)
        {
            findings.Add("Owner-local command dispatch execution blocked: selected action type does not have an implemented executor lane.");
        }

        // Added only when every other executor check passed, so an observation failure is never
        // reported alongside other blockers from this method.
        if (executionAccepted && !observationAccepted)
        {
            findings.Add("Owner-local command dispatch execution blocked: executor observation did not accept.");
        }

        // Nested findings come after this method's own findings and carry a prefix naming their
        // source. They are included even when execution succeeded.
        findings.AddRange(eligibility.Findings.Select(static finding =>
            "Dispatch eligibility: " + finding));

        findings.AddRange(observation.Findings.Select(static finding =>
            "Desktop observation: " + finding));

        // Executed is the one outcome flag. It feeds IsAccepted, CommandDispatchExecuted and the
        // success finding.
        var executed = executionAccepted && observationAccepted;
        if (executed)
        {
            // The success message is the last finding, after any nested ones, and appears only
            // when nothing blocked execution.
            findings.Add("Owner-local command dispatch executed through the list_windows lane with display-safe evidence only.");
        }

        // Stored strings are the trimmed forms. GrantId and RequestId come from eligibility, not
        // from the caller.
        return new LocalCommandDispatchExecutionEvidence
        {
            GeneratedUtc = generatedUtc,
            IsAccepted = executed,
            DispatchEligibilityPresent = dispatchEligibilityPresent,
            DispatchEligibilityAccepted = dispatchEligibilityAccepted,
            RequestedActionIdPresent = requestedActionIdPresent,
            RequestedActionIdMatchedEligibility = requestedActionIdMatched,
            PlanSha256Present = planSha256Present,
            PlanSha256MatchedEligibility = planSha256Matched,
            ActionLocatedInPlan = actionLocatedInPlan,
            SelectedActionTypePresent = selectedActionTypePresent,
            SelectedActionTypeMatchedEligibility = selectedActionTypeMatched,
            ExecutionLaneSupported = executionLaneSupported,
            ExecutionObservationAccepted = observationAccepted,
            CommandDispatchExecuted = executed,
            GrantActiveAtExecution = grantActiveAtExecution,
            RawShellTextPersisted = false,
            PlanParametersPersisted = false,
            PromptTextPersisted = false,
            GeneratedTextPersisted = false,
            PublicSiteCommandDispatchAllowed = false,
            ProviderApiAuthorityAllowed = false,
            WikiAuthorityGrantAllowed = false,
            SolveliaAuthorityGrantAllowed = false,
            WindowTitlesPersisted = false,
            ProcessPathsPersisted = false,
            RequestedActionId = normalizedRequestedActionId,
            PlanSha256 = normalizedPlanSha,
            SelectedActionType = normalizedSelectedActionType,
            ExecutionLane = executionLane,
            VisibleWindowCount = observation.VisibleWindowCount,
            GrantId = eligibility.GrantId,
            RequestId = eligibility.RequestId,
            DispatchEligibilityEvidence = eligibility,
            DesktopWindowObservation = observation,
            Findings = findings.Distinct(StringComparer.Ordinal).ToList()
        };
    }

    /// <summary>
    /// The value here is already trimmed and never null, because Create normalizes it before
    /// calling.
    /// </summary>
    private static bool IsSha256(string value)
        => Sha256Regex().IsMatch(value);

    /// <summary>
    /// The pattern is anchored at both ends. Because `$` can also match before a final newline, the
    /// trimming done beforehand is what keeps a trailing newline out of accepted hashes.
    /// </summary>
    [GeneratedRegex("^[a-fA-F0-9]{64}$")]
    private static partial Regex Sha256Regex();
}
