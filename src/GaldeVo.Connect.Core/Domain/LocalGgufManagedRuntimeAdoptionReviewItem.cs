/*
 * Describes one row of the adoption review: a requirement's name, its state, the evidence text and
 * what it is needed for. Display names give its labels. A new item starts Pending and blocks
 * production adoption until set otherwise.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalGgufManagedRuntimeAdoptionReviewItem
{
    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    [Display(Name = "State")]
    public LocalGgufManagedRuntimeAdoptionReviewState State { get; init; } = LocalGgufManagedRuntimeAdoptionReviewState.Pending;

    [Display(Name = "Evidence")]
    public string Evidence { get; init; } = string.Empty;

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = string.Empty;

    [Display(Name = "Blocks Production Adoption")]
    public bool BlocksProductionAdoption { get; init; } = true;
}
