using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Deterministic evaluation of one proposal.
/// </summary>
public sealed class StructuralProposalEvaluation
{
    /// <summary>
    /// Evaluated proposal.
    /// </summary>
    [Display(Name = "Proposal")]
    public StructuralProposal Proposal { get; init; } = new();

    /// <summary>
    /// Exact modeled viability effect and feasibility.
    /// </summary>
    [Display(Name = "Resource Transition")]
    public ResourceEconomyTransition ResourceTransition { get; init; } = new();

    /// <summary>
    /// Objective score; higher values dominate deterministically.
    /// </summary>
    [Display(Name = "Objective")]
    public double Objective { get; init; }

    /// <summary>
    /// Whether the proposal satisfies all model constraints.
    /// </summary>
    [Display(Name = "Feasible")]
    public bool Feasible { get; init; }

    /// <summary>
    /// Deterministic message.
    /// </summary>
    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;

    /// <summary>
    /// Exact reason when the proposal is infeasible or non-dominant.
    /// </summary>
    [Display(Name = "No Op Reason")]
    public NoOpReason NoOpReason { get; init; }
}
