using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Outbound agent activity body; the client cleans every field before it is sent.
/// </summary>
public sealed record DorteRioAgentActivitySnapshot
{
    [JsonPropertyName("agent_status")]
    public string AgentStatus { get; init; } = "running";

    [JsonPropertyName("headline")]
    public string Headline { get; init; } = string.Empty;

    [JsonPropertyName("detail")]
    public string Detail { get; init; } = string.Empty;

    [JsonPropertyName("active_app")]
    public string ActiveApp { get; init; } = string.Empty;

    /// <summary>
    /// Null means no progress is reported.
    /// </summary>
    [JsonPropertyName("progress_percent")]
    public int? ProgressPercent { get; init; }

    [JsonPropertyName("needs_attention")]
    public bool NeedsAttention { get; init; }

    [JsonPropertyName("risk_level")]
    public string RiskLevel { get; init; } = "none";

    [JsonPropertyName("evidence")]
    public Dictionary<string, string> Evidence { get; init; } = [];
}
