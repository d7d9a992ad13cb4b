using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Represents a deterministic report over closed and open constraint structures.
/// </summary>
public sealed class ConstraintClosureReport
{
    /// <summary>
    /// Gets the registry identifier.
    /// </summary>
    [Display(Name = "Registry")]
    public string RegistryId { get; init; } = string.Empty;

    /// <summary>
    /// Gets a value indicating whether no open nodes were found.
    /// </summary>
    [Display(Name = "Closed")]
    public bool Closed { get; init; }

    /// <summary>
    /// Gets sorted identifiers for node groups that form closed cycles.
    /// </summary>
    [Display(Name = "Strongly Connected Components")]
    public IReadOnlyList<IReadOnlyList<string>> StronglyConnectedComponents { get; init; } = [];

    /// <summary>
    /// Gets sorted identifiers for open nodes.
    /// </summary>
    [Display(Name = "Open Nodes")]
    public IReadOnlyList<string> OpenNodeIds { get; init; } = [];

    /// <summary>
    /// Gets sorted identifiers for retirement-candidate nodes.
    /// </summary>
    [Display(Name = "Retirement Candidates")]
    public IReadOnlyList<string> RetirementCandidateIds { get; init; } = [];

    /// <summary>
    /// Gets deterministic diagnostic messages.
    /// </summary>
    [Display(Name = "Diagnostics")]
    public IReadOnlyList<string> Diagnostics { get; init; } = [];
}
