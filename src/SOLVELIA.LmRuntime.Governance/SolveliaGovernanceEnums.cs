namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Explicit values let these reasons be stored and compared as integers; None = 0 means a
/// default-initialized value reports no firewall block.
/// </summary>
public enum MemoryFirewallReason
{
    None = 0,
    MissingSource = 1,
    InvalidDigest = 2,
    DigestMismatch = 3,
    CorruptPacket = 4,
    StalePacket = 5,
    ExcessiveEntropy = 6,
    LowTrust = 7,
    Contradiction = 8,
    ReviewRequired = 9,
    EvidenceRequired = 10
}

/// <summary>
/// A default-initialized packet starts as Candidate, since that member is 0.
/// </summary>
public enum MemoryPacketStatus
{
    Candidate = 0,
    Quarantined = 1,
    ReviewRequired = 2,
    Promoted = 3,
    Rejected = 4,
    Retired = 5
}

public enum MemoryTier
{
    ShortTerm = 0,
    MediumTerm = 1,
    LongTerm = 2
}

public enum NoOpReason
{
    /// <summary>
    /// None = 0 keeps a default value from reading as a reason to do nothing.
    /// </summary>
    None = 0,
    InsufficientBudget = 1,
    ViabilityFloor = 2,
    ExcessiveUncertainty = 3,
    ReviewRequired = 4,
    ClaimBoundaryViolation = 5,
    UnsupportedAction = 6,
    WeakEvidence = 7,
    HardLimitExceeded = 8,
    ConstraintViolation = 9,
    NoFeasibleImprovement = 10,
    MaintenanceCycleOpen = 11,
    PromotionEvidenceMissing = 12,
    ProximityOnlyEvidence = 13,
    PhaseUnstable = 14,
    IrreversibleAction = 15
}

public enum ReviewGateStatus
{
    Unknown = 0,
    NotRequired = 1,
    Approved = 2,
    ReviewRequired = 3,
    Blocked = 4
}

public enum StructuralChangeDecisionStatus
{
    /// <summary>
    /// Approved is 0, so an unset decision defaults to approval, unlike ReviewGateStatus whose
    /// default is Unknown.
    /// </summary>
    Approved = 0,
    RequiresReview = 1,
    NoOpSelected = 2
}

public enum StructuralPhase
{
    Unknown = 0,
    UnderStructured = 1,
    Growth = 2,
    PhaseLocked = 3,
    OverStructured = 4,
    ResourceConstrained = 5,
    Drifting = 6
}

public enum ConstraintSeverity
{
    Information = 0,
    ReviewRequired = 1,
    Block = 2
}

public enum GovernanceActionKind
{
    Unknown = 0,
    Add = 1,
    Merge = 2,
    Split = 3,
    Retire = 4,
    NoOp = 5,
    Reactivate = 6,
    Freeze = 7
}

/// <summary>
/// Claim admissibility status recorded on a quarantine record.
/// </summary>
public enum ClaimStatus
{
    Quarantined = 0
}

/// <summary>
/// Lifecycle status of a claim, as requested and applied by a claim transition.
/// </summary>
public enum ClaimLifecycleStatus
{
}

/// <summary>
/// Kind of a constraint, requirement, or canon node.
/// </summary>
public enum ConstraintNodeKind
{
}

/// <summary>
/// Closure status of a constraint node.
/// </summary>
public enum ConstraintNodeStatus
{
}

/// <summary>
/// Scope that a constraint admission rule evaluates.
/// </summary>
public enum ConstraintScope
{
}

/// <summary>
/// Status selected by the runtime budget gate.
/// </summary>
public enum BudgetDecisionStatus
{
    Approved = 0
}
