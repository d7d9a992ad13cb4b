/*
 * Defines immutable records for regression labels, fix-it plan steps and runner endpoints, each
 * property carrying a Display name for presentation; every string property starts as an empty
 * string rather than null.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HumanFixItRegressionLabel
{
    [Display(Name = "Label Key")]
    public string LabelKey { get; init; } = string.Empty;

    [Display(Name = "Title")]
    public string Title { get; init; } = string.Empty;

    [Display(Name = "Severity")]
    public string Severity { get; init; } = string.Empty;

    [Display(Name = "Explanation")]
    public string Explanation { get; init; } = string.Empty;
}

public sealed record HumanFixItPlanStep
{
    [Display(Name = "Step Title")]
    public string StepTitle { get; init; } = string.Empty;

    [Display(Name = "Reason")]
    public string Reason { get; init; } = string.Empty;

    [Display(Name = "Safe Next Action")]
    public string SafeNextAction { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to true, so a step created without setting this flag counts as advisory, while
    /// DispatchesDesktopCommands stays false unless set.
    /// </summary>
    [Display(Name = "Advisory Only")]
    public bool AdvisoryOnly { get; init; } = true;

    [Display(Name = "Dispatches Desktop Commands")]
    public bool DispatchesDesktopCommands { get; init; }
}

public sealed record HumanFixItRunnerEndpoint
{
    [Display(Name = "Method")]
    public string Method { get; init; } = string.Empty;

    [Display(Name = "Route")]
    public string Route { get; init; } = string.Empty;

    [Display(Name = "Purpose")]
    public string Purpose { get; init; } = string.Empty;

    /// <summary>
    /// Both flags on an endpoint default to false when an initializer leaves them out.
    /// </summary>
    [Display(Name = "Requires Session Token")]
    public bool RequiresSessionToken { get; init; }

    [Display(Name = "Dispatches Desktop Commands")]
    public bool DispatchesDesktopCommands { get; init; }
}
