/*
 * Plain immutable records describe a desktop-control plan: the kinds of action a plan may hold,
 * each proposed step, the plan that groups those steps, and the result of checking a plan. Each
 * property carries a DataAnnotations Display name as its readable label. List properties default
 * to empty arrays, so they are not null unless an initializer sets them to null.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Describes an action type that may appear in a control plan.
/// </summary>
public sealed record ChatControlAllowedAction
{
    [Display(Name = "Action Type")]
    public string ActionType { get; init; } = string.Empty;

    [Display(Name = "Description")]
    public string Description { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to true, so an allowed action needs operator approval unless the initializer sets
    /// it to false.
    /// </summary>
    [Display(Name = "Requires Local Operator Approval")]
    public bool RequiresLocalOperatorApproval { get; init; } = true;

    /// <summary>
    /// Defaults to 25 when the initializer leaves it unset.
    /// </summary>
    [Display(Name = "Maximum Count Per Plan")]
    public int MaximumCountPerPlan { get; init; } = 25;
}

/// <summary>
/// One proposed desktop-control step.
/// </summary>
public sealed record ChatControlAction
{
    [Display(Name = "Action")]
    public string ActionId { get; init; } = string.Empty;

    [Display(Name = "Action Type")]
    public string ActionType { get; init; } = string.Empty;

    [Display(Name = "Target")]
    public string? Target { get; init; }

    [Display(Name = "Text")]
    public string? Text { get; init; }

    [Display(Name = "Hotkey")]
    public string? Hotkey { get; init; }

    /// <summary>
    /// The coordinates, like Target, Text, Hotkey and Seconds, are nullable, so a step can leave
    /// out any field its type does not use.
    /// </summary>
    [Display(Name = "X")]
    public int? X { get; init; }

    [Display(Name = "Y")]
    public int? Y { get; init; }

    [Display(Name = "Seconds")]
    public double? Seconds { get; init; }

    [Display(Name = "Reason")]
    public string Reason { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to false, so a step starts out unapproved.
    /// </summary>
    [Display(Name = "Approved By Operator")]
    public bool ApprovedByOperator { get; init; }
}

/// <summary>
/// Groups the ordered steps with plan-level settings, and the defaults fill in version "1.0" and a
/// per-action review mode.
/// </summary>
public sealed record ChatControlActionPlan
{
    [Display(Name = "Plan Version")]
    public string PlanVersion { get; init; } = "1.0";

    [Display(Name = "Workspace Label")]
    public string WorkspaceLabel { get; init; } = "personal-local-workspace";

    [Display(Name = "Approval Mode")]
    public string ApprovalMode { get; init; } = "review-each-action";

    [Display(Name = "Approved By Operator")]
    public bool ApprovedByOperator { get; init; }

    /// <summary>
    /// If left unset, this holds default(DateTimeOffset), the minimum value, rather than the time
    /// of creation.
    /// </summary>
    [Display(Name = "Created UTC")]
    public DateTimeOffset CreatedUtc { get; init; }

    [Display(Name = "Actions")]
    public IReadOnlyList<ChatControlAction> Actions { get; init; } = Array.Empty<ChatControlAction>();

    [Display(Name = "Non Claims")]
    public IReadOnlyList<string> NonClaims { get; init; } = Array.Empty<string>();
}

/// <summary>
/// Valid defaults to false, so a result counts as invalid unless it is built with Valid set to
/// true.
/// </summary>
public sealed record ChatControlPlanValidationResult
{
    [Display(Name = "Valid")]
    public bool Valid { get; init; }

    [Display(Name = "Errors")]
    public IReadOnlyList<string> Errors { get; init; } = Array.Empty<string>();

    [Display(Name = "Warnings")]
    public IReadOnlyList<string> Warnings { get; init; } = Array.Empty<string>();

    [Display(Name = "Allowed Actions")]
    public IReadOnlyList<ChatControlAllowedAction> AllowedActions { get; init; } = Array.Empty<ChatControlAllowedAction>();

    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "External Network Required")]
    public bool ExternalNetworkRequired { get; init; } = false;

    [Display(Name = "Arbitrary Command Execution Allowed")]
    public bool ArbitraryCommandExecutionAllowed { get; init; } = false;

    [Display(Name = "Redaction Hits")]
    public IReadOnlyList<string> RedactionHits { get; init; } = Array.Empty<string>();
}
