/*
 * Immutable outcome of validating a plan: a validity flag, lists of errors, warnings and redaction
 * hits, the allowed action names, a generation time and two capability flags.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalActionQueueValidationResult
{
    /// <summary>
    /// Valid defaults to false, so a result built without setting it reads as invalid.
    /// </summary>
    [Display(Name = "Valid")]
    public bool Valid { get; init; }

    [Display(Name = "Errors")]
    public IReadOnlyList<string> Errors { get; init; } = [];

    [Display(Name = "Warnings")]
    public IReadOnlyList<string> Warnings { get; init; } = [];

    [Display(Name = "Redaction Hits")]
    public IReadOnlyList<string> RedactionHits { get; init; } = [];

    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Allowed Actions")]
    public IReadOnlyList<string> AllowedActions { get; init; } = [];

    /// <summary>
    /// This flag and the dispatch flag below both default to false when left unset.
    /// </summary>
    [Display(Name = "Arbitrary Shell Execution Allowed")]
    public bool ArbitraryShellExecutionAllowed { get; init; }

    [Display(Name = "Public Site Command Dispatch Enabled")]
    public bool PublicSiteCommandDispatchEnabled { get; init; }
}
