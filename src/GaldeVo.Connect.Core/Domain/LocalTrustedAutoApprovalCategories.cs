/*
 * Immutable records describing categories of locally trusted software and the apps within them, as
 * labelled metadata only. An app names its category through a CategoryId string, and nothing here
 * checks that a category with that ID exists. Every string defaults to empty and every flag
 * defaults to false.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalTrustedAutoApprovalCategory
{
    [Display(Name = "Category ID")]
    public string CategoryId { get; init; } = string.Empty;

    [Display(Name = "Name")]
    public string Name { get; init; } = string.Empty;

    [Display(Name = "Risk Level")]
    public string RiskLevel { get; init; } = string.Empty;

    [Display(Name = "Risk Warning")]
    public string RiskWarning { get; init; } = string.Empty;

    [Display(Name = "Suggested Posture")]
    public string SuggestedPosture { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to false, so a category counts as suggested only when this is set explicitly.
    /// </summary>
    [Display(Name = "Suggested For Non-Sensitive Machine")]
    public bool SuggestedForNonSensitiveMachine { get; init; }
}

/// <summary>
/// An app carries its own RiskLevel and RiskWarning fields, so its values can differ from those of
/// the category it names.
/// </summary>
public sealed record LocalTrustedAutoApprovalApp
{
    [Display(Name = "App ID")]
    public string AppId { get; init; } = string.Empty;

    [Display(Name = "Name")]
    public string Name { get; init; } = string.Empty;

    [Display(Name = "Process Name")]
    public string ProcessName { get; init; } = string.Empty;

    [Display(Name = "Category ID")]
    public string CategoryId { get; init; } = string.Empty;

    [Display(Name = "Risk Level")]
    public string RiskLevel { get; init; } = string.Empty;

    [Display(Name = "Risk Warning")]
    public string RiskWarning { get; init; } = string.Empty;

    [Display(Name = "Suggested For Non-Sensitive Machine")]
    public bool SuggestedForNonSensitiveMachine { get; init; }
}
