using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Turns accepted planning-boundary evidence into command-step evidence; the rules live in the
/// evidence record.
/// </summary>
public sealed class LocalCommandStepEvidenceService : ILocalCommandStepEvidenceService
{
    public LocalCommandStepEvidence Build(LocalCommandPlanningBoundaryEvidence planningBoundaryEvidence, string requestedActionId) =>
        LocalCommandStepEvidence.Create(planningBoundaryEvidence, requestedActionId);
}
