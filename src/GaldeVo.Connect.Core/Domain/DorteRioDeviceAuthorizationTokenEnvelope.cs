using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Status is "pending", "approved" or "issued"; only "approved" must carry an access token.
/// </summary>
public sealed record DorteRioDeviceAuthorizationTokenEnvelope
{
    [JsonPropertyName("status")]
    public string Status { get; init; } = string.Empty;

    [JsonPropertyName("access_token")]
    public string AccessToken { get; init; } = string.Empty;
}
