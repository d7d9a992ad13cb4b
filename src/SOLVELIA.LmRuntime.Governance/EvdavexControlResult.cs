using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Complete deterministic control cycle result.
/// </summary>
public sealed class EvdavexControlResult
{
    /// <summary>
    /// Lifecycle claim decision including rule evaluation.
    /// </summary>
    [Display(Name = "Claim Decision")]
    public ClaimTransitionDecision ClaimDecision { get; init; } = null!;

    /// <summary>
    /// Proposal selection.
    /// </summary>
    [Display(Name = "Decision")]
    public EvdavexDecision Decision { get; init; } = new();

    /// <summary>
    /// Phase reasoning result.
    /// </summary>
    [Display(Name = "Phase Assessment")]
    public StructuralPhaseAssessment PhaseAssessment { get; init; } = new();

    /// <summary>
    /// Constraint closure report.
    /// </summary>
    [Display(Name = "Constraint Closure")]
    public ConstraintClosureReport ConstraintClosure { get; init; } = new();

    /// <summary>
    /// Trace entry for the selected or no-op cycle.
    /// </summary>
    [Display(Name = "Trace Entry")]
    public EvdavexTraceEntry TraceEntry { get; init; } = new();
}
