/*
 * Declares a planner that turns free instruction text into a DorteRioInstructionPlanResult, with
 * the time passed in by the caller.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IDorteRioInstructionPlanner
{
    Task<DorteRioInstructionPlanResult> PlanAsync(
        string instructionText,
        DateTimeOffset observedUtc,
        CancellationToken cancellationToken = default);
}
