/*
 * Immutable records describing a human decision journal guide: a release summary, decision
 * choices, missing-evidence labels, runner endpoints and non-claim statements, each property
 * tagged with a Display name for labelling. The guide record aggregates the others, and every
 * property is init-only, so values are fixed once an object initializer or a `with` expression has
 * run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HumanDecisionJournalReleaseSummary
{
    [Display(Name = "Release Phase")]
    public string ReleasePhase { get; init; } = "Phase 2.41";

    [Display(Name = "Desktop Release Version")]
    public string DesktopReleaseVersion { get; init; } = "0.2.37.0";

    [Display(Name = "Website Release Version")]
    public string WebsiteReleaseVersion { get; init; } = "v1.5.60";

    [Display(Name = "Release Name")]
    public string ReleaseName { get; init; } = "Human Decision Journal and Approval Readiness Gate";

    [Display(Name = "Generated Utc")]
    public DateTimeOffset GeneratedUtc { get; init; }
}

public sealed record HumanDecisionJournalChoice
{
    [Display(Name = "Choice Key")]
    public string ChoiceKey { get; init; } = string.Empty;

    [Display(Name = "Display Title")]
    public string DisplayTitle { get; init; } = string.Empty;

    [Display(Name = "Plain Language Explanation")]
    public string PlainLanguageExplanation { get; init; } = string.Empty;
}

public sealed record HumanDecisionJournalMissingEvidenceLabel
{
    [Display(Name = "Label Key")]
    public string LabelKey { get; init; } = string.Empty;

    [Display(Name = "Review Action")]
    public string ReviewAction { get; init; } = string.Empty;

    [Display(Name = "Blocks Readiness")]
    public bool BlocksReadiness { get; init; } = true;
}

public sealed record HumanDecisionJournalRunnerEndpoint
{
    [Display(Name = "Method")]
    public string Method { get; init; } = string.Empty;

    [Display(Name = "Route")]
    public string Route { get; init; } = string.Empty;

    [Display(Name = "Purpose")]
    public string Purpose { get; init; } = string.Empty;

    [Display(Name = "Requires Session Token")]
    public bool RequiresSessionToken { get; init; } = true;

    [Display(Name = "Dispatches Desktop Commands")]
    public bool DispatchesDesktopCommands { get; init; }
}

public sealed record HumanDecisionJournalGuide
{
    [Display(Name = "Release Summary")]
    public HumanDecisionJournalReleaseSummary ReleaseSummary { get; init; } = new();

    [Display(Name = "Plain Language Purpose")]
    public string PlainLanguagePurpose { get; init; } = string.Empty;

    [Display(Name = "Decision Choices")]
    public IReadOnlyList<HumanDecisionJournalChoice> DecisionChoices { get; init; } = Array.Empty<HumanDecisionJournalChoice>();

    [Display(Name = "Missing Evidence Labels")]
    public IReadOnlyList<HumanDecisionJournalMissingEvidenceLabel> MissingEvidenceLabels { get; init; } = Array.Empty<HumanDecisionJournalMissingEvidenceLabel>();

    [Display(Name = "Runner Endpoints")]
    public IReadOnlyList<HumanDecisionJournalRunnerEndpoint> RunnerEndpoints { get; init; } = Array.Empty<HumanDecisionJournalRunnerEndpoint>();

    [Display(Name = "Non Claims")]
    public IReadOnlyList<string> NonClaims { get; init; } = Array.Empty<string>();
}
