using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Represents a deterministic snapshot of a constraint registry.
/// </summary>
public sealed class ConstraintRegistrySnapshot
{
    /// <summary>
    /// Gets the registry identifier.
    /// </summary>
    [Display(Name = "Registry")]
    public string RegistryId { get; init; } = string.Empty;

    /// <summary>
    /// Gets nodes sorted by stable identifier.
    /// </summary>
    [Display(Name = "Nodes")]
    public IReadOnlyList<ConstraintNode> Nodes { get; init; } = [];

    /// <summary>
    /// Gets edges sorted deterministically by source, target, and relationship.
    /// </summary>
    [Display(Name = "Edges")]
    public IReadOnlyList<ConstraintEdge> Edges { get; init; } = [];

    /// <summary>
    /// Gets capture time. Defaults to UTC Unix epoch for deterministic equality.
    /// </summary>
    [Display(Name = "Captured UTC")]
    public DateTimeOffset CapturedUtc { get; init; } = DateTimeOffset.UnixEpoch;
}
