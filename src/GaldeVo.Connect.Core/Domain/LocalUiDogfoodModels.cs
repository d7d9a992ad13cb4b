/*
 * Two immutable records carry UI check results: one describes a single queued fix for a route, and
 * the other tallies per-route prompt outcomes. Both hold only init-set data plus computed
 * properties that build status and summary text on every read. The Display attributes supply
 * human-readable labels for each member. No code here connects the two records, although both
 * carry RouteKey and RouteDisplayName.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Init-only properties make each item fixed after construction. Record equality compares the list
/// properties by reference, not by their contents.
/// </summary>
public sealed record LocalUiDogfoodFixQueueItem
{
    [Display(Name = "Fix Id")]
    public string FixId { get; init; } = string.Empty;

    [Display(Name = "Prompt Id")]
    public string PromptId { get; init; } = string.Empty;

    [Display(Name = "Prompt Run Link")]
    public string PromptRunLink { get; init; } = string.Empty;

    /// <summary>
    /// Not validated here; any int is accepted, including zero or negative values.
    /// </summary>
    [Display(Name = "Queue Position")]
    public int QueuePosition { get; init; }

    [Display(Name = "Route Key")]
    public string RouteKey { get; init; } = string.Empty;

    [Display(Name = "Route Display Name")]
    public string RouteDisplayName { get; init; } = string.Empty;

    [Display(Name = "Result Lane")]
    public string ResultLane { get; init; } = string.Empty;

    [Display(Name = "Issue")]
    public string Issue { get; init; } = string.Empty;

    [Display(Name = "Recommendation")]
    public string Recommendation { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to an empty array, so the Count checks in the summary properties work when the list
    /// is never set.
    /// </summary>
    [Display(Name = "Observed Ui Signals")]
    public IReadOnlyList<string> ObservedUiSignals { get; init; } = Array.Empty<string>();

    [Display(Name = "Missing Ui Signals")]
    public IReadOnlyList<string> MissingUiSignals { get; init; } = Array.Empty<string>();

    [Display(Name = "Observed Ui Signals Summary")]
    public string ObservedUiSignalsSummary => ObservedUiSignals.Count == 0
        ? "Observed signals: none reported"
        : "Observed signals: " + string.Join("; ", ObservedUiSignals);

    [Display(Name = "Missing Ui Signals Summary")]
    public string MissingUiSignalsSummary => MissingUiSignals.Count == 0
        ? "Missing signals: none"
        : "Missing signals: " + string.Join("; ", MissingUiSignals);

    /// <summary>
    /// Follows the same pattern as the signal lists, with its own pair of summary strings below.
    /// </summary>
    [Display(Name = "Observed Ui Evidence Targets")]
    public IReadOnlyList<string> ObservedUiEvidenceTargets { get; init; } = Array.Empty<string>();

    [Display(Name = "Missing Ui Evidence Targets")]
    public IReadOnlyList<string> MissingUiEvidenceTargets { get; init; } = Array.Empty<string>();

    [Display(Name = "Observed Ui Evidence Targets Summary")]
    public string ObservedUiEvidenceTargetsSummary => ObservedUiEvidenceTargets.Count == 0
        ? "Observed evidence targets: none reported"
        : "Observed evidence targets: " + string.Join("; ", ObservedUiEvidenceTargets);

    [Display(Name = "Missing Ui Evidence Targets Summary")]
    public string MissingUiEvidenceTargetsSummary => MissingUiEvidenceTargets.Count == 0
        ? "Missing evidence targets: none"
        : "Missing evidence targets: " + string.Join("; ", MissingUiEvidenceTargets);

    [Display(Name = "Severity")]
    public string Severity { get; init; } = string.Empty;

    [Display(Name = "Report File Name")]
    public string ReportFileName { get; init; } = string.Empty;

    [Display(Name = "Compact Title")]
    public string CompactTitle => Severity + " " + ResultLane + " fix: " + RouteDisplayName;
}

/// <summary>
/// Holds counts for one route. Each passed count is meant to be read against PromptCount, as
/// IsPassing and Summary both do.
/// </summary>
public sealed record LocalUiDogfoodRunRouteScorecardItem
{
    [Display(Name = "Route Key")]
    public string RouteKey { get; init; } = string.Empty;

    [Display(Name = "Route Display Name")]
    public string RouteDisplayName { get; init; } = string.Empty;

    [Display(Name = "Prompt Count")]
    public int PromptCount { get; init; }

    [Display(Name = "Failed Prompt Count")]
    public int FailedPromptCount { get; init; }

    [Display(Name = "Functionality Passed Count")]
    public int FunctionalityPassedCount { get; init; }

    [Display(Name = "Clarity Passed Count")]
    public int ClarityPassedCount { get; init; }

    [Display(Name = "Easy To Find Passed Count")]
    public int EasyToFindPassedCount { get; init; }

    [Display(Name = "Easy To Understand Passed Count")]
    public int EasyToUnderstandPassedCount { get; init; }

    [Display(Name = "Easy To Do Passed Count")]
    public int EasyToDoPassedCount { get; init; }

    [Display(Name = "Fix Item Count")]
    public int FixItemCount { get; init; }

    [Display(Name = "Is Passing")]
    public bool IsPassing =>
        PromptCount > 0
        && FailedPromptCount == 0
        && FunctionalityPassedCount == PromptCount
        && ClarityPassedCount == PromptCount
        && EasyToFindPassedCount == PromptCount
        && EasyToUnderstandPassedCount == PromptCount
        && EasyToDoPassedCount == PromptCount
        && FixItemCount == 0;

    [Display(Name = "Summary")]
    public string Summary => RouteDisplayName
        + ": "
        + FailedPromptCount.ToString(global::System.Globalization.CultureInfo.InvariantCulture)
        + " failed of "
        + PromptCount.ToString(global::System.Globalization.CultureInfo.InvariantCulture)
        + "; functionality "
        + FunctionalityPassedCount.ToString(global::System.Globalization.CultureInfo.InvariantCulture)
        + "/"
        + PromptCount.ToString(global::System.Globalization.CultureInfo.InvariantCulture)
        + ", clarity "
        + ClarityPassedCount.ToString(global::System.Globalization.CultureInfo.InvariantCulture)
        + "/"
        + PromptCount.ToString(global::System.Globalization.CultureInfo.InvariantCulture)
        + ", find "
        + EasyToFindPassedCount.ToString(global::System.Globalization.CultureInfo.InvariantCulture)
        + "/"
        + PromptCount.ToString(global::System.Globalization.CultureInfo.InvariantCulture)
        + ", understand "
        + EasyToUnderstandPassedCount.ToString(global::System.Globalization.CultureInfo.InvariantCulture)
        + "/"
        + PromptCount.ToString(global::System.Globalization.CultureInfo.InvariantCulture)
        + ", do "
        + EasyToDoPassedCount.ToString(global::System.Globalization.CultureInfo.InvariantCulture)
        + "/"
        + PromptCount.ToString(global::System.Globalization.CultureInfo.InvariantCulture)
        + ", fixes "
        + FixItemCount.ToString(global::System.Globalization.CultureInfo.InvariantCulture)
        + ".";
}
