using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Inputs used by the deterministic pre-invocation review gate.
/// </summary>
public sealed class ReviewGateRequest
{
    /// <summary>
    /// Conversation identifier for diagnostics and establishment records.
    /// </summary>
    [Display(Name = "Conversation")]
    public string? ConversationId { get; init; }

    /// <summary>
    /// Runtime action being evaluated.
    /// </summary>
    [Display(Name = "Action")]
    public GovernanceActionKind Action { get; init; }

    /// <summary>
    /// Target model identifier supplied by the caller.
    /// </summary>
    [Display(Name = "Model")]
    public string Model { get; init; } = string.Empty;

    /// <summary>
    /// Caller-supplied bounded uncertainty in the 0.0 to 1.0 range.
    /// </summary>
    [Display(Name = "Uncertainty Score")]
    public double UncertaintyScore { get; init; }

    /// <summary>
    /// Bounded tool definition count supplied by the caller.
    /// </summary>
    [Display(Name = "Tool Definitions")]
    public int ToolDefinitions { get; init; }

    /// <summary>
    /// Estimated human review workload in minutes per invocation.
    /// </summary>
    [Display(Name = "Estimated Review Minutes")]
    public double EstimatedReviewMinutes { get; init; }

    /// <summary>
    /// Typed evidence references available for the decision.
    /// </summary>
    [Display(Name = "Evidence References")]
    public IReadOnlyList<EvidenceReference> EvidenceReferences { get; init; } = Array.Empty<EvidenceReference>();

    /// <summary>
    /// Bounded implementation-neutral metadata.
    /// </summary>
    [Display(Name = "Metadata")]
    public IReadOnlyDictionary<string, string> Metadata { get; init; } = new Dictionary<string, string>();

    /// <summary>
    /// UTC time supplied by the caller for deterministic tests.
    /// </summary>
    [Display(Name = "Created Utc")]
    public DateTimeOffset CreatedUtc { get; init; } = DateTimeOffset.UtcNow;
}
