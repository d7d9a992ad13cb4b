/*
 * Holds a nested description of a guide as immutable records of strings, flags and lists, with no
 * behavior or validation. Every property is init-only and starts with a non-null default, so an
 * initializer that omits a member still leaves empty strings and empty lists rather than nulls.
 * The Display attributes attach human-readable labels to each member. A caller builds a guide once
 * with object initializers and can then only derive changed copies through with-expressions.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Record equality compares the list properties by reference, so two guides whose lists hold equal
/// items in separate list instances do not compare equal.
/// </summary>
public sealed record HumanAgentBriefGuide
{
    [Display(Name = "Release Summary")]
    public HumanAgentBriefReleaseSummary ReleaseSummary { get; init; } = new();

    [Display(Name = "Plain Language Purpose")]
    public string PlainLanguagePurpose { get; init; } = string.Empty;

    [Display(Name = "Brief Sections")]
    public IReadOnlyList<HumanAgentBriefSection> BriefSections { get; init; } = Array.Empty<HumanAgentBriefSection>();

    [Display(Name = "Source Families")]
    public IReadOnlyList<HumanAgentBriefSourceFamily> SourceFamilies { get; init; } = Array.Empty<HumanAgentBriefSourceFamily>();

    [Display(Name = "Redaction Rules")]
    public IReadOnlyList<HumanAgentBriefRedactionRule> RedactionRules { get; init; } = Array.Empty<HumanAgentBriefRedactionRule>();

    [Display(Name = "Runner Endpoints")]
    public IReadOnlyList<HumanAgentBriefRunnerEndpoint> RunnerEndpoints { get; init; } = Array.Empty<HumanAgentBriefRunnerEndpoint>();

    [Display(Name = "Boundary Items")]
    public IReadOnlyList<HumanAgentBriefBoundaryItem> BoundaryItems { get; init; } = Array.Empty<HumanAgentBriefBoundaryItem>();

    [Display(Name = "Non Claims")]
    public IReadOnlyList<string> NonClaims { get; init; } = Array.Empty<string>();
}

public sealed record HumanAgentBriefSection
{
    [Display(Name = "Section Key")]
    public string SectionKey { get; init; } = string.Empty;

    [Display(Name = "Display Title")]
    public string DisplayTitle { get; init; } = string.Empty;

    [Display(Name = "Plain Language Explanation")]
    public string PlainLanguageExplanation { get; init; } = string.Empty;
}

public sealed record HumanAgentBriefSourceFamily
{
    [Display(Name = "Source Family Key")]
    public string SourceFamilyKey { get; init; } = string.Empty;

    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    [Display(Name = "Description")]
    public string Description { get; init; } = string.Empty;
}

public sealed record HumanAgentBriefRedactionRule
{
    [Display(Name = "Rule Key")]
    public string RuleKey { get; init; } = string.Empty;

    [Display(Name = "Refused Content")]
    public string RefusedContent { get; init; } = string.Empty;

    [Display(Name = "Handling Instruction")]
    public string HandlingInstruction { get; init; } = string.Empty;
}

public sealed record HumanAgentBriefRunnerEndpoint
{
    [Display(Name = "Method")]
    public string Method { get; init; } = string.Empty;

    [Display(Name = "Route")]
    public string Route { get; init; } = string.Empty;

    [Display(Name = "Purpose")]
    public string Purpose { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to true, so an endpoint built without this flag is marked as requiring a session
    /// token unless its initializer sets false.
    /// </summary>
    [Display(Name = "Requires Session Token")]
    public bool RequiresSessionToken { get; init; } = true;

    [Display(Name = "Dispatches Desktop Commands")]
    public bool DispatchesDesktopCommands { get; init; }
}

public sealed record HumanAgentBriefBoundaryItem
{
    [Display(Name = "Boundary Key")]
    public string BoundaryKey { get; init; } = string.Empty;

    [Display(Name = "Status")]
    public string Status { get; init; } = string.Empty;

    [Display(Name = "Explanation")]
    public string Explanation { get; init; } = string.Empty;
}
