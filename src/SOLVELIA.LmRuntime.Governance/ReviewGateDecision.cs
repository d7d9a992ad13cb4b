using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Contractual result of deterministic risk assessment.
/// </summary>
public sealed class ReviewGateDecision
{
    /// <summary>
    /// Deterministic status selected by the review gate.
    /// </summary>
    [Display(Name = "Status")]
    public ReviewGateStatus Status { get; init; }

    /// <summary>
    /// True when execution may continue, either directly or through review.
    /// </summary>
    [Display(Name = "Allowed")]
    public bool Allowed => Status is ReviewGateStatus.NotRequired or ReviewGateStatus.Approved or ReviewGateStatus.ReviewRequired;

    /// <summary>
    /// No-op reason used only when execution is denied.
    /// </summary>
    [Display(Name = "No Op Reason")]
    public NoOpReason NoOpReason { get; init; }

    /// <summary>
    /// Human-readable deterministic explanation.
    /// </summary>
    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;

    /// <summary>
    /// Source decision state used by the review boundary.
    /// </summary>
    [Display(Name = "Review State")]
    public string ReviewState { get; init; } = string.Empty;

    /// <summary>
    /// Risk rules that contributed to the decision, sorted deterministically.
    /// </summary>
    [Display(Name = "Triggered Rule Identifiers")]
    public IReadOnlyList<string> TriggeredRuleIds { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Evidence references supporting the decision.
    /// </summary>
    [Display(Name = "Evidence References")]
    public IReadOnlyList<EvidenceReference> EvidenceReferences { get; init; } = Array.Empty<EvidenceReference>();

    /// <summary>
    /// Bounded implementation-neutral metadata.
    /// </summary>
    [Display(Name = "Metadata")]
    public IReadOnlyDictionary<string, string> Metadata { get; init; } = new Dictionary<string, string>();

    /// <summary>
    /// UTC time at which the decision was evaluated.
    /// </summary>
    [Display(Name = "Created Utc")]
    public DateTimeOffset CreatedUtc { get; init; } = DateTimeOffset.UtcNow;
}
