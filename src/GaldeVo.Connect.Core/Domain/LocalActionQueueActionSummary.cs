/*
 * Immutable record that summarizes one queued action by identifier, type and whether a reason was
 * given, with a display name on each property.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalActionQueueActionSummary
{
    [Display(Name = "Action")]
    public string ActionId { get; init; } = string.Empty;

    [Display(Name = "Action Type")]
    public string ActionType { get; init; } = string.Empty;

    [Display(Name = "Reason Present")]
    public bool ReasonPresent { get; init; }
}
