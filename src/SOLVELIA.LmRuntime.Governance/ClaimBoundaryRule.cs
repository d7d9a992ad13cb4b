using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Represents one claim-boundary rule.
/// </summary>
public sealed class ClaimBoundaryRule
{
    /// <summary>
    /// Gets the stable rule identifier.
    /// </summary>
    [Display(Name = "Rule")]
    public string RuleId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the case-insensitive phrase pattern to screen for.
    /// </summary>
    [Display(Name = "Pattern")]
    public string Pattern { get; init; } = string.Empty;

    /// <summary>
    /// Gets the rule severity.
    /// </summary>
    [Display(Name = "Severity")]
    public ConstraintSeverity Severity { get; init; } = ConstraintSeverity.Block;

    /// <summary>
    /// Gets the deterministic no-op reason emitted when the rule is violated.
    /// </summary>
    [Display(Name = "No Op Reason")]
    public NoOpReason NoOpReason { get; init; } = NoOpReason.ClaimBoundaryViolation;

    /// <summary>
    /// Gets the safe replacement or rejection message.
    /// </summary>
    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;
}
