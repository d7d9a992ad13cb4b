using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Agent activity as the service stores it; strings default to empty so a missing field reads as "".
/// </summary>
public sealed record DorteRioAgentActivity
{
    [JsonPropertyName("id")]
    public int Id { get; init; }

    [JsonPropertyName("agent_status")]
    public string AgentStatus { get; init; } = string.Empty;

    [JsonPropertyName("headline")]
    public string Headline { get; init; } = string.Empty;

    [JsonPropertyName("detail")]
    public string Detail { get; init; } = string.Empty;

    [JsonPropertyName("active_app")]
    public string ActiveApp { get; init; } = string.Empty;

    [JsonPropertyName("progress_percent")]
    public int? ProgressPercent { get; init; }

    [JsonPropertyName("needs_attention")]
    public bool NeedsAttention { get; init; }

    [JsonPropertyName("risk_level")]
    public string RiskLevel { get; init; } = string.Empty;

    [JsonPropertyName("updated_at_utc")]
    public string UpdatedAtUtc { get; init; } = string.Empty;
}
