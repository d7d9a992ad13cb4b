/*
 * Immutable record contracts make up a human evidence review guide: checklist items, redaction
 * rules and endpoint descriptors, gathered into one guide record. All properties are init-only and
 * carry a Display attribute with a readable label. Every string defaults to empty and every list
 * to an empty array, so a guide created with no values can be enumerated without null checks.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Defines the HumanEvidenceReviewChecklistItem.
/// </summary>
public sealed record HumanEvidenceReviewChecklistItem
{
    /// <summary>
    /// Every field of a checklist item is free text, so no set of review status or risk label
    /// values is enforced here.
    /// </summary>
    [Display(Name = "Question")]
    public string Question { get; init; } = string.Empty;

    [Display(Name = "Plain Answer")]
    public string PlainAnswer { get; init; } = string.Empty;

    [Display(Name = "Human Follow Up")]
    public string HumanFollowUp { get; init; } = string.Empty;

    [Display(Name = "Review Status")]
    public string ReviewStatus { get; init; } = string.Empty;

    [Display(Name = "Risk Label")]
    public string RiskLabel { get; init; } = string.Empty;
}

/// <summary>
/// Defines the HumanEvidenceReviewRedactionRule.
/// </summary>
public sealed record HumanEvidenceReviewRedactionRule
{
    [Display(Name = "Field Category")]
    public string FieldCategory { get; init; } = string.Empty;

    /// <summary>
    /// This defaults to false, so a rule that never sets it keeps its field category out of
    /// exports.
    /// </summary>
    [Display(Name = "Allowed In Export")]
    public bool AllowedInExport { get; init; }

    [Display(Name = "Handling")]
    public string Handling { get; init; } = string.Empty;

    [Display(Name = "Reason")]
    public string Reason { get; init; } = string.Empty;
}

/// <summary>
/// Defines the HumanEvidenceReviewEndpointDescriptor.
/// </summary>
public sealed record HumanEvidenceReviewEndpointDescriptor
{
    [Display(Name = "Method")]
    public string Method { get; init; } = string.Empty;

    [Display(Name = "Route")]
    public string Route { get; init; } = string.Empty;

    [Display(Name = "Purpose")]
    public string Purpose { get; init; } = string.Empty;

    /// <summary>
    /// Both flags default to false when they are not set in an initializer.
    /// </summary>
    [Display(Name = "Requires Session Token")]
    public bool RequiresSessionToken { get; init; }

    [Display(Name = "Dispatches Desktop Commands")]
    public bool DispatchesDesktopCommands { get; init; }
}

/// <summary>
/// Defines the HumanEvidenceReviewGuide.
/// </summary>
public sealed record HumanEvidenceReviewGuide
{
    /// <summary>
    /// Each guide gets its own new summary instance by default rather than null.
    /// </summary>
    [Display(Name = "Release Summary")]
    public HumanEvidenceReviewReleaseSummary ReleaseSummary { get; init; } = new();

    [Display(Name = "Plain Language Purpose")]
    public string PlainLanguagePurpose { get; init; } = string.Empty;

    /// <summary>
    /// Array.Empty gives one shared empty array per element type, so unset lists cost no allocation
    /// and cannot be added to.
    /// </summary>
    [Display(Name = "Evidence Artifacts")]
    public IReadOnlyList<HumanEvidenceReviewArtifactDescriptor> EvidenceArtifacts { get; init; } = Array.Empty<HumanEvidenceReviewArtifactDescriptor>();

    [Display(Name = "Review Checklist")]
    public IReadOnlyList<HumanEvidenceReviewChecklistItem> ReviewChecklist { get; init; } = Array.Empty<HumanEvidenceReviewChecklistItem>();

    [Display(Name = "Redaction Rules")]
    public IReadOnlyList<HumanEvidenceReviewRedactionRule> RedactionRules { get; init; } = Array.Empty<HumanEvidenceReviewRedactionRule>();

    [Display(Name = "Runner Endpoints")]
    public IReadOnlyList<HumanEvidenceReviewEndpointDescriptor> RunnerEndpoints { get; init; } = Array.Empty<HumanEvidenceReviewEndpointDescriptor>();

    /// <summary>
    /// Non-claims are plain strings with no structure, unlike the other lists.
    /// </summary>
    [Display(Name = "Non Claims")]
    public IReadOnlyList<string> NonClaims { get; init; } = Array.Empty<string>();
}
