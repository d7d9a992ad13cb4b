/*
 * Two immutable records with init-only properties: a submit request that carries a memory event's
 * fields, and a payload that repeats those fields and adds WorkspaceId and ActorAgentId.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record MemoryEndpointsMemoryEventSubmitRequest
{
    public string Scope { get; init; } = "project";
    public string ScopeId { get; init; } = string.Empty;
    public string Title { get; init; } = "GaldeVo Connect memory update";
    public string MemoryType { get; init; } = "status";
    public string Subject { get; init; } = string.Empty;
    public string Summary { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to an empty array rather than null.
    /// </summary>
    public IReadOnlyList<string> Tags { get; init; } = Array.Empty<string>();
    public string Source { get; init; } = "galdevo-connect";
    public string SourceRef { get; init; } = string.Empty;
    /// <summary>
    /// Nullable, so an unset value differs from a confidence of zero.
    /// </summary>
    public double? Confidence { get; init; }
}

public sealed record MemoryEndpointsMemoryEventSubmitPayload
{
    public string WorkspaceId { get; init; } = string.Empty;
    public string ActorAgentId { get; init; } = string.Empty;
    public string Scope { get; init; } = "project";
    public string ScopeId { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to empty, unlike the request's Title, which has default title text.
    /// </summary>
    public string Title { get; init; } = string.Empty;
    public string MemoryType { get; init; } = "status";
    public string Subject { get; init; } = string.Empty;
    public string Summary { get; init; } = string.Empty;
    public IReadOnlyList<string> Tags { get; init; } = Array.Empty<string>();
    public string Source { get; init; } = "galdevo-connect";
    public string SourceRef { get; init; } = string.Empty;
    public double? Confidence { get; init; }
}
