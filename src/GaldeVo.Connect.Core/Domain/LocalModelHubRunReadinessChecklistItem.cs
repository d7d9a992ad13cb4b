using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// One row of the local run readiness checklist, built from one gate by CreateChecklistItem.
/// </summary>
public sealed record LocalModelHubRunReadinessChecklistItem
{
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = string.Empty;

    [Display(Name = "Ready")]
    public bool Ready { get; init; }

    [Display(Name = "Status")]
    public string Status { get; init; } = string.Empty;

    [Display(Name = "Action")]
    public string Action { get; init; } = string.Empty;

    [Display(Name = "Evidence")]
    public string Evidence { get; init; } = string.Empty;
}
