using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Runtime control cycle combining lifecycle transition, proposal evaluation, and phase reasoning.
/// </summary>
public sealed class EvdavexControlRequest
{
    /// <summary>
    /// Caller-supplied stable cycle identifier.
    /// </summary>
    [Display(Name = "Cycle")]
    public string CycleId { get; init; } = string.Empty;

    /// <summary>
    /// Claim transition request.
    /// </summary>
    [Display(Name = "Claim Transition")]
    public ClaimTransitionRequest ClaimTransition { get; init; }

    /// <summary>
    /// Candidate proposals for deterministic descent selection.
    /// </summary>
    [Display(Name = "Proposals")]
    public IReadOnlyList<StructuralProposal> Proposals { get; init; } = Array.Empty<StructuralProposal>();

    /// <summary>
    /// Current resource state.
    /// </summary>
    [Display(Name = "Resource State")]
    public ResourceEconomyState ResourceState { get; init; } = new();

    /// <summary>
    /// Resource accounting policy.
    /// </summary>
    [Display(Name = "Resource Policy")]
    public ResourceEconomyPolicy ResourcePolicy { get; init; } = new();

    /// <summary>
    /// Proposal selection policy.
    /// </summary>
    [Display(Name = "Decision Policy")]
    public EvdavexDecisionPolicy DecisionPolicy { get; init; } = new();

    /// <summary>
    /// Rule registry snapshot for closure checks.
    /// </summary>
    [Display(Name = "Constraint Registry")]
    public ConstraintRegistrySnapshot ConstraintRegistry { get; init; } = new();

    /// <summary>
    /// Observation window for phase reasoning.
    /// </summary>
    [Display(Name = "Observation Window")]
    public StructuralObservationWindow ObservationWindow { get; init; } = new();

    /// <summary>
    /// Phase reasoning policy.
    /// </summary>
    [Display(Name = "Phase Policy")]
    public StructuralPhasePolicy PhasePolicy { get; init; } = new();

    /// <summary>
    /// Fixed cycle timestamp.
    /// </summary>
    [Display(Name = "Created Utc")]
    public DateTimeOffset CreatedUtc { get; init; } = DateTimeOffset.UnixEpoch;

    /// <summary>
    /// Bounded governance metadata.
    /// </summary>
    [Display(Name = "Metadata")]
    public IReadOnlyDictionary<string, string> Metadata { get; init; } = new Dictionary<string, string>();
}
