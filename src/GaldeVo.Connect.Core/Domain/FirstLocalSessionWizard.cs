/*
 * Immutable content model for a first-local-session wizard: a release summary plus ordered lists
 * of text lines, prerequisites, steps, runner endpoints and ledger fields, each labelled through a
 * Display attribute for presentation.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record FirstLocalSessionWizard
{
    [Display(Name = "Release Summary")]
    public FirstLocalSessionReleaseSummary ReleaseSummary { get; init; } = new();

    [Display(Name = "Plain Language Purpose")]
    public string PlainLanguagePurpose { get; init; } = string.Empty;

    [Display(Name = "Runner Start Instructions")]
    public IReadOnlyList<string> RunnerStartInstructions { get; init; } = [];

    [Display(Name = "Session Token Explanation")]
    public IReadOnlyList<string> SessionTokenExplanation { get; init; } = [];

    [Display(Name = "Approval Code Explanation")]
    public IReadOnlyList<string> ApprovalCodeExplanation { get; init; } = [];

    [Display(Name = "Prerequisites")]
    public IReadOnlyList<FirstLocalSessionPrerequisite> Prerequisites { get; init; } = [];

    [Display(Name = "Steps")]
    public IReadOnlyList<FirstLocalSessionStep> Steps { get; init; } = [];

    [Display(Name = "Runner Endpoints")]
    public IReadOnlyList<FirstLocalSessionRunnerEndpoint> RunnerEndpoints { get; init; } = [];

    [Display(Name = "Ledger Fields")]
    public IReadOnlyList<FirstLocalSessionLedgerField> LedgerFields { get; init; } = [];

    [Display(Name = "Emergency Stop Guidance")]
    public IReadOnlyList<string> EmergencyStopGuidance { get; init; } = [];

    [Display(Name = "Non Claims")]
    public IReadOnlyList<string> NonClaims { get; init; } = [];
}
