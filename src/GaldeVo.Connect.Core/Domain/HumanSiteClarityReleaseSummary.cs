/*
 * Defines immutable records for a site clarity release: a summary with preset phase, version and
 * name defaults, plus route entries, glossary terms with plain and technical definitions, findings
 * paired with repairs, and numbered exploration steps. Properties are init-only with Display
 * names, and strings default to empty text rather than null.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HumanSiteClarityReleaseSummary
{
    [Display(Name = "Release Phase")]
    public string ReleasePhase { get; init; } = "Phase 2.46";

    [Display(Name = "Desktop Release Version")]
    public string DesktopReleaseVersion { get; init; } = "0.2.46.0";

    [Display(Name = "Website Release Version")]
    public string WebsiteReleaseVersion { get; init; } = "v1.5.65";

    [Display(Name = "Release Name")]
    public string ReleaseName { get; init; } = "Human Site Clarity, Navigation Repair, and First-Use Flow";

    [Display(Name = "Generated Utc")]
    public DateTimeOffset GeneratedUtc { get; init; }
}

public sealed record HumanSiteClarityRoute
{
    [Display(Name = "Route Path")]
    public string RoutePath { get; init; } = string.Empty;

    [Display(Name = "Purpose")]
    public string Purpose { get; init; } = string.Empty;

    [Display(Name = "Finding Addressed")]
    public string FindingAddressed { get; init; } = string.Empty;
}

public sealed record HumanSiteClarityGlossaryTerm
{
    [Display(Name = "Term")]
    public string Term { get; init; } = string.Empty;

    [Display(Name = "Plain Definition")]
    public string PlainDefinition { get; init; } = string.Empty;

    [Display(Name = "Technical Definition")]
    public string TechnicalDefinition { get; init; } = string.Empty;
}

public sealed record HumanSiteClarityReviewRepair
{
    [Display(Name = "Finding")]
    public string Finding { get; init; } = string.Empty;

    [Display(Name = "Repair")]
    public string Repair { get; init; } = string.Empty;

    [Display(Name = "Advisory Only")]
    public bool AdvisoryOnly { get; init; } = true;
}

public sealed record HumanSiteClarityExplorationStep
{
    [Display(Name = "Step")]
    public int Step { get; init; }

    [Display(Name = "Title")]
    public string Title { get; init; } = string.Empty;

    [Display(Name = "Plain Action")]
    public string PlainAction { get; init; } = string.Empty;
}
