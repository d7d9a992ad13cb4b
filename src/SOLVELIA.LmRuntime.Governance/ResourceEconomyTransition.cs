using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Records the exact order-preserving state transition produced by one resource command.
/// </summary>
public sealed class ResourceEconomyTransition
{
    /// <summary>
    /// Deterministic transition correlation identifier.
    /// </summary>
    [Display(Name = "Correlation")]
    public string CorrelationId { get; init; } = string.Empty;

    /// <summary>
    /// State before the command was applied.
    /// </summary>
    [Display(Name = "Previous State")]
    public ResourceEconomyState PreviousState { get; init; } = new();

    /// <summary>
    /// State after the command was applied or preserved.
    /// </summary>
    [Display(Name = "Next State")]
    public ResourceEconomyState NextState { get; init; } = new();

    /// <summary>
    /// Weighted value added by the proposed action or reward.
    /// </summary>
    [Display(Name = "Weighted Gain")]
    public double WeightedGain { get; init; }

    /// <summary>
    /// Decay removed before the proposed action was evaluated.
    /// </summary>
    [Display(Name = "Decay Cost")]
    public double DecayCost { get; init; }

    /// <summary>
    /// Reserve excluded from ordinary action consumption.
    /// </summary>
    [Display(Name = "Protected Reserve")]
    public double ProtectedReserve { get; init; }

    /// <summary>
    /// Applicable viability floor after class and caller risk adjustment.
    /// </summary>
    [Display(Name = "Effective Viability Floor")]
    public double EffectiveViabilityFloor { get; init; }

    /// <summary>
    /// Weighted direct action cost.
    /// </summary>
    [Display(Name = "Weighted Action Cost")]
    public double WeightedActionCost { get; init; }

    /// <summary>
    /// Weighted sustained maintenance cost.
    /// </summary>
    [Display(Name = "Weighted Maintenance Cost")]
    public double WeightedMaintenanceCost { get; init; }

    /// <summary>
    /// Weighted compute energy cost.
    /// </summary>
    [Display(Name = "Weighted Energy Cost")]
    public double WeightedEnergyCost { get; init; }

    /// <summary>
    /// Weighted memory or storage cost.
    /// </summary>
    [Display(Name = "Weighted Memory Cost")]
    public double WeightedMemoryCost { get; init; }

    /// <summary>
    /// Weighted human or governance review cost.
    /// </summary>
    [Display(Name = "Weighted Review Cost")]
    public double WeightedReviewCost { get; init; }

    /// <summary>
    /// Weighted uncertainty charge.
    /// </summary>
    [Display(Name = "Weighted Uncertainty Cost")]
    public double WeightedUncertaintyCost { get; init; }

    /// <summary>
    /// Sum of all weighted costs.
    /// </summary>
    [Display(Name = "Weighted Cost")]
    public double WeightedCost { get; init; }

    /// <summary>
    /// Net change evaluated before command application.
    /// </summary>
    [Display(Name = "Net Change")]
    public double NetChange { get; init; }

    /// <summary>
    /// True when the projected remaining resource is at or above the active floor.
    /// </summary>
    [Display(Name = "Viable")]
    public bool Viable { get; init; }

    /// <summary>
    /// No-op reason used only when no economic change is applied.
    /// </summary>
    [Display(Name = "No Op Reason")]
    public NoOpReason NoOpReason { get; init; }

    /// <summary>
    /// Evidence references supporting the economic proposal.
    /// </summary>
    [Display(Name = "Evidence References")]
    public IReadOnlyList<EvidenceReference> EvidenceReferences { get; init; } = Array.Empty<EvidenceReference>();

    /// <summary>
    /// Deterministic human-readable explanation.
    /// </summary>
    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;

    /// <summary>
    /// UTC creation timestamp supplied by the caller.
    /// </summary>
    [Display(Name = "Created Utc")]
    public DateTimeOffset CreatedUtc { get; init; }
}
