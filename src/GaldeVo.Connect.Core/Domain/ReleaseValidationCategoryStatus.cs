/*
 * Holds the immutable status of one validation category along with its evidence summary. Status
 * starts as "Pending", and both flags start false.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

public sealed record ReleaseValidationCategoryStatus
{
    [Display(Name = "Category")]
    public string CategoryId { get; init; } = string.Empty;

    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    [Display(Name = "Status")]
    public string Status { get; init; } = "Pending";

    [Display(Name = "Evidence Summary")]
    public string EvidenceSummary { get; init; } = string.Empty;

    /// <summary>
    /// The two flags are independent, so nothing here stops a category that requires Windows from
    /// also being marked as locally proven.
    /// </summary>
    [Display(Name = "Requires Windows")]
    public bool RequiresWindows { get; init; }

    [Display(Name = "Is Locally Proven")]
    public bool IsLocallyProven { get; init; }
}
