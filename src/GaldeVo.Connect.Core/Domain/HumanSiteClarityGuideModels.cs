using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Describes a boundary between website/docs behavior and the local desktop app.
/// </summary>
public sealed record HumanSiteClarityCapabilityBoundary
{
    /// <summary>
    /// Gets the product area.
    /// </summary>
    [Display(Name = "Area")]
    public string Area { get; init; } = string.Empty;

    /// <summary>
    /// Gets what the website, docs, templates, and public guides can do.
    /// </summary>
    [Display(Name = "Website Can")]
    public string WebsiteCan { get; init; } = string.Empty;

    /// <summary>
    /// Gets what the local Windows desktop app can do.
    /// </summary>
    [Display(Name = "Desktop App Can")]
    public string DesktopAppCan { get; init; } = string.Empty;
}

/// <summary>
/// Represents the deterministic human-facing clarity guide for the static site.
/// </summary>
public sealed record HumanSiteClarityGuide
{
    /// <summary>
    /// Gets the release summary.
    /// </summary>
    [Display(Name = "Release Summary")]
    public HumanSiteClarityReleaseSummary ReleaseSummary { get; init; } = new();

    /// <summary>
    /// Gets the guide title.
    /// </summary>
    [Display(Name = "Headline")]
    public string Headline { get; init; } = "Understand GaldeVo before an AI agent uses it";

    /// <summary>
    /// Gets the short plain language purpose.
    /// </summary>
    [Display(Name = "Plain Language Purpose")]
    public string PlainLanguagePurpose { get; init; } = string.Empty;

    /// <summary>
    /// Gets the safe handoff route.
    /// </summary>
    [Display(Name = "Safe Handoff Route")]
    public string SafeHandoffRoute { get; init; } = "/connect/demo-agent-request/";

    /// <summary>
    /// Gets the safe handoff protocol URI.
    /// </summary>
    [Display(Name = "Safe Handoff Protocol Uri")]
    public string SafeHandoffProtocolUri { get; init; } =
        "galdevo-connect://preview/request?scenario=localhost-health-check";

    /// <summary>
    /// Gets a plain sentence explaining the handoff destination.
    /// </summary>
    [Display(Name = "Safe Handoff Copy")]
    public string SafeHandoffCopy { get; init; } = string.Empty;

    /// <summary>
    /// Gets the human-facing exploration path.
    /// </summary>
    [Display(Name = "Exploration Steps")]
    public IReadOnlyList<HumanSiteClarityExplorationStep> ExplorationSteps { get; init; } =
        Array.Empty<HumanSiteClarityExplorationStep>();

    /// <summary>
    /// Gets the website versus desktop capability boundaries.
    /// </summary>
    [Display(Name = "Capability Boundaries")]
    public IReadOnlyList<HumanSiteClarityCapabilityBoundary> CapabilityBoundaries { get; init; } =
        Array.Empty<HumanSiteClarityCapabilityBoundary>();

    /// <summary>
    /// Gets routes repaired in the second readable-language pass.
    /// </summary>
    [Display(Name = "Repaired Routes")]
    public IReadOnlyList<HumanSiteClarityRoute> RepairedRoutes { get; init; } =
        Array.Empty<HumanSiteClarityRoute>();

    /// <summary>
    /// Gets plain-language glossary entries.
    /// </summary>
    [Display(Name = "Glossary Terms")]
    public IReadOnlyList<HumanSiteClarityGlossaryTerm> GlossaryTerms { get; init; } =
        Array.Empty<HumanSiteClarityGlossaryTerm>();

    /// <summary>
    /// Gets repaired review items.
    /// </summary>
    [Display(Name = "Review Repairs")]
    public IReadOnlyList<HumanSiteClarityReviewRepair> ReviewRepairs { get; init; } =
        Array.Empty<HumanSiteClarityReviewRepair>();

    /// <summary>
    /// Gets the boundary rules that define the pass.
    /// </summary>
    [Display(Name = "Boundary Rules")]
    public IReadOnlyList<string> BoundaryRules { get; init; } = Array.Empty<string>();
}
