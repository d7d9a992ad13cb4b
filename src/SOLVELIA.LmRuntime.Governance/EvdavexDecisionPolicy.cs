using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Deterministic policy for descent and no-op dominance.
/// </summary>
public sealed class EvdavexDecisionPolicy
{
    /// <summary>
    /// Expected-gain advantage that no-op must exceed.
    /// </summary>
    [Display(Name = "No Op Advantage")]
    public double NoOpAdvantage { get; init; }

    /// <summary>
    /// Maximum proposals considered.
    /// </summary>
    [Display(Name = "Maximum Proposals")]
    public int MaximumProposals { get; init; } = 64;

    /// <summary>
    /// Highest accepted proposal uncertainty.
    /// </summary>
    [Display(Name = "Maximum Uncertainty")]
    public double MaximumUncertainty { get; init; } = 0.5d;

    /// <summary>
    /// Minimum evidence references required.
    /// </summary>
    [Display(Name = "Minimum Evidence Count")]
    public int MinimumEvidenceCount { get; init; } = 1;

    /// <summary>
    /// Penalty weight for complexity increase.
    /// </summary>
    [Display(Name = "Complexity Weight")]
    public double ComplexityWeight { get; init; } = 1d;

    /// <summary>
    /// Penalty weight for uncertainty.
    /// </summary>
    [Display(Name = "Uncertainty Weight")]
    public double UncertaintyWeight { get; init; } = 1000d;

    /// <summary>
    /// Excludes irreversible proposals from automatic application.
    /// </summary>
    [Display(Name = "Require Reversible Automatic Action")]
    public bool RequireReversibleAutomaticAction { get; init; } = true;

    /// <summary>
    /// Excludes proposals requiring human review from automatic application.
    /// </summary>
    [Display(Name = "Defer Human Review Proposals")]
    public bool DeferHumanReviewProposals { get; init; } = true;
}
