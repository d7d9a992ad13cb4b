using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Typed evdavex proposal evaluated before typed runtime actions.
/// </summary>
public sealed class StructuralProposal
{
    /// <summary>
    /// Stable non-secret proposal identifier.
    /// </summary>
    [Display(Name = "Proposal")]
    public string ProposalId { get; init; } = string.Empty;

    /// <summary>
    /// Runtime action selected when this proposal is chosen.
    /// </summary>
    [Display(Name = "Action")]
    public GovernanceActionKind Action { get; init; }

    /// <summary>
    /// Non-secret structural target, such as Claim:name or Constraint:name.
    /// </summary>
    [Display(Name = "Target")]
    public string Target { get; init; } = string.Empty;

    /// <summary>
    /// Expected bounded predictive gain in the inclusive range from zero to one.
    /// </summary>
    [Display(Name = "Expected Predictive Gain")]
    public double ExpectedPredictiveGain { get; init; }

    /// <summary>
    /// Expected bounded complexity change in the inclusive range from negative one to one.
    /// </summary>
    [Display(Name = "Complexity Delta")]
    public double ComplexityDelta { get; init; }

    /// <summary>
    /// Direct action cost in CA.
    /// </summary>
    [Display(Name = "Action Cost")]
    public double ActionCost { get; init; }

    /// <summary>
    /// Sustained maintenance cost in CM.
    /// </summary>
    [Display(Name = "Maintenance Cost")]
    public double MaintenanceCost { get; init; }

    /// <summary>
    /// Compute energy cost in CE.
    /// </summary>
    [Display(Name = "Energy Cost")]
    public double EnergyCost { get; init; }

    /// <summary>
    /// Memory or storage cost in CMem.
    /// </summary>
    [Display(Name = "Memory Cost")]
    public double MemoryCost { get; init; }

    /// <summary>
    /// Human or governance review cost in CR.
    /// </summary>
    [Display(Name = "Review Cost")]
    public double ReviewCost { get; init; }

    /// <summary>
    /// Proposal uncertainty in the inclusive range from zero to one.
    /// </summary>
    [Display(Name = "Uncertainty Score")]
    public double UncertaintyScore { get; init; }

    /// <summary>
    /// Whether the proposal requires human review before descent.
    /// </summary>
    [Display(Name = "Requires Human Review")]
    public bool RequiresHumanReview { get; init; }

    /// <summary>
    /// Whether the action is reversible through typed governed mutation.
    /// </summary>
    [Display(Name = "Reversible")]
    public bool Reversible { get; init; } = true;

    /// <summary>
    /// Typed evidence references supporting the proposal.
    /// </summary>
    [Display(Name = "Evidence References")]
    public IReadOnlyList<EvidenceReference> EvidenceReferences { get; init; } = Array.Empty<EvidenceReference>();

    /// <summary>
    /// Bounded implementation-neutral metadata.
    /// </summary>
    [Display(Name = "Metadata")]
    public IReadOnlyDictionary<string, string> Metadata { get; init; } = new Dictionary<string, string>();
}
