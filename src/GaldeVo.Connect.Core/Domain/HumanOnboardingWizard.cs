/*
 * Gathers everything an onboarding wizard presents into one immutable record: release summary,
 * plain-language promise, use cases, first-run checklist, risk labels, UI states, agent prompt and
 * non-claims. Collections default to empty arrays and nested records to fresh instances, so
 * consumers can enumerate or dereference any property without null checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HumanOnboardingWizard
{
    [Display(Name = "Release Summary")]
    public HumanOnboardingReleaseSummary ReleaseSummary { get; init; } = new();

    [Display(Name = "Plain Language Promise")]
    public string PlainLanguagePromise { get; init; } = string.Empty;

    [Display(Name = "Use Cases")]
    public IReadOnlyList<HumanOnboardingUseCase> UseCases { get; init; } = Array.Empty<HumanOnboardingUseCase>();

    [Display(Name = "First Run Checklist")]
    public IReadOnlyList<HumanOnboardingChecklistItem> FirstRunChecklist { get; init; } = Array.Empty<HumanOnboardingChecklistItem>();

    [Display(Name = "Risk Labels")]
    public IReadOnlyList<HumanOnboardingRiskLabel> RiskLabels { get; init; } = Array.Empty<HumanOnboardingRiskLabel>();

    [Display(Name = "UI States")]
    public IReadOnlyList<HumanOnboardingUiState> UiStates { get; init; } = Array.Empty<HumanOnboardingUiState>();

    [Display(Name = "Agent Prompt")]
    public HumanOnboardingAgentPrompt AgentPrompt { get; init; } = new();

    /// <summary>
    /// Plain strings, unlike the other lists here, which hold typed records.
    /// </summary>
    [Display(Name = "Non Claims")]
    public IReadOnlyList<string> NonClaims { get; init; } = Array.Empty<string>();
}
