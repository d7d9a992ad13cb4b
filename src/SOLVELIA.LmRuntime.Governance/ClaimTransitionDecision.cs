using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Represents an admissibility decision for a requested claim transition.
/// </summary>
public sealed class ClaimTransitionDecision
{
    /// <summary>
    /// Gets a value indicating whether the requested transition is allowed.
    /// </summary>
    [Display(Name = "Allowed")]
    public bool Allowed { get; init; }

    /// <summary>
    /// Gets the status that should be applied after evaluation.
    /// </summary>
    [Display(Name = "Effective Status")]
    public ClaimLifecycleStatus EffectiveStatus { get; init; }

    /// <summary>
    /// Gets the no-op reason when the transition is blocked.
    /// </summary>
    [Display(Name = "No Op Reason")]
    public NoOpReason NoOpReason { get; init; }

    /// <summary>
    /// Gets the affected claim identifier.
    /// </summary>
    [Display(Name = "Claim")]
    public string ClaimId { get; init; } = string.Empty;

    /// <summary>
    /// Gets deterministic decision text.
    /// </summary>
    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;
}
