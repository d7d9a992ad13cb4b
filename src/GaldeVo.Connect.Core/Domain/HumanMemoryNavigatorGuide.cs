/*
 * An immutable record that groups the parts of a memory navigator guide: a release summary, a
 * plain-language purpose, and typed lists of source families, workflow steps, redaction rules,
 * boundary items, runner endpoints and non-claim texts. Each property's Display attribute supplies
 * a human-readable label.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HumanMemoryNavigatorGuide
{
    [Display(Name = "Release Summary")]
    public HumanMemoryNavigatorReleaseSummary ReleaseSummary { get; init; } = new();

    [Display(Name = "Plain Language Purpose")]
    public string PlainLanguagePurpose { get; init; } = string.Empty;

    [Display(Name = "Source Families")]
    public IReadOnlyList<HumanMemoryNavigatorSourceFamily> SourceFamilies { get; init; } =
        Array.Empty<HumanMemoryNavigatorSourceFamily>();

    [Display(Name = "Workflow Steps")]
    public IReadOnlyList<HumanMemoryNavigatorWorkflowStep> WorkflowSteps { get; init; } =
        Array.Empty<HumanMemoryNavigatorWorkflowStep>();

    [Display(Name = "Redaction Rules")]
    public IReadOnlyList<HumanMemoryNavigatorRedactionRule> RedactionRules { get; init; } =
        Array.Empty<HumanMemoryNavigatorRedactionRule>();

    [Display(Name = "Boundary Items")]
    public IReadOnlyList<HumanMemoryNavigatorBoundaryItem> BoundaryItems { get; init; } =
        Array.Empty<HumanMemoryNavigatorBoundaryItem>();

    [Display(Name = "Runner Endpoints")]
    public IReadOnlyList<HumanMemoryNavigatorRunnerEndpoint> RunnerEndpoints { get; init; } =
        Array.Empty<HumanMemoryNavigatorRunnerEndpoint>();

    [Display(Name = "Non Claims")]
    public IReadOnlyList<string> NonClaims { get; init; } = Array.Empty<string>();
}
