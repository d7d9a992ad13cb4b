/*
 * Pairs a route with its expected status, source and notes. Route and Notes default to empty, so
 * an uninitialized instance names no route.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

public sealed record ReleaseEvidenceRouteStatus
{
    [Display(Name = "Route")]
    public string Route { get; init; } = string.Empty;

    [Display(Name = "Expected Status")]
    public string ExpectedStatus { get; init; } = "draft_local_only";

    [Display(Name = "Source")]
    public string Source { get; init; } = "local embedded release evidence constants";

    [Display(Name = "Notes")]
    public string Notes { get; init; } = string.Empty;
}
