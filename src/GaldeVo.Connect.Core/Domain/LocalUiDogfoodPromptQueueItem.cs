/*
 * A record for one prompt in a local UI dogfood queue. It holds the prompt's place in a chain of
 * prompts, its route and persona context, the UI signals and evidence targets it expects, the
 * prompt text with its response schema and template, and five check states, each with a finding.
 * The links, summaries, runnability test and pass flags are computed properties, so they are
 * recalculated from the init-only values on every read. CreatePromptRunLink builds the run links
 * for both the current prompt and the next one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Record equality compares each property, and the list properties compare by reference, so two
/// items whose lists hold the same strings are unequal unless they share the same list instances.
/// </summary>
public sealed record LocalUiDogfoodPromptQueueItem
{
    [Display(Name = "Prompt Id")]
    public string PromptId { get; init; } = string.Empty;
    [Display(Name = "Next Prompt Id")]
    public string NextPromptId { get; init; } = "END";
    [Display(Name = "Prompt Run Link")]
    public string PromptRunLink => CreatePromptRunLink(PromptId);
    [Display(Name = "Next Prompt Run Link")]
    public string NextPromptRunLink => string.Equals(NextPromptId, "END", StringComparison.Ordinal)
        ? "END"
        : CreatePromptRunLink(NextPromptId);
    [Display(Name = "Prompt Run Link Summary")]
    public string PromptRunLinkSummary => $"{PromptRunLink} -> {NextPromptRunLink}";
    [Display(Name = "Queue Position")]
    public int QueuePosition { get; init; }
    [Display(Name = "Prompt Chain Summary")]
    public string PromptChainSummary => $"Prompt {QueuePosition.ToString("0000", CultureInfo.InvariantCulture)}: {PromptId} -> {(string.IsNullOrWhiteSpace(NextPromptId) ? "END" : NextPromptId)}";
    [Display(Name = "Route Key")]
    public string RouteKey { get; init; } = string.Empty;
    [Display(Name = "Route Display Name")]
    public string RouteDisplayName { get; init; } = string.Empty;
    [Display(Name = "Persona")]
    public string Persona { get; init; } = string.Empty;
    [Display(Name = "Experience Area")]
    public string ExperienceArea { get; init; } = string.Empty;
    [Display(Name = "Task")]
    public string Task { get; init; } = string.Empty;
    [Display(Name = "Expected Action")]
    public string ExpectedAction { get; init; } = string.Empty;
    [Display(Name = "Expected Ui Signals")]
    public IReadOnlyList<string> ExpectedUiSignals { get; init; } = Array.Empty<string>();
    [Display(Name = "Expected Ui Signals Summary")]
    public string ExpectedUiSignalsSummary => ExpectedUiSignals.Count == 0
        ? "Expected signals: route title and primary action"
        : "Expected signals: " + string.Join("; ", ExpectedUiSignals);
    [Display(Name = "Expected Ui Evidence Targets")]
    public IReadOnlyList<string> ExpectedUiEvidenceTargets { get; init; } = Array.Empty<string>();
    [Display(Name = "Expected Ui Evidence Targets Summary")]
    public string ExpectedUiEvidenceTargetsSummary => ExpectedUiEvidenceTargets.Count == 0
        ? "Expected evidence targets: route key"
        : "Expected evidence targets: " + string.Join("; ", ExpectedUiEvidenceTargets);
    [Display(Name = "Prompt Text")]
    public string PromptText { get; init; } = string.Empty;
    [Display(Name = "Result Report File Name")]
    public string ResultReportFileName { get; init; } = string.Empty;
    [Display(Name = "Required Response Contract")]
    public string RequiredResponseContract { get; init; } = string.Empty;
    [Display(Name = "Structured Response Schema Json")]
    public string StructuredResponseSchemaJson { get; init; } = string.Empty;
    [Display(Name = "Structured Response Template Json")]
    public string StructuredResponseTemplateJson { get; init; } = string.Empty;
    [Display(Name = "Is Local Chat Runnable")]
    public bool IsLocalChatRunnable =>
        !string.IsNullOrWhiteSpace(PromptText) &&
        !string.IsNullOrWhiteSpace(StructuredResponseSchemaJson) &&
        !string.IsNullOrWhiteSpace(StructuredResponseTemplateJson) &&
        StructuredResponseSchemaJson.Contains("functionalityPass", StringComparison.Ordinal) &&
        StructuredResponseSchemaJson.Contains("clarityPass", StringComparison.Ordinal) &&
        StructuredResponseSchemaJson.Contains("easyToFindPass", StringComparison.Ordinal) &&
        StructuredResponseSchemaJson.Contains("easyToUnderstandPass", StringComparison.Ordinal) &&
        StructuredResponseSchemaJson.Contains("easyToDoPass", StringComparison.Ordinal) &&
        StructuredResponseSchemaJson.Contains("observedUiEvidenceTargets", StringComparison.Ordinal) &&
        StructuredResponseSchemaJson.Contains("missingUiEvidenceTargets", StringComparison.Ordinal) &&
        StructuredResponseSchemaJson.Contains("nextPromptId", StringComparison.Ordinal);
    /// <summary>
    /// Plain language is required unless a caller sets this to false.
    /// </summary>
    [Display(Name = "Requires Plain Language")]
    public bool RequiresPlainLanguage { get; init; } = true;
    /// <summary>
    /// A state that is never set keeps the enum's zero value.
    /// </summary>
    [Display(Name = "Functionality State")]
    public LocalUiDogfoodCheckState FunctionalityState { get; init; }
    [Display(Name = "Functionality Finding")]
    public string FunctionalityFinding { get; init; } = string.Empty;
    [Display(Name = "Clarity State")]
    public LocalUiDogfoodCheckState ClarityState { get; init; }
    [Display(Name = "Clarity Finding")]
    public string ClarityFinding { get; init; } = string.Empty;
    [Display(Name = "Easy To Find State")]
    public LocalUiDogfoodCheckState EasyToFindState { get; init; }
    [Display(Name = "Easy To Find Finding")]
    public string EasyToFindFinding { get; init; } = string.Empty;
    [Display(Name = "Easy To Understand State")]
    public LocalUiDogfoodCheckState EasyToUnderstandState { get; init; }
    [Display(Name = "Easy To Understand Finding")]
    public string EasyToUnderstandFinding { get; init; } = string.Empty;
    [Display(Name = "Easy To Do State")]
    public LocalUiDogfoodCheckState EasyToDoState { get; init; }
    [Display(Name = "Easy To Do Finding")]
    public string EasyToDoFinding { get; init; } = string.Empty;
    [Display(Name = "Fix Recommendations")]
    public IReadOnlyList<string> FixRecommendations { get; init; } = Array.Empty<string>();
    /// <summary>
    /// Only Passed counts as a pass; every other state makes these flags false.
    /// </summary>
    [Display(Name = "Functionality Passed")]
    public bool FunctionalityPassed => FunctionalityState == LocalUiDogfoodCheckState.Passed;
    [Display(Name = "Clarity Passed")]
    public bool ClarityPassed => ClarityState == LocalUiDogfoodCheckState.Passed;
    [Display(Name = "Easy To Find Passed")]
    public bool EasyToFindPassed => EasyToFindState == LocalUiDogfoodCheckState.Passed;
    [Display(Name = "Easy To Understand Passed")]
    public bool EasyToUnderstandPassed => EasyToUnderstandState == LocalUiDogfoodCheckState.Passed;
    [Display(Name = "Easy To Do Passed")]
    public bool EasyToDoPassed => EasyToDoState == LocalUiDogfoodCheckState.Passed;
    [Display(Name = "Compact Result")]
    public string CompactResult =>
        $"functionality {FunctionalityState} / clarity {ClarityState} / find {EasyToFindState} / understand {EasyToUnderstandState} / do {EasyToDoState}";

    public static string CreatePromptRunLink(string promptId)
    {
        // A blank id returns the base prefix with its trailing slash and no id, so callers always
        // get a string in the same scheme.
        return string.IsNullOrWhiteSpace(promptId)
            ? "galdevo://dogfood/prompts/"
            : $"galdevo://dogfood/prompts/{promptId}";
    }
}
