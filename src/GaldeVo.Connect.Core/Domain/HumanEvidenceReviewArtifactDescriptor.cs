/*
 * Holds one review artifact's description as a record with init-only properties, each carrying a
 * display label, and every string property starting empty rather than null.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HumanEvidenceReviewArtifactDescriptor
{
    [Display(Name = "Artifact Name")]
    public string ArtifactName { get; init; } = string.Empty;

    [Display(Name = "Artifact Type")]
    public string ArtifactType { get; init; } = string.Empty;

    [Display(Name = "Plain Purpose")]
    public string PlainPurpose { get; init; } = string.Empty;

    /// <summary>
    /// When left unset, this is false, so an artifact counts as not public-safe unless it is
    /// explicitly marked otherwise.
    /// </summary>
    [Display(Name = "Public Safe")]
    public bool PublicSafe { get; init; }

    [Display(Name = "Redaction Status")]
    public string RedactionStatus { get; init; } = string.Empty;

    [Display(Name = "Risk Label")]
    public string RiskLabel { get; init; } = string.Empty;

    [Display(Name = "Hash Reference Policy")]
    public string HashReferencePolicy { get; init; } = string.Empty;
}
