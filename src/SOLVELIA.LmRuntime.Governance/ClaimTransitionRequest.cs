using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Represents a requested claim lifecycle transition.
/// </summary>
public sealed class ClaimTransitionRequest
{
    /// <summary>
    /// Gets the affected claim identifier.
    /// </summary>
    [Display(Name = "Claim")]
    public string ClaimId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the current lifecycle status.
    /// </summary>
    [Display(Name = "Current Status")]
    public ClaimLifecycleStatus CurrentStatus { get; init; }

    /// <summary>
    /// Gets the requested lifecycle status.
    /// </summary>
    [Display(Name = "Requested Status")]
    public ClaimLifecycleStatus RequestedStatus { get; init; }

    /// <summary>
    /// Gets the independent evidence count supplied for the transition.
    /// </summary>
    [Display(Name = "Independent Evidence Count")]
    public int IndependentEvidenceCount { get; init; }

    /// <summary>
    /// Gets a value indicating whether the claim is domain-bounded.
    /// </summary>
    [Display(Name = "Domain Bounded")]
    public bool DomainBounded { get; init; }

    /// <summary>
    /// Gets a value indicating whether resource trace information is present.
    /// </summary>
    [Display(Name = "Resource Trace Present")]
    public bool ResourceTracePresent { get; init; }

    /// <summary>
    /// Gets a value indicating whether audit trace information is present.
    /// </summary>
    [Display(Name = "Audit Trace Present")]
    public bool AuditTracePresent { get; init; }

    /// <summary>
    /// Gets a value indicating whether human review approved the transition.
    /// </summary>
    [Display(Name = "Human Approved")]
    public bool HumanApproved { get; init; }

    /// <summary>
    /// Gets a value indicating whether the supplied evidence is proximity-only.
    /// </summary>
    [Display(Name = "Proximity Only Evidence")]
    public bool ProximityOnlyEvidence { get; init; }

    /// <summary>
    /// Gets a value indicating whether a claim boundary was violated.
    /// </summary>
    [Display(Name = "Boundary Violation")]
    public bool BoundaryViolation { get; init; }

    /// <summary>
    /// Gets deterministic rationale text.
    /// </summary>
    [Display(Name = "Rationale")]
    public string Rationale { get; init; } = string.Empty;
}
