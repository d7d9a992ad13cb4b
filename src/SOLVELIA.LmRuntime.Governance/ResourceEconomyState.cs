using System;
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Represents deterministic resource state after a transition.
/// </summary>
public sealed class ResourceEconomyState
{
    /// <summary>
    /// Gets the current recursive cycle index.
    /// </summary>
    [Display(Name = "Cycle")]
    public long Cycle { get; init; }

    /// <summary>
    /// Gets the current resource balance.
    /// </summary>
    [Display(Name = "Current Resource")]
    public double CurrentResource { get; init; } = 100000.0;

    /// <summary>
    /// Gets the configured resource capacity.
    /// </summary>
    [Display(Name = "Capacity")]
    public double Capacity { get; init; } = 100000.0;

    /// <summary>
    /// Gets the configured viability floor.
    /// </summary>
    [Display(Name = "Viability Floor")]
    public double ViabilityFloor { get; init; } = 1000.0;

    /// <summary>
    /// Gets cumulative predictive gain.
    /// </summary>
    [Display(Name = "Cumulative Predictive Gain")]
    public double CumulativePredictiveGain { get; init; }

    /// <summary>
    /// Gets cumulative decay.
    /// </summary>
    [Display(Name = "Cumulative Decay")]
    public double CumulativeDecay { get; init; }

    /// <summary>
    /// Gets cumulative action cost.
    /// </summary>
    [Display(Name = "Cumulative Action Cost")]
    public double CumulativeActionCost { get; init; }

    /// <summary>
    /// Gets cumulative maintenance cost.
    /// </summary>
    [Display(Name = "Cumulative Maintenance Cost")]
    public double CumulativeMaintenanceCost { get; init; }

    /// <summary>
    /// Gets cumulative energy cost.
    /// </summary>
    [Display(Name = "Cumulative Energy Cost")]
    public double CumulativeEnergyCost { get; init; }

    /// <summary>
    /// Gets cumulative memory cost.
    /// </summary>
    [Display(Name = "Cumulative Memory Cost")]
    public double CumulativeMemoryCost { get; init; }

    /// <summary>
    /// Gets cumulative review cost.
    /// </summary>
    [Display(Name = "Cumulative Review Cost")]
    public double CumulativeReviewCost { get; init; }

    /// <summary>
    /// Gets cumulative uncertainty reserve.
    /// </summary>
    [Display(Name = "Cumulative Uncertainty Reserve")]
    public double CumulativeUncertaintyReserve { get; init; }

    /// <summary>
    /// Gets observation count.
    /// </summary>
    [Display(Name = "Observation Count")]
    public long ObservationCount { get; init; }

    /// <summary>
    /// Gets structural reservation count.
    /// </summary>
    [Display(Name = "Structural Reservation Count")]
    public long StructuralReservationCount { get; init; }

    /// <summary>
    /// Gets the UTC transition timestamp.
    /// </summary>
    [Display(Name = "Updated Utc")]
    public DateTimeOffset UpdatedUtc { get; init; } = DateTimeOffset.UnixEpoch;

    /// <summary>
    /// Gets the viability margin.
    /// </summary>
    [Display(Name = "Viability Margin")]
    public double ViabilityMargin => CurrentResource - ViabilityFloor;
}
