using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Deterministic phase assessment responsible for no-op dominance.
/// </summary>
public sealed class StructuralPhaseAssessment
{
    /// <summary>
    /// Selected structural phase.
    /// </summary>
    [Display(Name = "Phase")]
    public StructuralPhase Phase { get; init; }

    /// <summary>
    /// Confidence score in the inclusive range from zero to one.
    /// </summary>
    [Display(Name = "Confidence")]
    public double Confidence { get; init; }

    /// <summary>
    /// Human-readable deterministic message without prompt or secret content.
    /// </summary>
    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;

    /// <summary>
    /// Signed predictive-loss delta used by the assessment.
    /// </summary>
    [Display(Name = "Loss Delta")]
    public double LossDelta { get; init; }

    /// <summary>
    /// Signed complexity delta used by the assessment.
    /// </summary>
    [Display(Name = "Complexity Delta")]
    public double ComplexityDelta { get; init; }
}
