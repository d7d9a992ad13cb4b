using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Checks a grant-bound queue receipt for command planning; the rules live in the evidence record.
/// </summary>
public sealed class LocalCommandPlanningBoundaryService : ILocalCommandPlanningBoundaryService
{
    public LocalCommandPlanningBoundaryEvidence Validate(LocalActionQueueReceipt receipt, string requestedActionId) =>
        LocalCommandPlanningBoundaryEvidence.Create(receipt, requestedActionId);
}
