using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Plain-language descriptor for a receipt timeline event in review guide output.
/// </summary>
public sealed record ReceiptTimelineEventDescriptor
{
    /// <summary>
    /// Gets the one based event sequence.
    /// </summary>
    [Display(Name = "Sequence")]
    public required int Sequence { get; init; }

    /// <summary>
    /// Gets the bridge event name.
    /// </summary>
    [Display(Name = "Event")]
    public string Event { get; init; } = string.Empty;

    /// <summary>
    /// Gets the plain language event explanation.
    /// </summary>
    [Display(Name = "Plain Explanation")]
    public string PlainExplanation { get; init; } = string.Empty;

    /// <summary>
    /// Gets what the local lab did at this event.
    /// </summary>
    [Display(Name = "What Ran Locally")]
    public string WhatRanLocally { get; init; } = string.Empty;

    /// <summary>
    /// Gets what the local lab did not do at this event.
    /// </summary>
    [Display(Name = "What Did Not Run")]
    public string WhatDidNotRun { get; init; } = string.Empty;

    /// <summary>
    /// Gets the reviewer risk label.
    /// </summary>
    [Display(Name = "Risk Label")]
    public string RiskLabel { get; init; } = string.Empty;

    /// <summary>
    /// Gets the stable hash reference name.
    /// </summary>
    [Display(Name = "Hash Reference")]
    public string HashReference { get; init; } = string.Empty;
}

/// <summary>
/// Describes one receipt redaction rule.
/// </summary>
public sealed record ReceiptTimelineRedactionRule
{
    /// <summary>
    /// Gets the field name that is redacted or reviewed.
    /// </summary>
    [Display(Name = "Field")]
    public string Field { get; init; } = string.Empty;

    /// <summary>
    /// Gets a value indicating whether the field is allowed in the reviewed timeline output.
    /// </summary>
    [Display(Name = "Allowed In Timeline")]
    public required bool AllowedInTimeline { get; init; }

    /// <summary>
    /// Gets the redaction rule reason.
    /// </summary>
    [Display(Name = "Reason")]
    public string Reason { get; init; } = string.Empty;

    /// <summary>
    /// Gets the handling posture for the field.
    /// </summary>
    [Display(Name = "Handling")]
    public string Handling { get; init; } = string.Empty;
}

/// <summary>
/// Describes one browser reachable runner endpoint.
/// </summary>
public sealed record ReceiptTimelineEndpointDescriptor
{
    /// <summary>
    /// Gets the HTTP method.
    /// </summary>
    [Display(Name = "Method")]
    public string Method { get; init; } = string.Empty;

    /// <summary>
    /// Gets the documented local route.
    /// </summary>
    [Display(Name = "Route")]
    public string Route { get; init; } = string.Empty;

    /// <summary>
    /// Gets the plain language endpoint purpose.
    /// </summary>
    [Display(Name = "Purpose")]
    public string Purpose { get; init; } = string.Empty;

    /// <summary>
    /// Gets a value indicating whether the route requires a session token.
    /// </summary>
    [Display(Name = "Requires Session Token")]
    public required bool RequiresSessionToken { get; init; }

    /// <summary>
    /// Gets a value indicating whether the endpoint dispatches desktop commands.
    /// </summary>
    [Display(Name = "Dispatches Desktop Command")]
    public required bool DispatchesDesktopCommand { get; init; }
}

/// <summary>
/// Describes one deterministic hash chain verification step.
/// </summary>
public sealed record ReceiptTimelineHashChainStep
{
    /// <summary>
    /// Gets the verification step title.
    /// </summary>
    [Display(Name = "Title")]
    public string Title { get; init; } = string.Empty;

    /// <summary>
    /// Gets the plain language verification rule.
    /// </summary>
    [Display(Name = "Verification Rule")]
    public string VerificationRule { get; init; } = string.Empty;

    /// <summary>
    /// Gets why the step matters to an online reviewer.
    /// </summary>
    [Display(Name = "Why It Matters")]
    public string WhyItMatters { get; init; } = string.Empty;
}

/// <summary>
/// Describes the online read only review bundle for a receipt timeline.
/// </summary>
public sealed record ReceiptTimelineReviewGuide
{
    [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    public ReceiptTimelineReviewGuide()
    {
    }

    /// <summary>
    /// Gets the underlying release summary.
    /// </summary>
    [Display(Name = "Release Summary")]
    public required ReceiptTimelineReleaseSummary ReleaseSummary { get; init; } = new ReceiptTimelineReleaseSummary();

    /// <summary>
    /// Gets the plain language purpose shown at the start of the bundle.
    /// </summary>
    [Display(Name = "Plain Language Purpose")]
    public string PlainLanguagePurpose { get; init; } = string.Empty;

    /// <summary>
    /// Gets the timeline events a reviewer should clearly see without source code.
    /// </summary>
    [Display(Name = "Timeline Events")]
    public required IReadOnlyList<ReceiptTimelineEventDescriptor> TimelineEvents { get; init; } = Array.Empty<ReceiptTimelineEventDescriptor>();

    /// <summary>
    /// Gets the redaction rules reviewers should trust before public release.
    /// </summary>
    [Display(Name = "Redaction Rules")]
    public required IReadOnlyList<ReceiptTimelineRedactionRule> RedactionRules { get; init; } = Array.Empty<ReceiptTimelineRedactionRule>();

    /// <summary>
    /// Gets the browser reachable runner endpoints visible in the local desktop.
    /// </summary>
    [Display(Name = "Runner Endpoints")]
    public required IReadOnlyList<ReceiptTimelineEndpointDescriptor> RunnerEndpoints { get; init; } = Array.Empty<ReceiptTimelineEndpointDescriptor>();

    /// <summary>
    /// Gets the offline hash chain verification steps for this timeline.
    /// </summary>
    [Display(Name = "Hash Chain Steps")]
    public required IReadOnlyList<ReceiptTimelineHashChainStep> HashChainSteps { get; init; } = Array.Empty<ReceiptTimelineHashChainStep>();

    /// <summary>
    /// Gets guidance for exporting a shareable markdown receipt example.
    /// </summary>
    [Display(Name = "Markdown Export Guidance")]
    public required IReadOnlyList<string> MarkdownExportGuidance { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Gets explicit non claims for public review.
    /// </summary>
    [Display(Name = "Non Claims")]
    public required IReadOnlyList<string> NonClaims { get; init; } = Array.Empty<string>();
}
