using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Estimated bounded resource request for one runtime operation.
/// </summary>
public sealed class RuntimeBudgetRequest
{
    /// <summary>
    /// Arbitrary non-secret conversation identifier supplied by the caller.
    /// </summary>
    [Display(Name = "Conversation")]
    public string? ConversationId { get; init; }

    /// <summary>
    /// Runtime action being governed.
    /// </summary>
    [Display(Name = "Action")]
    public GovernanceActionKind Action { get; init; } = GovernanceActionKind.Add;

    /// <summary>
    /// Non-secret source identifier supplied by the caller.
    /// </summary>
    [Display(Name = "Source")]
    public string Source { get; init; } = "runtime.generate";

    /// <summary>
    /// Target model identifier supplied by the caller.
    /// </summary>
    [Display(Name = "Model")]
    public string Model { get; init; } = string.Empty;

    /// <summary>
    /// Estimated number of input tokens.
    /// </summary>
    [Display(Name = "Input Tokens")]
    public int InputTokens { get; init; }

    /// <summary>
    /// Estimated number of output tokens requested.
    /// </summary>
    [Display(Name = "Output Tokens")]
    public int OutputTokens { get; init; }

    /// <summary>
    /// Number of tool definitions supplied by the caller.
    /// </summary>
    [Display(Name = "Tool Definitions")]
    public int ToolDefinitions { get; init; }

    /// <summary>
    /// Number of established memory entries supplied by the caller.
    /// </summary>
    [Display(Name = "Memory Entries")]
    public int MemoryEntries { get; init; }

    /// <summary>
    /// Number of retrieval calls or candidate sources represented by the fan-out estimate.
    /// </summary>
    [Display(Name = "Retrieval Fan Out")]
    public int RetrievalFanOut { get; init; }

    /// <summary>
    /// Estimated human review workload in minutes.
    /// </summary>
    [Display(Name = "Estimated Review Minutes")]
    public double EstimatedReviewMinutes { get; init; }

    /// <summary>
    /// Caller-supplied bounded uncertainty in the 0.0 to 1.0 range.
    /// </summary>
    [Display(Name = "Uncertainty Score")]
    public double UncertaintyScore { get; init; }

    /// <summary>
    /// Typed evidence references available for the decision.
    /// </summary>
    [Display(Name = "Evidence References")]
    public IReadOnlyList<EvidenceReference> EvidenceReferences { get; init; } = Array.Empty<EvidenceReference>();
}
