using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Represents an admissibility decision for claim text.
/// </summary>
public sealed class ClaimBoundaryDecision
{
    /// <summary>
    /// Gets a value indicating whether the inspected text is admissible.
    /// </summary>
    [Display(Name = "Allowed")]
    public bool Allowed { get; init; } = true;

    /// <summary>
    /// Gets the deterministic no-op reason.
    /// </summary>
    [Display(Name = "No Op Reason")]
    public NoOpReason NoOpReason { get; init; }

    /// <summary>
    /// Gets violated rule identifiers.
    /// </summary>
    [Display(Name = "Violated Rules")]
    public IReadOnlyList<string> ViolatedRuleIds { get; init; } = [];

    /// <summary>
    /// Gets safe replacement text, if available.
    /// </summary>
    [Display(Name = "Safe Replacement Text")]
    public string? SafeReplacementText { get; init; }

    /// <summary>
    /// Gets a deterministic message describing the decision.
    /// </summary>
    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;

    /// <summary>
    /// Gets the UTC decision creation time.
    /// </summary>
    [Display(Name = "Created Utc")]
    public DateTimeOffset CreatedUtc { get; init; } = DateTimeOffset.UtcNow;
}
