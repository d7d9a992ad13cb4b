using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Represents a manual comfort check item.
/// </summary>
public sealed record ComfortCheckItem
{
    /// <summary>
    /// The check ID.
    /// </summary>
    [Display(Name = "Check")]
    public string CheckId { get; init; } = string.Empty;

    /// <summary>
    /// The label to display to the user.
    /// </summary>
    [Display(Name = "Label")]
    public string Label { get; init; } = string.Empty;

    /// <summary>
    /// Whether the check is required.
    /// </summary>
    [Display(Name = "Is Required")]
    public bool IsRequired { get; init; } = true;

    /// <summary>
    /// Whether the user has checked this item.
    /// </summary>
    [Display(Name = "Is Checked")]
    public bool IsChecked { get; init; }

    /// <summary>
    /// Static copy describing the evidence/safety
    /// requirement supporting the check.
    /// </summary>
    [Display(Name = "Evidence Statement")]
    public string EvidenceStatement { get; init; } = string.Empty;
}
