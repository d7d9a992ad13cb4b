using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Represents a deterministic receipt for a governance decision.
/// </summary>
public sealed class GovernanceDecisionReceipt
{
    /// <summary>
    /// Gets the stable receipt identifier.
    /// </summary>
    [Display(Name = "Receipt")]
    public string ReceiptId { get; init; } = $"gov_{Guid.NewGuid():N}";

    /// <summary>
    /// Gets the runtime conversation identifier, if available.
    /// </summary>
    [Display(Name = "Conversation")]
    public string? ConversationId { get; init; }

    /// <summary>
    /// Gets the RuntimePackage version active while the receipt was created.
    /// </summary>
    [Display(Name = "Package Version")]
    public string PackageVersion { get; init; } = string.Empty;

    /// <summary>
    /// Gets the model identifier associated with the inspected request.
    /// </summary>
    [Display(Name = "Model")]
    public string Model { get; init; } = string.Empty;

    /// <summary>
    /// Gets the governance action selected by the gateway.
    /// </summary>
    [Display(Name = "Action")]
    public GovernanceActionKind Action { get; init; }

    /// <summary>
    /// Gets the deterministic no-op reason.
    /// </summary>
    [Display(Name = "No Op Reason")]
    public NoOpReason NoOpReason { get; init; }

    /// <summary>
    /// Gets the related budget decision, when one was evaluated.
    /// </summary>
    [Display(Name = "Budget Decision")]
    public RuntimeBudgetDecision? BudgetDecision { get; init; }

    /// <summary>
    /// Gets the related claim-boundary decision, when one was evaluated.
    /// </summary>
    [Display(Name = "Claim Boundary Decision")]
    public ClaimBoundaryDecision? ClaimBoundaryDecision { get; init; }

    /// <summary>
    /// Gets the related constraint decision, when one was evaluated.
    /// </summary>
    [Display(Name = "Constraint Decision")]
    public ConstraintDecision? ConstraintDecision { get; init; }

    /// <summary>
    /// Gets the related review decision, when one was reached.
    /// </summary>
    [Display(Name = "Review Gate Decision")]
    public ReviewGateDecision? ReviewGateDecision { get; init; }

    /// <summary>
    /// Gets the related quarantine record, when one was generated.
    /// </summary>
    [Display(Name = "Quarantine Record")]
    public QuarantineRecord? QuarantineRecord { get; init; }

    /// <summary>
    /// Gets evidence references associated with the governed artifact.
    /// </summary>
    [Display(Name = "Evidence References")]
    public IReadOnlyList<EvidenceReference> EvidenceReferences { get; init; } = [];

    /// <summary>
    /// Gets deterministic audit metadata without runtime secrets.
    /// </summary>
    [Display(Name = "Metadata")]
    public IReadOnlyDictionary<string, string> Metadata { get; init; } = new Dictionary<string, string>();

    /// <summary>
    /// Gets the UTC receipt creation time.
    /// </summary>
    [Display(Name = "Created Utc")]
    public DateTimeOffset CreatedUtc { get; init; } = DateTimeOffset.UtcNow;
}
