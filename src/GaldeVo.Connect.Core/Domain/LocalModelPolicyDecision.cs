/*
 * Holds the result of a policy check for one local-model operation. IsAllowed is derived from
 * Outcome, and Findings defaults to an empty list rather than null.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelPolicyDecision
{
    [Display(Name = "Operation")]
    public LocalModelPolicyOperation Operation { get; init; }

    [Display(Name = "Outcome")]
    public LocalModelPolicyOutcome Outcome { get; init; }

    [Display(Name = "Is Allowed")]
    public bool IsAllowed => Outcome == LocalModelPolicyOutcome.Allowed;

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
