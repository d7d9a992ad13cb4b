using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Deterministic result of selecting one proposal or no-op.
/// </summary>
public sealed class EvdavexDecision
{
    /// <summary>
    /// Stable decision identifier.
    /// </summary>
    [Display(Name = "Decision")]
    public string DecisionId { get; init; } = string.Empty;

    /// <summary>
    /// Selected action.
    /// </summary>
    [Display(Name = "Selected Action")]
    public GovernanceActionKind SelectedAction { get; init; } = GovernanceActionKind.NoOp;

    /// <summary>
    /// Selected proposal identifier, absent for no-op.
    /// </summary>
    [Display(Name = "Selected Proposal")]
    public string? SelectedProposalId { get; init; }

    /// <summary>
    /// All evaluated proposals in deterministic identifier order.
    /// </summary>
    [Display(Name = "Evaluations")]
    public IReadOnlyList<StructuralProposalEvaluation> Evaluations { get; init; } = Array.Empty<StructuralProposalEvaluation>();

    /// <summary>
    /// Resource transition for the selected action.
    /// </summary>
    [Display(Name = "Selected Transition")]
    public ResourceEconomyTransition SelectedTransition { get; init; } = new();

    /// <summary>
    /// Deterministic explanation.
    /// </summary>
    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;

    /// <summary>
    /// Exact no-op reason, when applicable.
    /// </summary>
    [Display(Name = "No Op Reason")]
    public NoOpReason NoOpReason { get; init; }

    /// <summary>
    /// Decision timestamp supplied by the caller.
    /// </summary>
    [Display(Name = "Created UTC")]
    public DateTimeOffset CreatedUtc { get; init; } = DateTimeOffset.UnixEpoch;
}
