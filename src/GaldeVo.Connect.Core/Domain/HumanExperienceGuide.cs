namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

/// <summary>
/// SOLUTION OVERVIEW: Holds the human-facing experience release. The site, local runner, CLI, and dashboards can share
/// the same plain-language capability map.
/// Structure-map: release-summary, jobs, journey-steps, trust-zones, guardrails.
/// Defaults: Every list starts empty and the release summary starts as a fresh default instance.
/// </summary>
public sealed record HumanExperienceGuide
{
    /// <summary>Release summary shared by every interface.</summary>
    [Display(Name = "Release Summary")]
    public HumanExperienceReleaseSummary ReleaseSummary { get; init; } = new();

    /// <summary>One-line user promise.</summary>
    [Display(Name = "Plain Language Promise")]
    public string PlainLanguagePromise { get; init; } = string.Empty;

    /// <summary>Jobs visible to a person.</summary>
    [Display(Name = "Human Jobs")]
    public IReadOnlyList<HumanExperienceJob> HumanJobs { get; init; } = [];

    /// <summary>Ordered journey from first visit through packaged result.</summary>
    [Display(Name = "Journey Steps")]
    public IReadOnlyList<HumanExperienceJourneyStep> JourneySteps { get; init; } = [];

    /// <summary>Trust boundaries that stop reader, runner, and cloud confusion.</summary>
    [Display(Name = "Trust Zones")]
    public IReadOnlyList<HumanExperienceTrustZone> TrustZones { get; init; } = [];

    /// <summary>Negative capability rows rendered by the public experience page.</summary>
    [Display(Name = "Public Site Non Capabilities")]
    public IReadOnlyList<string> PublicSiteNonCapabilities { get; init; } = [];

    /// <summary>Local runner rules rendered by the dashboard page.</summary>
    [Display(Name = "Local Runner Rules")]
    public IReadOnlyList<string> LocalRunnerRules { get; init; } = [];
}
