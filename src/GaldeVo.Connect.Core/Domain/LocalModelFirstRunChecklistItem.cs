/*
 * Holds one first-run checklist row as three strings that default to empty and carry Display
 * names; FormatFirstRun reads only RequiredFor.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

public sealed record LocalModelFirstRunChecklistItem
{
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = string.Empty;

    [Display(Name = "Action")]
    public string Action { get; init; } = string.Empty;

    [Display(Name = "Evidence")]
    public string Evidence { get; init; } = string.Empty;
}
