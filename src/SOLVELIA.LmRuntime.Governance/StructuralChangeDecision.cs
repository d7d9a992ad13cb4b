using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Canonical runtime decision that selected and applied at most one typed structural action.
/// </summary>
public sealed class StructuralChangeDecision
{
    /// <summary>
    /// Typed status of the decision.
    /// </summary>
    [Display(Name = "Status")]
    public StructuralChangeDecisionStatus Status { get; init; } = StructuralChangeDecisionStatus.NoOpSelected;

    /// <summary>
    /// Selected typed runtime action.
    /// </summary>
    [Display(Name = "Action")]
    public GovernanceActionKind Action { get; init; } = GovernanceActionKind.NoOp;

    /// <summary>
    /// No-op reason when no structural commit is produced.
    /// </summary>
    [Display(Name = "No Op Reason")]
    public NoOpReason NoOpReason { get; init; }

    /// <summary>
    /// Human-readable deterministic explanation without prompt or secret content.
    /// </summary>
    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;

    /// <summary>
    /// Runtime budget decision for the operation, when evaluated.
    /// </summary>
    [Display(Name = "Budget Decision")]
    public RuntimeBudgetDecision BudgetDecision { get; init; } = null!;

    /// <summary>
    /// Runtime review-gate decision for the operation, when evaluated.
    /// </summary>
    [Display(Name = "Review Gate Decision")]
    public ReviewGateDecision ReviewGateDecision { get; init; } = null!;

    /// <summary>
    /// Typed governance receipt, when a governed action was applied or blocked.
    /// </summary>
    [Display(Name = "Governance Receipt")]
    public GovernanceDecisionReceipt GovernanceReceipt { get; init; }

    /// <summary>
    /// Quarantine record from the real action path, when a lifecycle claim is quarantined.
    /// </summary>
    [Display(Name = "Quarantine Record")]
    public QuarantineRecord QuarantineRecord { get; init; }

    /// <summary>
    /// UTC time at which the typed runtime decision was produced.
    /// </summary>
    [Display(Name = "Created Utc")]
    public DateTimeOffset CreatedUtc { get; init; } = DateTimeOffset.UtcNow;
}
