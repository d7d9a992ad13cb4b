/*
 * Immutable record holding one evidence input: text fields for its label, source, required
 * redaction state and handling rule, plus a raw-content flag, each labelled for display through
 * Display attributes.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HumanFixItEvidenceInput
{
    [Display(Name = "Input Label")]
    public string InputLabel { get; init; } = string.Empty;

    [Display(Name = "Source Artifact")]
    public string SourceArtifact { get; init; } = string.Empty;

    [Display(Name = "Required Redaction State")]
    public string RequiredRedactionState { get; init; } = string.Empty;

    /// <summary>
    /// Left unset, this flag is false, so raw content is disallowed by default.
    /// </summary>
    [Display(Name = "Raw Content Allowed")]
    public bool RawContentAllowed { get; init; }

    [Display(Name = "Handling Rule")]
    public string HandlingRule { get; init; } = string.Empty;
}
