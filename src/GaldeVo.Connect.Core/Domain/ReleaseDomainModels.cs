/*
 * Init-only records that make up a developer gateway guide: a release summary, capability entries,
 * ordered use-path steps and boundary rules, all nested under DeveloperGatewayGuide. Every
 * property has a Display attribute that gives a readable label for presentation. String properties
 * default to literals or empty strings, lists to empty arrays, and the summary to a fresh
 * instance, so a guide built without initializers has no null members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record DeveloperGatewayGuideReleaseSummary
{
    /// <summary>
    /// A summary built without initializers reports the phase, versions and name given by these
    /// literal defaults.
    /// </summary>
    [Display(Name = "Release Phase")]
    public string ReleasePhase { get; init; } = "Phase 2.44";

    [Display(Name = "Desktop Release Version")]
    public string DesktopReleaseVersion { get; init; } = "0.2.40.0";

    [Display(Name = "Website Release Version")]
    public string WebsiteReleaseVersion { get; init; } = "v1.5.63";

    [Display(Name = "Release Name")]
    public string ReleaseName { get; init; } = "Developer-Centric UI/UX Overhaul";

    /// <summary>
    /// GeneratedUtc has no initializer, so when unset it holds default(DateTimeOffset), which is
    /// DateTimeOffset.MinValue.
    /// </summary>
    [Display(Name = "Generated Utc")]
    public DateTimeOffset GeneratedUtc { get; init; }
}

public sealed record DeveloperGatewayCapability
{
    [Display(Name = "Capability Name")]
    public string CapabilityName { get; init; } = string.Empty;

    [Display(Name = "Human Benefit")]
    public string HumanBenefit { get; init; } = string.Empty;

    [Display(Name = "Boundary")]
    public string Boundary { get; init; } = string.Empty;
}

public sealed record DeveloperGatewayUsePath
{
    [Display(Name = "Step Label")]
    public string StepLabel { get; init; } = string.Empty;

    [Display(Name = "Description")]
    public string Description { get; init; } = string.Empty;

    [Display(Name = "Local Artifact")]
    public string LocalArtifact { get; init; } = string.Empty;
}

public sealed record DeveloperGatewayGuide
{
    /// <summary>
    /// The summary defaults to a new instance, so it also carries that type's release defaults.
    /// </summary>
    [Display(Name = "Release Summary")]
    public DeveloperGatewayGuideReleaseSummary ReleaseSummary { get; init; } = new();

    [Display(Name = "Headline")]
    public string Headline { get; init; } = "The Custom SOLVELIA Public Gateway for Secure Local Endpoints";

    [Display(Name = "Plain Language Purpose")]
    public string PlainLanguagePurpose { get; init; } = string.Empty;

    [Display(Name = "Capabilities")]
    public IReadOnlyList<DeveloperGatewayCapability> Capabilities { get; init; } = Array.Empty<DeveloperGatewayCapability>();

    [Display(Name = "Use Path")]
    public IReadOnlyList<DeveloperGatewayUsePath> UsePath { get; init; } = Array.Empty<DeveloperGatewayUsePath>();

    [Display(Name = "Boundary Rules")]
    public IReadOnlyList<string> BoundaryRules { get; init; } = Array.Empty<string>();
}
