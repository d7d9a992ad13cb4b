using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Represents the decision produced by constraint-topology admission.
/// </summary>
public sealed class ConstraintDecision
{
    /// <summary>
    /// Gets a value indicating whether the inspected request may proceed.
    /// </summary>
    [Display(Name = "Allowed")]
    public bool Allowed { get; init; } = true;

    /// <summary>
    /// Gets a value indicating whether review is required.
    /// </summary>
    [Display(Name = "Requires Review")]
    public bool RequiresReview { get; init; }

    /// <summary>
    /// Gets the deterministic no-op reason.
    /// </summary>
    [Display(Name = "No Op Reason")]
    public NoOpReason NoOpReason { get; init; }

    /// <summary>
    /// Gets the identifiers of rules that produced the decision.
    /// </summary>
    [Display(Name = "Matched Rule Identifiers")]
    public IReadOnlyList<string> MatchedRuleIds { get; init; } = [];

    /// <summary>
    /// Gets evidence references associated with the decision.
    /// </summary>
    [Display(Name = "Evidence References")]
    public IReadOnlyList<EvidenceReference> EvidenceReferences { get; init; } = [];

    /// <summary>
    /// Gets safe replacement text, if available.
    /// </summary>
    [Display(Name = "Safe Replacement Text")]
    public string? SafeReplacementText { get; init; }

    /// <summary>
    /// Gets a deterministic human-readable message describing the decision.
    /// </summary>
    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;

    /// <summary>
    /// Gets the UTC decision creation time.
    /// </summary>
    [Display(Name = "Created Utc")]
    public DateTimeOffset CreatedUtc { get; init; } = DateTimeOffset.UtcNow;
}
