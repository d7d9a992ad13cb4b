using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Deterministic observation summary used by phase reasoning.
/// </summary>
public sealed class StructuralObservationWindow
{
    /// <summary>
    /// Number of samples represented by the aggregate. Zero forces OBSERVE.
    /// </summary>
    [Display(Name = "Sample Count")]
    public int SampleCount { get; init; }

    /// <summary>
    /// Current predictive loss in the bounded 0.0 to 1.0 range.
    /// </summary>
    [Display(Name = "Current Loss")]
    public double CurrentLoss { get; init; }

    /// <summary>
    /// Previous predictive loss in the bounded 0.0 to 1.0 range.
    /// </summary>
    [Display(Name = "Previous Loss")]
    public double PreviousLoss { get; init; }

    /// <summary>
    /// Current structural complexity in the bounded 0.0 to 1.0 range.
    /// </summary>
    [Display(Name = "Current Complexity")]
    public double CurrentComplexity { get; init; }

    /// <summary>
    /// Previous structural complexity in the bounded 0.0 to 1.0 range.
    /// </summary>
    [Display(Name = "Previous Complexity")]
    public double PreviousComplexity { get; init; }

    /// <summary>
    /// Non-no-op action frequency in the bounded 0.0 to 1.0 range.
    /// </summary>
    [Display(Name = "Action Rate")]
    public double ActionRate { get; init; }

    /// <summary>
    /// Drift score in the bounded 0.0 to 1.0 range.
    /// </summary>
    [Display(Name = "Drift Score")]
    public double DriftScore { get; init; }

    /// <summary>
    /// Signed viability margin; negative values force PROTECT.
    /// </summary>
    [Display(Name = "Viability Margin")]
    public double ViabilityMargin { get; init; }

    /// <summary>
    /// Maintenance pressure in the bounded 0.0 to 1.0 range.
    /// </summary>
    [Display(Name = "Maintenance Pressure")]
    public double MaintenancePressure { get; init; }

    /// <summary>
    /// Human review pressure in the bounded 0.0 to 1.0 range.
    /// </summary>
    [Display(Name = "Review Pressure")]
    public double ReviewPressure { get; init; }
}
