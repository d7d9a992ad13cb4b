using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Represents a persistent constraint, requirement, or canon node.
/// </summary>
public sealed class ConstraintNode
{
    /// <summary>
    /// Gets the stable node identifier.
    /// </summary>
    [Display(Name = "Node")]
    public string NodeId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the node kind.
    /// </summary>
    [Display(Name = "Kind")]
    public ConstraintNodeKind Kind { get; init; }

    /// <summary>
    /// Gets the node closure status.
    /// </summary>
    [Display(Name = "Status")]
    public ConstraintNodeStatus Status { get; init; }

    /// <summary>
    /// Gets maintenance burden in [0, 1], where higher values mean higher cost.
    /// </summary>
    [Display(Name = "Maintenance Burden")]
    public double MaintenanceBurden { get; init; }

    /// <summary>
    /// Gets evidence strength in [0, 1], where higher values are stronger.
    /// </summary>
    [Display(Name = "Evidence Strength")]
    public double EvidenceStrength { get; init; }

    /// <summary>
    /// Gets optional deterministic metadata attached to the node.
    /// </summary>
    [Display(Name = "Metadata")]
    public IReadOnlyDictionary<string, string> Metadata { get; init; } = new Dictionary<string, string>();
}
