using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Represents a directed canon relationship inside a constraint registry.
/// </summary>
public sealed class ConstraintEdge
{
    /// <summary>
    /// Gets the source node identifier.
    /// </summary>
    [Display(Name = "Source Node")]
    public string SourceNodeId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the target node identifier.
    /// </summary>
    [Display(Name = "Target Node")]
    public string TargetNodeId { get; init; } = string.Empty;

    /// <summary>
    /// Gets relation label.
    /// </summary>
    [Display(Name = "Relationship")]
    public string Relationship { get; init; } = string.Empty;

    /// <summary>
    /// Gets relation strength in [0, 1].
    /// </summary>
    [Display(Name = "Strength")]
    public double Strength { get; init; } = 1.0;
}
