using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Represents one deterministic constraint admission rule.
/// </summary>
public sealed class ConstraintRule
{
    /// <summary>
    /// Gets the stable rule identifier.
    /// </summary>
    [Display(Name = "Rule")]
    public string RuleId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the evaluated constraint scope.
    /// </summary>
    [Display(Name = "Scope")]
    public ConstraintScope Scope { get; init; }

    /// <summary>
    /// Gets the case-insensitive phrase pattern.
    /// </summary>
    [Display(Name = "Pattern")]
    public string Pattern { get; init; } = string.Empty;

    /// <summary>
    /// Gets the rule severity.
    /// </summary>
    [Display(Name = "Severity")]
    public ConstraintSeverity Severity { get; init; } = ConstraintSeverity.Block;

    /// <summary>
    /// Gets the deterministic message returned when the rule matches.
    /// </summary>
    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;
}
