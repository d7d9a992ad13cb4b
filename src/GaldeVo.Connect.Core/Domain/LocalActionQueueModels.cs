/*
 * Immutable records that describe a queued plan of local actions. A plan carries its version,
 * workspace label, queue mode, an operator-review flag, a creation time, its ordered actions and a
 * list of non-claim statements. Each action carries an identifier, a type, a reason and a loosely
 * typed parameter map.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalActionQueuePlan
{
    [Display(Name = "Plan Version")]
    public string PlanVersion { get; init; } = "1.1";

    [Display(Name = "Workspace Label")]
    public string WorkspaceLabel { get; init; } = "personal-local-workspace";

    [Display(Name = "Queue Mode")]
    public string QueueMode { get; init; } = "manual-file-inbox";

    [Display(Name = "Reviewed By Operator")]
    public bool ReviewedByOperator { get; init; }

    /// <summary>
    /// No default is given, so this stays DateTimeOffset.MinValue unless it is set at init.
    /// </summary>
    [Display(Name = "Created UTC")]
    public DateTimeOffset CreatedUtc { get; init; }

    [Display(Name = "Actions")]
    public IReadOnlyList<LocalActionQueueAction> Actions { get; init; } = [];

    [Display(Name = "Non Claims")]
    public IReadOnlyList<string> NonClaims { get; init; } = [];
}

public sealed record LocalActionQueueAction
{
    [Display(Name = "Action")]
    public string ActionId { get; init; } = string.Empty;

    [Display(Name = "Action Type")]
    public string ActionType { get; init; } = string.Empty;

    [Display(Name = "Reason")]
    public string Reason { get; init; } = string.Empty;

    /// <summary>
    /// Values are object?, so a parameter may be null; the default is a fresh empty Dictionary
    /// exposed only through the read-only interface.
    /// </summary>
    [Display(Name = "Parameters")]
    public IReadOnlyDictionary<string, object?> Parameters { get; init; } =
        new Dictionary<string, object?>();
}
