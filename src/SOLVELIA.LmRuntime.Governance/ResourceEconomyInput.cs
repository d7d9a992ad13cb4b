using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Represents one resource-transition input before recursive viability validation.
/// </summary>
public sealed class ResourceEconomyInput
{
    /// <summary>
    /// Gets the predictive-gain increment.
    /// </summary>
    [Display(Name = "Predictive Gain")]
    public double PredictiveGain { get; init; }

    /// <summary>
    /// Gets the action cost.
    /// </summary>
    [Display(Name = "Action Cost")]
    public double ActionCost { get; init; }

    /// <summary>
    /// Gets the maintenance cost.
    /// </summary>
    [Display(Name = "Maintenance Cost")]
    public double MaintenanceCost { get; init; }

    /// <summary>
    /// Gets the energy cost.
    /// </summary>
    [Display(Name = "Energy Cost")]
    public double EnergyCost { get; init; }

    /// <summary>
    /// Gets the memory cost.
    /// </summary>
    [Display(Name = "Memory Cost")]
    public double MemoryCost { get; init; }

    /// <summary>
    /// Gets the review cost.
    /// </summary>
    [Display(Name = "Review Cost")]
    public double ReviewCost { get; init; }

    /// <summary>
    /// Gets the uncertainty cost.
    /// </summary>
    [Display(Name = "Uncertainty Cost")]
    public double UncertaintyCost { get; init; }

    /// <summary>
    /// Gets a normalized uncertainty score in [0, 1].
    /// </summary>
    [Display(Name = "Uncertainty Score")]
    public double UncertaintyScore { get; init; }

    /// <summary>
    /// Gets whether the transition increments observation count.
    /// </summary>
    [Display(Name = "Count As Observation")]
    public bool CountAsObservation { get; init; }

    /// <summary>
    /// Gets whether the transition increments structural reservation count.
    /// </summary>
    [Display(Name = "Count As Structural Reservation")]
    public bool CountAsStructuralReservation { get; init; }

    /// <summary>
    /// Gets optional correlation metadata.
    /// </summary>
    [Display(Name = "Correlation")]
    public string CorrelationId { get; init; } = string.Empty;

    /// <summary>
    /// Gets evidence references associated with the transition.
    /// </summary>
    [Display(Name = "Evidence References")]
    public IReadOnlyList<EvidenceReference> EvidenceReferences { get; init; } = [];

    /// <summary>
    /// Gets the transition UTC timestamp.
    /// </summary>
    [Display(Name = "Transition Utc")]
    public DateTimeOffset TransitionUtc { get; init; } = DateTimeOffset.UnixEpoch;
}
