using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Captures the review result for a single prompt run against a target screen.
/// </summary>
public sealed record LocalUiDogfoodPromptRunItemResult
{
    /// <summary>
    /// Gets the target prompt identifier.
    /// </summary>
    [Display(Name = "Prompt Id")]
    public string PromptId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the prompt run link.
    /// </summary>
    [Display(Name = "Prompt Run Link")]
    public string PromptRunLink { get; init; } = string.Empty;

    /// <summary>
    /// Gets the prompt order in the queue.
    /// </summary>
    [Display(Name = "Queue Position")]
    public int QueuePosition { get; init; }

    /// <summary>
    /// Gets the prompt identifier that comes next, or END when this is the final prompt.
    /// </summary>
    [Display(Name = "Next Prompt Id")]
    public string NextPromptId { get; init; } = "END";

    /// <summary>
    /// Gets the route key for the primary screen under test.
    /// </summary>
    [Display(Name = "Route Key")]
    public string RouteKey { get; init; } = string.Empty;

    /// <summary>
    /// Gets the run kind label.
    /// </summary>
    [Display(Name = "Run Kind")]
    public string RunKind { get; init; } = "unknown";

    /// <summary>
    /// Gets whether the run failed due to infrastructure.
    /// </summary>
    [Display(Name = "Infrastructure Failure")]
    public bool InfrastructureFailure { get; init; }

    /// <summary>
    /// Gets the readable label for the primary screen under test.
    /// </summary>
    [Display(Name = "Route Display Name")]
    public string RouteDisplayName { get; init; } = string.Empty;

    /// <summary>
    /// Gets whether the target screen is functionally correct.
    /// </summary>
    [Display(Name = "Functionality Pass")]
    public bool FunctionalityPass { get; init; }

    /// <summary>
    /// Gets the functionality findings for the target screen.
    /// </summary>
    [Display(Name = "Functionality Issues")]
    public string FunctionalityIssues { get; init; } = string.Empty;

    /// <summary>
    /// Gets whether the target screen language is clear.
    /// </summary>
    [Display(Name = "Clarity Pass")]
    public bool ClarityPass { get; init; }

    /// <summary>
    /// Gets the clarity findings for the target screen.
    /// </summary>
    [Display(Name = "Clarity Issues")]
    public string ClarityIssues { get; init; } = string.Empty;

    /// <summary>
    /// Gets whether the target screen can be found by a beginner.
    /// </summary>
    [Display(Name = "Easy To Find Pass")]
    public bool EasyToFindPass { get; init; }

    /// <summary>
    /// Gets the easy-to-find findings for the target screen.
    /// </summary>
    [Display(Name = "Easy To Find Issues")]
    public string EasyToFindIssues { get; init; } = string.Empty;

    /// <summary>
    /// Gets whether the target screen explains what the user is seeing.
    /// </summary>
    [Display(Name = "Easy To Understand Pass")]
    public bool EasyToUnderstandPass { get; init; }

    /// <summary>
    /// Gets the easy-to-understand findings for the target screen.
    /// </summary>
    [Display(Name = "Easy To Understand Issues")]
    public string EasyToUnderstandIssues { get; init; } = string.Empty;

    /// <summary>
    /// Gets whether the target screen exposes a clear next action.
    /// </summary>
    [Display(Name = "Easy To Do Pass")]
    public bool EasyToDoPass { get; init; }

    /// <summary>
    /// Gets the easy-to-do findings for the target screen.
    /// </summary>
    [Display(Name = "Easy To Do Issues")]
    public string EasyToDoIssues { get; init; } = string.Empty;

    /// <summary>
    /// Gets the UI signals that were actually observed during review.
    /// </summary>
    [Display(Name = "Observed Ui Signals")]
    public IReadOnlyList<string> ObservedUiSignals { get; init; } = [];

    /// <summary>
    /// Gets the UI signals that were required but missing during review.
    /// </summary>
    [Display(Name = "Missing Ui Signals")]
    public IReadOnlyList<string> MissingUiSignals { get; init; } = [];

    /// <summary>
    /// Gets the observed UI signals as a single summary line.
    /// </summary>
    [Display(Name = "Observed Ui Signals Summary")]
    public string ObservedUiSignalsSummary =>
        ObservedUiSignals.Count == 0
            ? "Observed signals: none reported"
            : $"Observed signals: {string.Join("; ", ObservedUiSignals)}";

    /// <summary>
    /// Gets the missing UI signals as a single summary line.
    /// </summary>
    [Display(Name = "Missing Ui Signals Summary")]
    public string MissingUiSignalsSummary =>
        MissingUiSignals.Count == 0
            ? "Missing signals: none"
            : $"Missing signals: {string.Join("; ", MissingUiSignals)}";

    /// <summary>
    /// Gets the evidence targets that were actually observed during review.
    /// </summary>
    [Display(Name = "Observed Ui Evidence Targets")]
    public IReadOnlyList<string> ObservedUiEvidenceTargets { get; init; } = [];

    /// <summary>
    /// Gets the evidence targets that were required but missing during review.
    /// </summary>
    [Display(Name = "Missing Ui Evidence Targets")]
    public IReadOnlyList<string> MissingUiEvidenceTargets { get; init; } = [];

    /// <summary>
    /// Gets the observed UI evidence targets as a single summary line.
    /// </summary>
    [Display(Name = "Observed Ui Evidence Targets Summary")]
    public string ObservedUiEvidenceTargetsSummary =>
        ObservedUiEvidenceTargets.Count == 0
            ? "Observed evidence targets: none reported"
            : $"Observed evidence targets: {string.Join("; ", ObservedUiEvidenceTargets)}";

    /// <summary>
    /// Gets the missing UI evidence targets as a single summary line.
    /// </summary>
    [Display(Name = "Missing Ui Evidence Targets Summary")]
    public string MissingUiEvidenceTargetsSummary =>
        MissingUiEvidenceTargets.Count == 0
            ? "Missing evidence targets: none"
            : $"Missing evidence targets: {string.Join("; ", MissingUiEvidenceTargets)}";

    /// <summary>
    /// Gets the recommended fixes for the target screen.
    /// </summary>
    [Display(Name = "Fix Recommendations")]
    public IReadOnlyList<string> FixRecommendations { get; init; } = [];

    /// <summary>
    /// Gets the natural-language report line for the target screen.
    /// </summary>
    [Display(Name = "Report Line")]
    public string ReportLine { get; init; } = string.Empty;

    /// <summary>
    /// Gets the compact pass/fail result line.
    /// </summary>
    [Display(Name = "Compact Result")]
    public string CompactResult =>
        $"functionality {(FunctionalityPass ? "pass" : "fail")} / clarity {(ClarityPass ? "pass" : "fail")} / find {(EasyToFindPass ? "pass" : "fail")} / understand {(EasyToUnderstandPass ? "pass" : "fail")} / do {(EasyToDoPass ? "pass" : "fail")}";
}
