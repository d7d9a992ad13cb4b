/*
 * Declares the memory endpoints client. Every call except GetBoundary takes a
 * MemoryEndpointsConnectorAuth and a request object. Event submission, agent messages and meeting
 * messages all return a post confirmation envelope. Search returns its own search envelope type.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IMemoryEndpointsConnectorClient
{
    MemoryEndpointsConnectorBoundary GetBoundary();

    Task<MemoryEndpointsPostConfirmationEnvelope> SubmitMemoryEventAsync(
        MemoryEndpointsConnectorAuth auth,
        MemoryEndpointsMemoryEventSubmitRequest request,
        CancellationToken cancellationToken = default);

    Task<MemoryEndpointsSearchEnvelope> SearchAsync(
        MemoryEndpointsConnectorAuth auth,
        MemoryEndpointsSearchRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Shares MemoryEndpointsPostConfirmationEnvelope with SubmitMemoryEventAsync and
    /// PostMeetingMessageAsync, so callers can handle all three confirmations the same way.
    /// </summary>
    Task<MemoryEndpointsPostConfirmationEnvelope> SendAgentMessageAsync(
        MemoryEndpointsConnectorAuth auth,
        MemoryEndpointsAgentMessageRequest request,
        CancellationToken cancellationToken = default);

    Task<MemoryEndpointsPostConfirmationEnvelope> PostMeetingMessageAsync(
        MemoryEndpointsConnectorAuth auth,
        MemoryEndpointsMeetingMessageRequest request,
        CancellationToken cancellationToken = default);
}
