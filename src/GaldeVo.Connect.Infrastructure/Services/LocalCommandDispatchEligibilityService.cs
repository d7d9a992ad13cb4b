using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Reviews a planner record for the local dispatch lane; the rules live in the evidence record.
/// </summary>
public sealed class LocalCommandDispatchEligibilityService : ILocalCommandDispatchEligibilityService
{
    public LocalCommandDispatchEligibilityEvidence Build(LocalCommandPlannerRecord plannerRecord, string requestedActionId) =>
        LocalCommandDispatchEligibilityEvidence.Create(plannerRecord, requestedActionId);
}
