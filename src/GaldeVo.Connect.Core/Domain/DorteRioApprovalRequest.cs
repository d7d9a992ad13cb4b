/*
 * JSON shapes for creating a DorteRio approval request and for the reply that wraps the created
 * request, each property bound to a snake_case wire name. A create payload left unset still sends
 * the default review wording and a medium risk level.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

public sealed record DorteRioApprovalRequestCreate
{
    [JsonPropertyName("title")]
    public string Title { get; init; } = "DorteRio review item";

    [JsonPropertyName("summary")]
    public string Summary { get; init; } = "GaldeVo Connect recorded a legacy DorteRio review item.";

    [JsonPropertyName("requested_action")]
    public string RequestedAction { get; init; } = "Review the requested action.";

    [JsonPropertyName("risk_level")]
    public string RiskLevel { get; init; } = "medium";

    /// <summary>
    /// Starts as an empty dictionary, so an item with no evidence serializes as an empty JSON
    /// object rather than null.
    /// </summary>
    [JsonPropertyName("evidence")]
    public Dictionary<string, string> Evidence { get; init; } = [];
}

public sealed record DorteRioApprovalRequestEnvelope
{
    [JsonPropertyName("ok")]
    public bool Ok { get; init; }

    /// <summary>
    /// Nullable, so a reply that omits approval_request or sends null deserializes with this left
    /// null, whatever Ok says.
    /// </summary>
    [JsonPropertyName("approval_request")]
    public DorteRioApprovalRequest? ApprovalRequest { get; init; }
}
