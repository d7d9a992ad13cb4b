/*
 * Immutable evidence from checking a command execution grant against a requested action. It holds
 * the grant together with its id, type, decision and basis as separate fields, the action's
 * declared input, output and audit field names, state, outcome and reason text, and flags such as
 * ExecutionPerformed, all observed at one time.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record CommandExecutionGrantConsumptionEvidence(
    string EvidenceId,
    string RequestId,
    string RequestedActionId,
    LocalPermissionGrant Grant,
    string GrantId,
    string GrantRequestType,
    ApprovalDecision GrantDecision,
    string GrantApprovalBasis,
    string RegistryEntryKind,
    string TargetOwner,
    IReadOnlyList<string> ActionInputNames,
    IReadOnlyList<string> ActionOutputNames,
    IReadOnlyList<string> ActionAuditEvidenceFields,
    string ConsumptionState,
    string Outcome,
    string Reason,
    bool GrantLoaded,
    bool ActionDeclared,
    bool OutputsDeclared,
    bool AuditEvidenceDeclared,
    bool ExecutionPerformed,
    bool LocalCapabilityInvoked,
    bool TransactionRequired,
    bool Redacted,
    DateTimeOffset ObservedUtc);
