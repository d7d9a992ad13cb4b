/*
 * Records that define the JSON bodies of a check-in, a claim and a device-authorization exchange,
 * plus one result record for an active session check-in. Fixed snake_case keys come from
 * JsonPropertyName attributes for System.Text.Json. The check-in and claim requests both send an
 * app version, an instance label and an optional advertised endpoint, and both envelopes answer
 * with an ok flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Fields missing from incoming JSON keep their initializers: Scheme stays "https", Port stays 0
/// and the strings stay empty.
/// </summary>
public sealed record DorteRioAdvertisedEndpoint
{
    [JsonPropertyName("host")]
    public string Host { get; init; } = string.Empty;

    [JsonPropertyName("port")]
    public int Port { get; init; }

    [JsonPropertyName("scheme")]
    public string Scheme { get; init; } = "https";

    [JsonPropertyName("public_base_url")]
    public string PublicBaseUrl { get; init; } = string.Empty;
}

public sealed record DorteRioCheckInRequest
{
    [JsonPropertyName("receiving_remote_messages")]
    public bool ReceivingRemoteMessages { get; init; }

    [JsonPropertyName("app_version")]
    public string AppVersion { get; init; } = string.Empty;

    [JsonPropertyName("app_instance_label")]
    public string AppInstanceLabel { get; init; } = "GaldeVo Connect";

    [JsonPropertyName("advertised_endpoint")]
    public DorteRioAdvertisedEndpoint? AdvertisedEndpoint { get; init; }
}

public sealed record DorteRioCheckInEnvelope
{
    [JsonPropertyName("ok")]
    public bool Ok { get; init; }

    [JsonPropertyName("receiving_remote_messages")]
    public bool ReceivingRemoteMessages { get; init; }

    [JsonPropertyName("connect_endpoint")]
    public DorteRioAdvertisedEndpoint? ConnectEndpoint { get; init; }

    /// <summary>
    /// Kept as the raw string from the JSON rather than parsed, unlike CheckedInUtc in the result
    /// record below.
    /// </summary>
    [JsonPropertyName("checked_in_at_utc")]
    public string CheckedInAtUtc { get; init; } = string.Empty;
}

/// <summary>
/// Uses Display names as labels instead of JsonPropertyName, so unlike the other records its
/// serialized keys are not pinned to snake_case.
/// </summary>
public sealed record DorteRioActiveSessionCheckInResult
{
    [Display(Name = "Local Request")]
    public string LocalRequestId { get; init; } = string.Empty;

    [Display(Name = "Remote Session")]
    public string RemoteSessionId { get; init; } = string.Empty;

    [Display(Name = "Receiving Remote Messages")]
    public bool ReceivingRemoteMessages { get; init; }

    [Display(Name = "Checked In UTC")]
    public DateTimeOffset CheckedInUtc { get; init; }

    /// <summary>
    /// Starts as an empty snapshot rather than null.
    /// </summary>
    [Display(Name = "Session")]
    public DorteRioActiveSessionSnapshot Session { get; init; } = new();
}

public sealed record DorteRioClaimRequest
{
    [JsonPropertyName("nonce")]
    public string Nonce { get; init; } = string.Empty;

    [JsonPropertyName("app_version")]
    public string AppVersion { get; init; } = string.Empty;

    [JsonPropertyName("app_instance_label")]
    public string AppInstanceLabel { get; init; } = "GaldeVo Connect";

    [JsonPropertyName("advertised_endpoint")]
    public DorteRioAdvertisedEndpoint? AdvertisedEndpoint { get; init; }
}

public sealed record DorteRioClaimEnvelope
{
    [JsonPropertyName("ok")]
    public bool Ok { get; init; }

    /// <summary>
    /// Stays empty when the response omits the token, so Ok and this value are read separately.
    /// </summary>
    [JsonPropertyName("app_bearer_token")]
    public string AppBearerToken { get; init; } = string.Empty;

    [JsonPropertyName("events_url")]
    public string EventsUrl { get; init; } = string.Empty;
}

public sealed record DorteRioDeviceAuthorizationRequest
{
    [JsonPropertyName("client_name")]
    public string ClientName { get; init; } = "GaldeVo Connect";
}
