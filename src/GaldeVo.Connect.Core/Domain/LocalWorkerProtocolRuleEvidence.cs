/*
 * Shared accept-or-reject result with finding messages for protocol rule checks.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalWorkerProtocolRuleEvidence(
    bool IsAccepted,
    IReadOnlyList<string> Findings);
