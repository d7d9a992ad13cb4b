/*
 * Declares the remote connect client. ClaimAsync turns a handoff into a DorteRioConnectedSession.
 * Each later session call takes that session object as its first argument: appending events,
 * publishing agent activity, checking in, fetching work items and acknowledging instructions.
 * Device authorization is a separate two-step pair that takes no session.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IDorteRioConnectClient
{
    DorteRioConnectBoundary GetBoundary();

    /// <summary>
    /// The advertised endpoint is optional and defaults to null; the app version and instance label
    /// are required strings.
    /// </summary>
    Task<DorteRioConnectedSession> ClaimAsync(
        DorteRioHandoff handoff,
        string appVersion,
        string appInstanceLabel,
        DorteRioAdvertisedEndpoint? advertisedEndpoint = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The envelope this returns is the input type of CompleteDeviceAuthorizationAsync, which turns
    /// it into a token envelope.
    /// </summary>
    Task<DorteRioDeviceAuthorizationEnvelope> StartDeviceAuthorizationAsync(
        string clientName,
        CancellationToken cancellationToken = default);

    Task<DorteRioDeviceAuthorizationTokenEnvelope> CompleteDeviceAuthorizationAsync(
        DorteRioDeviceAuthorizationEnvelope authorization,
        CancellationToken cancellationToken = default);

    Task<DorteRioSessionEventEnvelope> AppendEventAsync(
        DorteRioConnectedSession session,
        DorteRioSessionEventCreate sessionEvent,
        CancellationToken cancellationToken = default);

    Task<DorteRioAgentActivity> PublishAgentActivityAsync(
        DorteRioConnectedSession session,
        DorteRioAgentActivitySnapshot activity,
        CancellationToken cancellationToken = default);

    Task<DorteRioCheckInEnvelope> CheckInAsync(
        DorteRioConnectedSession session,
        DorteRioCheckInRequest checkIn,
        CancellationToken cancellationToken = default);

    Task<DorteRioWorkItemsEnvelope> GetWorkItemsAsync(
        DorteRioConnectedSession session,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The instruction is named by its id, and the call returns a DorteRioInstruction rather than
    /// an envelope.
    /// </summary>
    Task<DorteRioInstruction> AcknowledgeInstructionAsync(
        DorteRioConnectedSession session,
        string instructionId,
        DorteRioInstructionAckRequest acknowledgement,
        CancellationToken cancellationToken = default);
}
