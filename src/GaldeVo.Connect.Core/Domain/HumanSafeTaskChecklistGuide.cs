/*
 * Holds a checklist guide as one immutable record: a release summary, a purpose text, and lists of
 * tasks, status labels, redaction rules, runner endpoints and non-claims. Each property is
 * init-only and carries a DataAnnotations Display name for labeling.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HumanSafeTaskChecklistGuide
{
    [Display(Name = "Release Summary")]
    public HumanSafeTaskChecklistReleaseSummary ReleaseSummary { get; init; } = new();

    [Display(Name = "Plain Language Purpose")]
    public string PlainLanguagePurpose { get; init; } = string.Empty;

    [Display(Name = "Checklist Tasks")]
    public IReadOnlyList<HumanSafeTaskChecklistItem> ChecklistTasks { get; init; } = Array.Empty<HumanSafeTaskChecklistItem>();

    [Display(Name = "Status Labels")]
    public IReadOnlyList<HumanSafeTaskStatusLabel> StatusLabels { get; init; } = Array.Empty<HumanSafeTaskStatusLabel>();

    [Display(Name = "Redaction Rules")]
    public IReadOnlyList<HumanSafeTaskRedactionRule> RedactionRules { get; init; } = Array.Empty<HumanSafeTaskRedactionRule>();

    [Display(Name = "Runner Endpoints")]
    public IReadOnlyList<HumanSafeTaskRunnerEndpoint> RunnerEndpoints { get; init; } = Array.Empty<HumanSafeTaskRunnerEndpoint>();

    [Display(Name = "Non Claims")]
    public IReadOnlyList<string> NonClaims { get; init; } = Array.Empty<string>();
}
