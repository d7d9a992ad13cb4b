using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Builds the planner record from a queue receipt through the planning boundary and the command
/// step, with the same requested action id at every stage.
/// </summary>
public sealed class LocalCommandPlannerRecordService : ILocalCommandPlannerRecordService
{
    private readonly ILocalCommandPlanningBoundaryService planningBoundaryService;
    private readonly ILocalCommandStepEvidenceService stepEvidenceService;

    public LocalCommandPlannerRecordService(
        ILocalCommandPlanningBoundaryService planningBoundaryService,
        ILocalCommandStepEvidenceService stepEvidenceService)
    {
        ArgumentNullException.ThrowIfNull(planningBoundaryService);
        ArgumentNullException.ThrowIfNull(stepEvidenceService);
        this.planningBoundaryService = planningBoundaryService;
        this.stepEvidenceService = stepEvidenceService;
    }

    public LocalCommandPlannerRecord Build(LocalActionQueueReceipt receipt, string requestedActionId)
    {
        var planningBoundary = planningBoundaryService.Validate(receipt, requestedActionId);
        var commandStep = stepEvidenceService.Build(planningBoundary, requestedActionId);
        return LocalCommandPlannerRecord.Create(commandStep, requestedActionId);
    }
}
