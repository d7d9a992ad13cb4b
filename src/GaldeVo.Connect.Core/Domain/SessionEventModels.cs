/*
 * JSON shapes for a session event: the payload sent to record one, a single event as returned, and
 * the reply that wraps a list of events. Sent evidence is string-only, while returned evidence
 * keeps each value as raw JSON.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

public sealed record DorteRioSessionEventCreate
{
    [JsonPropertyName("event_type")]
    public string EventType { get; init; } = "updated";

    [JsonPropertyName("message")]
    public string Message { get; init; } = "GaldeVo Connect updated the session.";

    [JsonPropertyName("evidence")]
    public Dictionary<string, string> Evidence { get; init; } = [];
}

public sealed record DorteRioSessionEvent
{
    [JsonPropertyName("id")]
    public int Id { get; init; }

    [JsonPropertyName("event_type")]
    public string EventType { get; init; } = string.Empty;

    [JsonPropertyName("message")]
    public string Message { get; init; } = string.Empty;

    /// <summary>
    /// JsonElement lets returned evidence hold numbers, booleans or nested objects without failing
    /// deserialization.
    /// </summary>
    [JsonPropertyName("evidence")]
    public Dictionary<string, JsonElement> Evidence { get; init; } = [];

    /// <summary>
    /// Kept as the raw string, so no time-zone or format check happens here.
    /// </summary>
    [JsonPropertyName("created_at_utc")]
    public string CreatedAtUtc { get; init; } = string.Empty;
}

public sealed record DorteRioSessionEventEnvelope
{
    [JsonPropertyName("ok")]
    public bool Ok { get; init; }

    /// <summary>
    /// Defaults to an empty list, so a reply without "events" still yields a usable collection.
    /// </summary>
    [JsonPropertyName("events")]
    public List<DorteRioSessionEvent> Events { get; init; } = [];
}
