/*
 * Contract for the agent inbox: create a request from a scenario key, list pending or all
 * requests, fetch one by id, record an approve or deny decision, expire overdue pending requests
 * and clear demo requests. The expire and clear methods return how many requests they changed or
 * removed.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IAgentInboxService
{
    /// <summary>
    /// initialStatus comes after the cancellation token, so setting it needs either the token
    /// passed first or a named argument.
    /// </summary>
    Task<AgentInboxRequest> CreateFromScenarioAsync(
        string scenarioKey,
        string requestedBy,
        AgentInboxRequestSource source,
        DateTimeOffset createdUtc,
        CancellationToken cancellationToken = default,
        AgentInboxRequestStatus initialStatus = AgentInboxRequestStatus.Pending);

    Task<IReadOnlyList<AgentInboxRequest>> ListPendingAsync(CancellationToken cancellationToken = default);

    Task<IReadOnlyList<AgentInboxRequest>> ListAllAsync(CancellationToken cancellationToken = default);

    Task<AgentInboxRequest?> GetByRequestIdAsync(string requestId, CancellationToken cancellationToken = default);

    Task<AgentInboxRequest> SubmitDecisionAsync(
        string requestId,
        AgentInboxRequestDecision decision,
        string decidedBy,
        DateTimeOffset decidedUtc,
        string? decisionNote = null,
        CancellationToken cancellationToken = default);

    Task<int> ExpirePendingAsync(DateTimeOffset observedUtc, CancellationToken cancellationToken = default);

    Task<int> ClearDemoRequestsAsync(string clearedBy, DateTimeOffset clearedUtc, CancellationToken cancellationToken = default);
}
