/*
 * Turns an agent inbox request into the notification payload shown for it, choosing the text by
 * the request's status. A connected request gets a DorteRio title and a body naming the plugin
 * install as the consent boundary. Any other status keeps the default title, with a body saying
 * that runtime endpoint access stays disabled.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record AgentInboxNotificationPayload
{
    [Display(Name = "Title")]
    public string Title { get; init; } = "Demo agent request pending";
    [Display(Name = "Body")]
    public string Body { get; init; } = string.Empty;
    [Display(Name = "Request")]
    public string RequestId { get; init; } = string.Empty;
    [Display(Name = "Scenario Key")]
    public string ScenarioKey { get; init; } = string.Empty;
    [Display(Name = "Action")]
    public string Action { get; init; } = "open-agent-inbox-request";
}

public static class AgentInboxNotificationPayloadFactory
{
    public static AgentInboxNotificationPayload Create(AgentInboxRequest request)
    {
        // Throws ArgumentNullException for a null request instead of returning a payload.
        ArgumentNullException.ThrowIfNull(request);

        if (request.Status == AgentInboxRequestStatus.Connected)
        {
            return new AgentInboxNotificationPayload
            {
                Title = "DorteRio session connected",
                Body = $"{request.RequestType}. Separate DorteRio.com plugin install is the remote access consent boundary.",
                RequestId = request.RequestId,
                ScenarioKey = request.ScenarioKey
            };
        }

        // Title and Action keep their defaults here, and Action is not overridden in either
        // branch.
        return new AgentInboxNotificationPayload
        {
            Body = $"{request.RequestType}. Runtime endpoint access remains disabled.",
            RequestId = request.RequestId,
            ScenarioKey = request.ScenarioKey
        };
    }
}
