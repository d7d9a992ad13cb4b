/*
 * Immutable record that pairs wording to use with wording to avoid, plus the reason. Each string
 * defaults to empty and carries a Display name for labelling.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HandoffCopyGuardrail
{
    [Display(Name = "Guardrail")]
    public string GuardrailId { get; init; } = string.Empty;

    [Display(Name = "Use Copy")]
    public string UseCopy { get; init; } = string.Empty;

    [Display(Name = "Avoid Copy")]
    public string AvoidCopy { get; init; } = string.Empty;

    [Display(Name = "Reason")]
    public string Reason { get; init; } = string.Empty;
}
