using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Redacted memory search response shape used by the bounded MemoryEndpoints read path.
/// </summary>
/// <remarks>
/// This model is intentionally content-safe. It preserves only explicit search items and does not expose raw memory payloads,
/// credentials, or agent .json files.
/// </remarks>
public sealed record MemoryEndpointsSearchEnvelope
{
    public MemoryEndpointsSearchEnvelope()
    {
        // All three lists start empty, so EffectiveItems and HasAcceptedSearchShape can read Count
        // without a null check when a reply omits a list.
        // The lists are settable, not init-only: the source-generated reader passes every init-only
        // member through the object initializer and so sets a list that the reply omits to null.
        Items = new List<MemoryEndpointsSearchItem>();
        Results = new List<MemoryEndpointsSearchItem>();
        Memories = new List<MemoryEndpointsSearchItem>();
    }

    /// <summary>
    /// Ok alone makes the shape accepted, even with no count and no items.
    /// </summary>
    public bool Ok { get; init; }

    /// <summary>
    /// Nullable so that a missing count differs from zero; a present Count of 0 still marks the
    /// reply as an accepted search shape.
    /// </summary>
    public int? Count { get; init; }

    /// <summary>
    /// Items wins over Results and Memories whenever it is non-empty, so a reply filling several
    /// lists shows only one of them.
    /// </summary>
    public List<MemoryEndpointsSearchItem> Items { get; set; }

    public List<MemoryEndpointsSearchItem> Results { get; set; }

    /// <summary>
    /// Memories is returned as the fallback even when empty, so EffectiveItems is never null.
    /// </summary>
    public List<MemoryEndpointsSearchItem> Memories { get; set; }

    /// <summary>
    /// Nullable so that an absent redaction flag stays distinct from an explicit false.
    /// </summary>
    public bool? ValuesRedacted { get; init; }

    public bool RawCredentialExposed { get; init; }

    public bool RawPayloadExposed { get; init; }

    /// <summary>
    /// Gets the first matching explicit search collection in deterministic preference order.
    /// </summary>
    [JsonIgnore]
    public IReadOnlyList<MemoryEndpointsSearchItem> EffectiveItems =>
        Items.Count > 0 ? Items : Results.Count > 0 ? Results : Memories;

    /// <summary>
    /// Gets whether the response had an expected search shape.
    /// </summary>
    /// <remarks>
    /// A count value remains valid even when the total result count is zero.
    /// </remarks>
    [JsonIgnore]
    public bool HasAcceptedSearchShape => Ok || Count.HasValue || EffectiveItems.Count > 0;
}

/// <summary>
/// Redacted memory search item holding bounded display metadata only.
/// </summary>
public sealed record MemoryEndpointsSearchItem
{
    public MemoryEndpointsSearchItem()
    {
        // Every text field defaults to empty rather than null, so display code can read them
        // directly when a reply leaves them out.
        Id = string.Empty;
        MemoryEventId = string.Empty;
        Scope = string.Empty;
        ScopeId = string.Empty;
        MemoryType = string.Empty;
        Subject = string.Empty;
        Title = string.Empty;
        Summary = string.Empty;
        Source = string.Empty;
        SourceRef = string.Empty;
        ActorAgentId = string.Empty;
        Tags = Array.Empty<string>();
    }

    public string Id { get; init; }

    public string MemoryEventId { get; init; }

    public string Scope { get; init; }

    public string ScopeId { get; init; }

    public string MemoryType { get; init; }

    public string Subject { get; init; }

    public string Title { get; init; }

    public string Summary { get; init; }

    public string Source { get; init; }

    public string SourceRef { get; init; }

    public string ActorAgentId { get; init; }

    public IReadOnlyList<string> Tags { get; init; }
}
