/*
 * Immutable record shapes for a memory search filter and for agent and meeting-room messages, each
 * message kind split into a request form and a payload form that adds workspace and sender ids.
 * Strings default to empty and tag lists to an empty array, so unset fields are not null.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

public sealed record MemoryEndpointsSearchRequest
{
    /// <summary>
    /// Every filter field is a string, so two search records with the same field values compare
    /// equal.
    /// </summary>
    public string Query { get; init; } = string.Empty;
    public string Scope { get; init; } = string.Empty;
    public string ScopeId { get; init; } = string.Empty;
    public string MemoryType { get; init; } = string.Empty;
    public string Tag { get; init; } = string.Empty;
    public string ActorAgentId { get; init; } = string.Empty;
    public string ReviewStatus { get; init; } = string.Empty;
    public string PromotionState { get; init; } = string.Empty;
}

public sealed record MemoryEndpointsAgentMessageRequest
{
    public string TargetAgentId { get; init; } = string.Empty;
    public string SafeSummary { get; init; } = string.Empty;
    public bool ResponseRequired { get; init; }
    /// <summary>
    /// Record equality compares this list by reference, so two messages whose tags match in content
    /// but sit in different lists are unequal.
    /// </summary>
    public IReadOnlyList<string> Tags { get; init; } = Array.Empty<string>();
}

public sealed record MemoryEndpointsAgentMessagePayload
{
    public string WorkspaceId { get; init; } = string.Empty;
    public string SenderAgentId { get; init; } = string.Empty;
    public string TargetAgentId { get; init; } = string.Empty;
    public string SafeSummary { get; init; } = string.Empty;
    public bool ResponseRequired { get; init; }
    public IReadOnlyList<string> Tags { get; init; } = Array.Empty<string>();
}

public sealed record MemoryEndpointsMeetingMessageRequest
{
    public string RoomId { get; init; } = string.Empty;
    public string SafeSummary { get; init; } = string.Empty;
    public bool ResponseRequired { get; init; }
    public IReadOnlyList<string> Tags { get; init; } = Array.Empty<string>();
}

public sealed record MemoryEndpointsMeetingMessagePayload
{
    public string WorkspaceId { get; init; } = string.Empty;
    public string RoomId { get; init; } = string.Empty;
    public string SenderAgentId { get; init; } = string.Empty;
    public string SafeSummary { get; init; } = string.Empty;
    public bool ResponseRequired { get; init; }
    public IReadOnlyList<string> Tags { get; init; } = Array.Empty<string>();
}
