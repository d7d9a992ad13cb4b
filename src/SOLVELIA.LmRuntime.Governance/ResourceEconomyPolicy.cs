using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Represents recursive resource-viability policy inputs.
/// </summary>
public sealed class ResourceEconomyPolicy
{
    /// <summary>
    /// Gets the initial resource balance.
    /// </summary>
    [Display(Name = "Initial Resource")]
    public double InitialResource { get; init; } = 100000.0;

    /// <summary>
    /// Gets the maximum resource capacity.
    /// </summary>
    [Display(Name = "Capacity")]
    public double Capacity { get; init; } = 100000.0;

    /// <summary>
    /// Gets the minimum allowed resource balance.
    /// </summary>
    [Display(Name = "Viability Floor")]
    public double ViabilityFloor { get; init; } = 1000.0;

    /// <summary>
    /// Gets the per-transition decay rate.
    /// </summary>
    [Display(Name = "Decay Rate")]
    public double DecayRate { get; init; } = 0.001;

    /// <summary>
    /// Gets the predictive-gain weight.
    /// </summary>
    [Display(Name = "Predictive Gain Weight")]
    public double PredictiveGainWeight { get; init; } = 1000.0;

    /// <summary>
    /// Gets the action-cost weight.
    /// </summary>
    [Display(Name = "Action Cost Weight")]
    public double ActionCostWeight { get; init; } = 1.0;

    /// <summary>
    /// Gets the maintenance-cost weight.
    /// </summary>
    [Display(Name = "Maintenance Cost Weight")]
    public double MaintenanceCostWeight { get; init; } = 1.0;

    /// <summary>
    /// Gets the energy-cost weight.
    /// </summary>
    [Display(Name = "Energy Cost Weight")]
    public double EnergyCostWeight { get; init; } = 1.0;

    /// <summary>
    /// Gets the memory-cost weight.
    /// </summary>
    [Display(Name = "Memory Cost Weight")]
    public double MemoryCostWeight { get; init; } = 1.0;

    /// <summary>
    /// Gets the review-cost weight.
    /// </summary>
    [Display(Name = "Review Cost Weight")]
    public double ReviewCostWeight { get; init; } = 1.0;

    /// <summary>
    /// Gets the configured uncertainty reserve.
    /// </summary>
    [Display(Name = "Uncertainty Reserve")]
    public double UncertaintyReserve { get; init; } = 1000.0;

    /// <summary>
    /// Gets the configured uncertainty reserve ratio.
    /// </summary>
    [Display(Name = "Uncertainty Reserve Ratio")]
    public double UncertaintyReserveRatio { get; init; } = 0.05;

    /// <summary>
    /// Gets the minimum net value required for a beneficial transition.
    /// </summary>
    [Display(Name = "Minimum Net Gain")]
    public double MinimumNetGain { get; init; }
}
