/*
 * Immutable records describe a learning-path guide: the guide record gathers a release summary, a
 * plain-language purpose, and read-only lists of source families, glossary terms, steps, redaction
 * rules, boundary items, runner endpoints and non-claims. Every string defaults to empty and every
 * list to an empty array, so consumers can enumerate without null checks unless a caller sets null
 * explicitly. Display attributes supply the labels.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Each rule pairs a key with the content that is refused and the instruction for handling it; all
/// three default to empty strings.
/// </summary>
public sealed record HumanLearningPathRedactionRule
{
    [Display(Name = "Rule Key")]
    public string RuleKey { get; init; } = string.Empty;

    [Display(Name = "Refused Content")]
    public string RefusedContent { get; init; } = string.Empty;

    [Display(Name = "Handling Instruction")]
    public string HandlingInstruction { get; init; } = string.Empty;
}

public sealed record HumanLearningPathRunnerEndpoint
{
    [Display(Name = "Method")]
    public string Method { get; init; } = string.Empty;

    [Display(Name = "Route")]
    public string Route { get; init; } = string.Empty;

    [Display(Name = "Purpose")]
    public string Purpose { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to true, so an endpoint built without setting this flag counts as needing a session
    /// token unless a caller opts out.
    /// </summary>
    [Display(Name = "Requires Session Token")]
    public bool RequiresSessionToken { get; init; } = true;

    /// <summary>
    /// Defaults to false, so endpoints are not marked as dispatching desktop commands unless set.
    /// </summary>
    [Display(Name = "Dispatches Desktop Commands")]
    public bool DispatchesDesktopCommands { get; init; }
}

public sealed record HumanLearningPathBoundaryItem
{
    [Display(Name = "Boundary Key")]
    public string BoundaryKey { get; init; } = string.Empty;

    [Display(Name = "Status")]
    public string Status { get; init; } = string.Empty;

    [Display(Name = "Explanation")]
    public string Explanation { get; init; } = string.Empty;
}

public sealed record HumanLearningPathGuide
{
    [Display(Name = "Release Summary")]
    public HumanLearningPathReleaseSummary ReleaseSummary { get; init; } = new HumanLearningPathReleaseSummary();

    [Display(Name = "Plain Language Purpose")]
    public string PlainLanguagePurpose { get; init; } = string.Empty;

    [Display(Name = "Source Families")]
    public IReadOnlyList<HumanLearningPathSourceFamily> SourceFamilies { get; init; } = Array.Empty<HumanLearningPathSourceFamily>();

    [Display(Name = "Glossary Terms")]
    public IReadOnlyList<HumanLearningPathGlossaryTerm> GlossaryTerms { get; init; } = Array.Empty<HumanLearningPathGlossaryTerm>();

    [Display(Name = "Learning Steps")]
    public IReadOnlyList<HumanLearningPathStep> LearningSteps { get; init; } = Array.Empty<HumanLearningPathStep>();

    [Display(Name = "Redaction Rules")]
    public IReadOnlyList<HumanLearningPathRedactionRule> RedactionRules { get; init; } = Array.Empty<HumanLearningPathRedactionRule>();

    [Display(Name = "Boundary Items")]
    public IReadOnlyList<HumanLearningPathBoundaryItem> BoundaryItems { get; init; } = Array.Empty<HumanLearningPathBoundaryItem>();

    [Display(Name = "Runner Endpoints")]
    public IReadOnlyList<HumanLearningPathRunnerEndpoint> RunnerEndpoints { get; init; } = Array.Empty<HumanLearningPathRunnerEndpoint>();

    [Display(Name = "Non Claims")]
    public IReadOnlyList<string> NonClaims { get; init; } = Array.Empty<string>();
}
