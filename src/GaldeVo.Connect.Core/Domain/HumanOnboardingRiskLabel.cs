/*
 * An immutable record that defines one risk label by its short label, name and meaning, and
 * whether it requires approval.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HumanOnboardingRiskLabel
{
    [Display(Name = "Label")]
    public string Label { get; init; } = string.Empty;

    [Display(Name = "Name")]
    public string Name { get; init; } = string.Empty;

    [Display(Name = "Meaning")]
    public string Meaning { get; init; } = string.Empty;

    [Display(Name = "Requires Approval")]
    public bool RequiresApproval { get; init; }
}
