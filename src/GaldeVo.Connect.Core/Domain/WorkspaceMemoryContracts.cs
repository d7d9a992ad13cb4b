/*
 * Defines immutable records for a workspace-memory POST confirmation response: an envelope with
 * routing, visibility and query fields, plus optional nested event and submission metadata. String
 * properties default to empty rather than null. The envelope derives an effective memory event id
 * and persisted flag from whichever of its three id sources is filled.
 */
namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Bounded metadata returned by the workspace-memory Agent Message Box POST confirmation route.
/// </summary>
public sealed record MemoryEndpointsPostConfirmationEvent
{
    public string EventId { get; init; } = string.Empty;
    public string WorkspaceId { get; init; } = string.Empty;
    public string ActorAgentId { get; init; } = string.Empty;
    public string Scope { get; init; } = string.Empty;
    public string ScopeId { get; init; } = string.Empty;
    public string MemoryType { get; init; } = string.Empty;
    public string ReviewStatus { get; init; } = string.Empty;
    public string PromotionState { get; init; } = string.Empty;
    /// <summary>
    /// Nullable so that an unset value stays null, distinct from an explicit false.
    /// </summary>
    public bool? ValuesRedacted { get; init; }
}

/// <summary>
/// Nested POST confirmation submission metadata; intentionally omits content and transcript text.
/// </summary>
public sealed record MemoryEndpointsPostConfirmationSubmission
{
    public string MemoryEventId { get; init; } = string.Empty;
    public string Scope { get; init; } = string.Empty;
    public string MemoryType { get; init; } = string.Empty;
    public string ReviewStatus { get; init; } = string.Empty;
    public string PromotionState { get; init; } = string.Empty;
    public bool? ValuesRedacted { get; init; }
    public bool RawPayloadExposed { get; init; }
}

/// <summary>
/// Workspace-memory POST confirmation response.
/// </summary>
public sealed record MemoryEndpointsPostConfirmationEnvelope
{
    public bool Ok { get; init; }
    public bool Persisted { get; init; }
    public bool VisibleToSender { get; init; }
    public bool VisibleToTarget { get; init; }
    public string CanonicalRoomId { get; init; } = string.Empty;
    public string CanonicalTargetAgentId { get; init; } = string.Empty;
    public string MessageId { get; init; } = string.Empty;
    public string MemoryEventId { get; init; } = string.Empty;
    public MemoryEndpointsPostConfirmationEvent? Event { get; init; }
    public MemoryEndpointsPostConfirmationSubmission? Submission { get; init; }
    public string NotificationId { get; init; } = string.Empty;
    public string TranscriptQueryUrl { get; init; } = string.Empty;
    public string InboxQueryUrl { get; init; } = string.Empty;
    public bool? ValuesRedacted { get; init; }
    public bool RawCredentialExposed { get; init; }
    public bool RawPayloadExposed { get; init; }
    public bool SafeNoOp { get; init; }

    /// <summary>
    /// Falls back in order: top-level MemoryEventId, then Submission.MemoryEventId, then
    /// Event.EventId, then empty. JsonIgnore keeps this derived value out of System.Text.Json
    /// output. Only Event.EventId is returned without a blank check.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string EffectiveMemoryEventId => string.IsNullOrWhiteSpace(MemoryEventId) ? (!string.IsNullOrWhiteSpace(Submission?.MemoryEventId) ? Submission!.MemoryEventId : Event?.EventId ?? string.Empty) : MemoryEventId;

    /// <summary>
    /// Treats any resolved event id as proof of persistence. For example, Persisted false,
    /// MemoryEventId empty, Submission null and Event.EventId "e1" give true.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool EffectivePersisted => Persisted || !string.IsNullOrWhiteSpace(EffectiveMemoryEventId);
}
