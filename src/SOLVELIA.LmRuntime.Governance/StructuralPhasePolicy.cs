using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Deterministic thresholds for phase reasoning.
/// </summary>
public sealed class StructuralPhasePolicy
{
    /// <summary>
    /// Minimum samples required before a non-OBSERVE assessment is allowed.
    /// </summary>
    [Display(Name = "Minimum Sample Count")]
    public int MinimumSampleCount { get; init; } = 8;

    /// <summary>
    /// Minimum current loss that enables growth-phase analysis.
    /// </summary>
    [Display(Name = "High Loss Threshold")]
    public double HighLossThreshold { get; init; } = 0.4d;

    /// <summary>
    /// Maximum complexity that still enables growth-phase analysis.
    /// </summary>
    [Display(Name = "Low Complexity Threshold")]
    public double LowComplexityThreshold { get; init; } = 0.3d;

    /// <summary>
    /// Minimum loss improvement needed to classify growth.
    /// </summary>
    [Display(Name = "Growth Improvement Threshold")]
    public double GrowthImprovementThreshold { get; init; } = 0.02d;

    /// <summary>
    /// Maximum absolute loss delta accepted as stable.
    /// </summary>
    [Display(Name = "Stable Loss Delta")]
    public double StableLossDelta { get; init; } = 0.01d;

    /// <summary>
    /// Maximum absolute complexity delta accepted as stable.
    /// </summary>
    [Display(Name = "Stable Complexity Delta")]
    public double StableComplexityDelta { get; init; } = 0.01d;

    /// <summary>
    /// Maximum action rate accepted as stable.
    /// </summary>
    [Display(Name = "Stable Action Rate")]
    public double StableActionRate { get; init; } = 0.05d;

    /// <summary>
    /// Drift score that forces EXPLORE.
    /// </summary>
    [Display(Name = "Drift Threshold")]
    public double DriftThreshold { get; init; } = 0.2d;

    /// <summary>
    /// Positive complexity delta that selects CONSOLIDATE.
    /// </summary>
    [Display(Name = "Complexity Growth Threshold")]
    public double ComplexityGrowthThreshold { get; init; } = 0.05d;

    /// <summary>
    /// Maintenance pressure threshold that selects REDUCE.
    /// </summary>
    [Display(Name = "Maintenance Pressure Threshold")]
    public double MaintenancePressureThreshold { get; init; } = 0.7d;

    /// <summary>
    /// Review pressure threshold that selects CONSOLIDATE.
    /// </summary>
    [Display(Name = "Review Pressure Threshold")]
    public double ReviewPressureThreshold { get; init; } = 0.7d;
}
