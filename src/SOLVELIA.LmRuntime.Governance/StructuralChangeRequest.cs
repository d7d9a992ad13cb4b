using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Caller-supplied typed request for one runtime action when structural no-op fails to dominate.
/// </summary>
public sealed class StructuralChangeRequest
{
    /// <summary>
    /// Non-secret candidate change identifier supplied by the caller.
    /// </summary>
    [Display(Name = "Change")]
    public string ChangeId { get; init; } = $"change_{Guid.NewGuid():N}";

    /// <summary>
    /// Optional runtime conversation identifier used by the budget gate.
    /// </summary>
    [Display(Name = "Conversation")]
    public string? ConversationId { get; init; }

    /// <summary>
    /// Typed runtime action to select when no-op does not dominate.
    /// </summary>
    [Display(Name = "Action")]
    public GovernanceActionKind Action { get; init; } = GovernanceActionKind.Add;

    /// <summary>
    /// Layer-qualified target kind, for example Claim or Constraint.
    /// </summary>
    [Display(Name = "Target Kind")]
    public string TargetKind { get; init; } = string.Empty;

    /// <summary>
    /// Non-secret target artifact identifier or label.
    /// </summary>
    [Display(Name = "Target Name")]
    public string TargetName { get; init; } = string.Empty;

    /// <summary>
    /// Model identifier supplied by the caller for typed budget accounting.
    /// </summary>
    [Display(Name = "Model")]
    public string Model { get; init; } = string.Empty;

    /// <summary>
    /// Estimated input tokens used only for deterministic typed budget accounting.
    /// </summary>
    [Display(Name = "Estimated Tokens")]
    public int EstimatedTokens { get; init; }

    /// <summary>
    /// Estimated output tokens used only for deterministic typed budget accounting.
    /// </summary>
    [Display(Name = "Estimated Output Tokens")]
    public int EstimatedOutputTokens { get; init; }

    /// <summary>
    /// Tool definition count used for deterministic typed cost and review decisions.
    /// </summary>
    [Display(Name = "Tool Definitions")]
    public int ToolDefinitions { get; init; }

    /// <summary>
    /// Memory entry count used for deterministic typed cost and review decisions.
    /// </summary>
    [Display(Name = "Memory Entries")]
    public int MemoryEntries { get; init; }

    /// <summary>
    /// Retrieval fan-out estimate used only for deterministic typed budget accounting.
    /// </summary>
    [Display(Name = "Retrieval Fan Out")]
    public int RetrievalFanOut { get; init; }

    /// <summary>
    /// Estimated review minutes used for deterministic typed cost and review decisions.
    /// </summary>
    [Display(Name = "Estimated Review Minutes")]
    public double EstimatedReviewMinutes { get; init; }

    /// <summary>
    /// Caller-supplied uncertainty in the inclusive range from zero to one.
    /// </summary>
    [Display(Name = "Uncertainty Score")]
    public double UncertaintyScore { get; init; }

    /// <summary>
    /// Typed evidence references carried into governance diagnostics.
    /// </summary>
    [Display(Name = "Evidence References")]
    public IReadOnlyList<EvidenceReference> EvidenceReferences { get; init; } = Array.Empty<EvidenceReference>();

    /// <summary>
    /// Non-secret claim content required for HoldClaim selection.
    /// </summary>
    [Display(Name = "Claim Text")]
    public string? ClaimText { get; init; }

    /// <summary>
    /// Bounded implementation-neutral metadata preserved without prompt content.
    /// </summary>
    [Display(Name = "Metadata")]
    public IReadOnlyDictionary<string, string> Metadata { get; init; } = new Dictionary<string, string>();
}
