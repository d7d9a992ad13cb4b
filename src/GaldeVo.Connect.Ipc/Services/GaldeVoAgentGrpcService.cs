/*
 * Exposes the agent control plane over gRPC. Each override turns the request's filters and enums
 * into domain values, awaits the matching IGaldeVoControlPlane call with the call's cancellation
 * token, and maps the result into a reply message through GaldeVoAgentGrpcMapper. The service
 * holds no state beyond the injected control plane, so calls are independent and can arrive in any
 * order. The pending-only filter is passed down to the control plane, while the active-only grant
 * filter and the audit event type parsing are handled here.
 */
using Grpc.Core;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Ipc.Contracts;
using GaldeVo.Connect.Ipc.Mapping;

namespace GaldeVo.Connect.Ipc.Services;

public sealed class GaldeVoAgentGrpcService : GaldeVoAgent.GaldeVoAgentBase
{
    private readonly IGaldeVoControlPlane controlPlane;

    public GaldeVoAgentGrpcService(IGaldeVoControlPlane controlPlane)
    {
        this.controlPlane = controlPlane;
    }

    public override async Task<AgentStatusReply> GetAgentStatus(AgentStatusRequest request, ServerCallContext context)
    {
        // The call's cancellation token is passed to every control plane call, so a cancelled or
        // disconnected client can stop the work.
        var status = await controlPlane.GetAgentStatusAsync(context.CancellationToken).ConfigureAwait(false);
        return GaldeVoAgentGrpcMapper.ToProto(status);
    }

    public override async Task<ListPermissionRequestsReply> ListPermissionRequests(ListPermissionRequestsRequest request, ServerCallContext context)
    {
        var requests = await controlPlane.ListPermissionRequestsAsync(request.PendingOnly, context.CancellationToken).ConfigureAwait(false);
        var reply = new ListPermissionRequestsReply();
        // Each domain item is mapped one by one; an empty result yields a reply with an empty
        // repeated field, not an error.
        reply.Requests.AddRange(requests.Select(GaldeVoAgentGrpcMapper.ToProto));
        return reply;
    }

    public override async Task<ListPermissionGrantsReply> ListPermissionGrants(ListPermissionGrantsRequest request, ServerCallContext context)
    {
        var grants = await controlPlane.ListApprovedGrantsAsync(context.CancellationToken).ConfigureAwait(false);
        var reply = new ListPermissionGrantsReply();
        // When ActiveOnly is false the condition holds for every grant, so all approved grants are
        // returned; when true, only grants whose IsActive is set are kept. The control plane
        // always hands back the full approved list.
        reply.Grants.AddRange(grants.Where(grant => !request.ActiveOnly || grant.IsActive).Select(GaldeVoAgentGrpcMapper.ToProto));
        return reply;
    }

    public override async Task<SubmitPermissionDecisionReply> SubmitPermissionDecision(SubmitPermissionDecisionRequest request, ServerCallContext context)
    {
        // The proto decision is converted to the domain enum before the call, and the reply is
        // built from the returned envelope, so the decision time and reason come from the control
        // plane.
        var envelope = await controlPlane.SubmitPermissionDecisionAsync(
                request.RequestId,
                GaldeVoAgentGrpcMapper.ToDomain(request.Decision),
                request.DecidedBy,
                context.CancellationToken)
            .ConfigureAwait(false);

        return new SubmitPermissionDecisionReply
        {
            SchemaVersion = envelope.SchemaVersion,
            RequestId = envelope.RequestId,
            Decision = GaldeVoAgentGrpcMapper.ToProto(envelope.Decision),
            DecidedUtc = Google.Protobuf.WellKnownTypes.Timestamp.FromDateTimeOffset(envelope.DecidedUtc),
            Reason = envelope.Reason
        };
    }

    public override async Task<ListAuditEventsReply> ListAuditEvents(ListAuditEventsRequest request, ServerCallContext context)
    {
        // An empty or unrecognised EventType becomes a null filter instead of failing the call.
        // Matching ignores case, and Enum.TryParse also accepts numeric strings, so "2" parses
        // even when no member has that value.
        Core.Domain.AuditEventType? eventType = Enum.TryParse<Core.Domain.AuditEventType>(request.EventType, ignoreCase: true, out var parsed)
            ? parsed
            : null;
        // Unset Timestamp fields arrive as null message references and become null bounds; set
        // ones convert to a DateTimeOffset at UTC offset.
        DateTimeOffset? fromUtc = request.FromUtc is null ? null : request.FromUtc.ToDateTimeOffset();
        DateTimeOffset? toUtc = request.ToUtc is null ? null : request.ToUtc.ToDateTimeOffset();

        var events = await controlPlane.ListAuditEventsAsync(eventType, fromUtc, toUtc, context.CancellationToken).ConfigureAwait(false);
        var reply = new ListAuditEventsReply();
        reply.Events.AddRange(events.Select(GaldeVoAgentGrpcMapper.ToProto));
        return reply;
    }

    public override async Task<RevokePermissionReply> RevokePermission(RevokePermissionRequest request, ServerCallContext context)
    {
        // The revoke envelope also carries the originating request id and a scope summary, which
        // are copied into the reply.
        var envelope = await controlPlane.RevokePermissionAsync(request.GrantId, request.RevokedBy, context.CancellationToken).ConfigureAwait(false);
        return new RevokePermissionReply
        {
            SchemaVersion = envelope.SchemaVersion,
            GrantId = envelope.GrantId,
            RequestId = envelope.RequestId,
            RevokedUtc = Google.Protobuf.WellKnownTypes.Timestamp.FromDateTimeOffset(envelope.RevokedUtc),
            ScopeSummary = envelope.ScopeSummary
        };
    }

    public override async Task<GetFeatureFlagsReply> GetFeatureFlags(GetFeatureFlagsRequest request, ServerCallContext context)
    {
        var flags = await controlPlane.GetFeatureFlagsAsync(context.CancellationToken).ConfigureAwait(false);
        var reply = new GetFeatureFlagsReply();
        reply.Flags.AddRange(flags.Select(GaldeVoAgentGrpcMapper.ToProto));
        return reply;
    }
}
