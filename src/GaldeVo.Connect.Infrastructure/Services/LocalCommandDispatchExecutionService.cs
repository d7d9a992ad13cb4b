using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Runs one eligible local command. The plan text is hashed again and the requested action looked
/// up in it, so a plan edited after its eligibility review is refused; the desktop is observed only
/// when every request check has passed, and only a visible-window count is kept.
/// </summary>
public sealed class LocalCommandDispatchExecutionService : ILocalCommandDispatchExecutionService
{
    private readonly ILocalDesktopObservationProvider observationProvider;

    public LocalCommandDispatchExecutionService(ILocalDesktopObservationProvider observationProvider)
    {
        ArgumentNullException.ThrowIfNull(observationProvider);
        this.observationProvider = observationProvider;
    }

    public async Task<LocalCommandDispatchExecutionEvidence> ExecuteAsync(
        string planJson,
        LocalCommandDispatchEligibilityEvidence dispatchEligibility,
        string requestedActionId,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        var planSha256 = LocalModelProviderPromptEvidence.ComputeSha256(planJson);
        var actionId = requestedActionId?.Trim() ?? string.Empty;
        var matches = (LocalActionQueueService.TryParsePastedJson<LocalActionQueuePlan>(planJson)?.Actions ?? [])
            .Where(action => string.Equals(action.ActionId?.Trim(), actionId, StringComparison.Ordinal))
            .ToArray();
        // Located means the id names exactly one action, as action selection required.
        var actionLocated = actionId.Length > 0 && matches.Length == 1;
        var actionType = actionLocated ? matches[0].ActionType : string.Empty;

        var refused = LocalCommandDispatchExecutionEvidence.Create(
            generatedUtc,
            dispatchEligibility,
            actionId,
            planSha256,
            actionLocated,
            actionType,
            new LocalDesktopWindowObservation());
        if (!(refused.DispatchEligibilityAccepted
            && refused.RequestedActionIdMatchedEligibility
            && refused.PlanSha256MatchedEligibility
            && refused.ActionLocatedInPlan
            && refused.ExecutionLaneSupported
            && refused.GrantActiveAtExecution))
        {
            return refused;
        }

        var observation = await observationProvider.ObserveVisibleWindowsAsync(cancellationToken).ConfigureAwait(false);
        return LocalCommandDispatchExecutionEvidence.Create(
            generatedUtc,
            dispatchEligibility,
            actionId,
            planSha256,
            actionLocated,
            actionType,
            observation);
    }
}
