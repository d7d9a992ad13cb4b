using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Contractual result of deterministic runtime budget accounting.
/// </summary>
public sealed class RuntimeBudgetDecision
{
    /// <summary>
    /// Deterministic status selected by the budget gate.
    /// </summary>
    [Display(Name = "Status")]
    public BudgetDecisionStatus Status { get; init; }

    /// <summary>
    /// Runtime action being governed.
    /// </summary>
    [Display(Name = "Action")]
    public GovernanceActionKind Action { get; init; }

    /// <summary>
    /// True only when <see cref="Status"/> is <see cref="BudgetDecisionStatus.Approved"/>.
    /// </summary>
    [Display(Name = "Approved")]
    public bool Approved => Status == BudgetDecisionStatus.Approved;

    /// <summary>
    /// No-op reason used when the operation is not approved.
    /// </summary>
    [Display(Name = "No Op Reason")]
    public NoOpReason NoOpReason { get; init; }

    /// <summary>
    /// Additive resource consumption calculated for the requested operation.
    /// </summary>
    [Display(Name = "Action Cost")]
    public double ActionCost { get; init; }

    /// <summary>
    /// Configured total available resource.
    /// </summary>
    [Display(Name = "Available Resource")]
    public double AvailableResource { get; init; }

    /// <summary>
    /// Configured minimum projected remaining resource.
    /// </summary>
    [Display(Name = "Viability Floor")]
    public double ViabilityFloor { get; init; }

    /// <summary>
    /// Human-readable deterministic explanation without prompt or secret content.
    /// </summary>
    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;

    /// <summary>
    /// UTC time at which the decision was evaluated.
    /// </summary>
    [Display(Name = "Created Utc")]
    public DateTimeOffset CreatedUtc { get; init; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Evidence references supporting the decision record.
    /// </summary>
    [Display(Name = "Evidence References")]
    public IReadOnlyList<EvidenceReference> EvidenceReferences { get; init; } = Array.Empty<EvidenceReference>();
}
