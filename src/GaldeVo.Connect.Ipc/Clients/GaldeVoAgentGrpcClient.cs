/*
 * Exposes the control-plane operations by calling a local agent over gRPC carried on a named-pipe
 * channel. Each method asks the shared factory for a new channel, wraps it in a client, awaits a
 * single call and turns the reply into domain types through the mapper. The channel is disposed
 * when the method returns, so the class keeps no connection between calls and its methods can be
 * called in any order or at the same time. Each method hands its cancellation token to the call.
 */
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Ipc.Contracts;
using GaldeVo.Connect.Ipc.Mapping;
using GaldeVo.Connect.Ipc.Transport;
using Google.Protobuf.WellKnownTypes;

namespace GaldeVo.Connect.Ipc.Clients;

public sealed class GaldeVoAgentGrpcClient : IGaldeVoControlPlane
{
    /// <summary>
    /// The only field; it is kept for the object's lifetime and used once per method call to open a
    /// new channel.
    /// </summary>
    private readonly GrpcNamedPipeChannelFactory channelFactory;

    public GaldeVoAgentGrpcClient(GrpcNamedPipeChannelFactory channelFactory)
    {
        this.channelFactory = channelFactory;
    }

    public async Task<AgentStatus> GetAgentStatusAsync(CancellationToken cancellationToken = default)
    {
        // The `using` declaration disposes the channel when the method exits, which happens after
        // the awaited response has arrived, so each channel serves exactly one call.
        using var channel = channelFactory.CreateChannel();
        var client = new GaldeVoAgent.GaldeVoAgentClient(channel);

        // A failed or cancelled call surfaces as an exception from this await, and no mapping is
        // attempted; `ConfigureAwait(false)` lets the rest of the method resume without the
        // captured context.
        var reply = await client.GetAgentStatusAsync(new AgentStatusRequest(), cancellationToken: cancellationToken).ResponseAsync.ConfigureAwait(false);
        return GaldeVoAgentGrpcMapper.ToDomain(reply);
    }

    public async Task<IReadOnlyList<LocalPermissionRequest>> ListPermissionRequestsAsync(bool pendingOnly, CancellationToken cancellationToken = default)
    {
        using var channel = channelFactory.CreateChannel();
        var client = new GaldeVoAgent.GaldeVoAgentClient(channel);

        var reply = await client.ListPermissionRequestsAsync(
            new ListPermissionRequestsRequest { PendingOnly = pendingOnly },
            cancellationToken: cancellationToken).ResponseAsync.ConfigureAwait(false);

        // `ToList` builds the mapped list right away, so callers get a fixed snapshot and the
        // mapper is not run again each time the result is enumerated.
        return reply.Requests.Select(GaldeVoAgentGrpcMapper.ToDomain).ToList();
    }

    public async Task<IReadOnlyList<LocalPermissionGrant>> ListApprovedGrantsAsync(CancellationToken cancellationToken = default)
    {
        using var channel = channelFactory.CreateChannel();
        var client = new GaldeVoAgent.GaldeVoAgentClient(channel);

        // `ActiveOnly` is fixed to true, so this method has no way to ask for grants that are not
        // active.
        var reply = await client.ListPermissionGrantsAsync(
            new ListPermissionGrantsRequest { ActiveOnly = true },
            cancellationToken: cancellationToken).ResponseAsync.ConfigureAwait(false);

        return reply.Grants.Select(GaldeVoAgentGrpcMapper.ToDomain).ToList();
    }

    public async Task<ApprovalDecisionEnvelope> SubmitPermissionDecisionAsync(string requestId, ApprovalDecision decision, string decidedBy, CancellationToken cancellationToken = default)
    {
        using var channel = channelFactory.CreateChannel();
        var client = new GaldeVoAgent.GaldeVoAgentClient(channel);

        var reply = await client.SubmitPermissionDecisionAsync(
            new SubmitPermissionDecisionRequest
            {
                RequestId = requestId,
                Decision = GaldeVoAgentGrpcMapper.ToProto(decision),
                DecidedBy = decidedBy
            },
            cancellationToken: cancellationToken).ResponseAsync.ConfigureAwait(false);

        // Every field comes from the reply except `DecidedBy`, which repeats the caller's
        // argument, and `DecidedUtc` is converted from the protobuf timestamp to a
        // `DateTimeOffset`.
        return new ApprovalDecisionEnvelope
        {
            SchemaVersion = reply.SchemaVersion,
            RequestId = reply.RequestId,
            Decision = GaldeVoAgentGrpcMapper.ToDomain(reply.Decision),
            DecidedUtc = reply.DecidedUtc.ToDateTimeOffset(),
            Reason = reply.Reason,
            DecidedBy = decidedBy
        };
    }

    public async Task<IReadOnlyList<AuditEvent>> ListAuditEventsAsync(AuditEventType? eventType = null, DateTimeOffset? fromUtc = null, DateTimeOffset? toUtc = null, CancellationToken cancellationToken = default)
    {
        using var channel = channelFactory.CreateChannel();
        var client = new GaldeVoAgent.GaldeVoAgentClient(channel);

        var reply = await client.ListAuditEventsAsync(
            new ListAuditEventsRequest
            {
                EventType = eventType?.ToString() ?? string.Empty,
                FromUtc = fromUtc.HasValue ? Timestamp.FromDateTimeOffset(fromUtc.Value) : null,
                ToUtc = toUtc.HasValue ? Timestamp.FromDateTimeOffset(toUtc.Value) : null
            },
            cancellationToken: cancellationToken).ResponseAsync.ConfigureAwait(false);

        return reply.Events.Select(GaldeVoAgentGrpcMapper.ToDomain).ToList();
    }

    public async Task<RevocationEventEnvelope> RevokePermissionAsync(string grantId, string revokedBy, CancellationToken cancellationToken = default)
    {
        using var channel = channelFactory.CreateChannel();
        var client = new GaldeVoAgent.GaldeVoAgentClient(channel);

        var reply = await client.RevokePermissionAsync(
            new RevokePermissionRequest
            {
                GrantId = grantId,
                RevokedBy = revokedBy
            },
            cancellationToken: cancellationToken).ResponseAsync.ConfigureAwait(false);

        // As with decisions, `RevokedBy` echoes the argument and the other fields are taken from
        // the reply.
        return new RevocationEventEnvelope
        {
            SchemaVersion = reply.SchemaVersion,
            GrantId = reply.GrantId,
            RequestId = reply.RequestId,
            RevokedUtc = reply.RevokedUtc.ToDateTimeOffset(),
            ScopeSummary = reply.ScopeSummary,
            RevokedBy = revokedBy
        };
    }

    public async Task<IReadOnlyList<AppFeatureFlag>> GetFeatureFlagsAsync(CancellationToken cancellationToken = default)
    {
        using var channel = channelFactory.CreateChannel();
        var client = new GaldeVoAgent.GaldeVoAgentClient(channel);

        var reply = await client.GetFeatureFlagsAsync(
            new GetFeatureFlagsRequest(),
            cancellationToken: cancellationToken).ResponseAsync.ConfigureAwait(false);

        return reply.Flags.Select(GaldeVoAgentGrpcMapper.ToDomain).ToList();
    }
}
