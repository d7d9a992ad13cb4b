using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Serializes to a JSON object with a single device_code field.
/// </summary>
public sealed record DorteRioDeviceAuthorizationTokenRequest
{
    [JsonPropertyName("device_code")]
    public string DeviceCode { get; init; } = string.Empty;
}
