/*
 * Immutable record for one review boundary: its id, description, active flag and evidence note;
 * unset strings read as empty rather than null, and IsActive defaults to false.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record RealDesktopFeatureReviewBoundaryItem
{
    [Display(Name = "Boundary")]
    public string BoundaryId { get; init; } = string.Empty;

    [Display(Name = "Description")]
    public string Description { get; init; } = string.Empty;

    [Display(Name = "Is Active")]
    public bool IsActive { get; init; }

    [Display(Name = "Evidence Note")]
    public string EvidenceNote { get; init; } = string.Empty;
}
