/*
 * Records for a JSON exchange of instructions and approval requests, each property bound to a
 * snake_case wire name, with envelope records wrapping results behind an ok flag. Timestamps stay
 * as strings, so no date parsing or time-zone conversion happens here.
 */
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Status is free text rather than an enum, so any status value the other side sends passes through
/// unchanged.
/// </summary>
public sealed record DorteRioInstruction
{
    [JsonPropertyName("id")]
    public string Id { get; init; } = string.Empty;

    [JsonPropertyName("instruction_text")]
    public string InstructionText { get; init; } = string.Empty;

    [JsonPropertyName("status")]
    public string Status { get; init; } = string.Empty;

    /// <summary>
    /// Nullable, unlike the other strings here, so a missing or null message stays null rather than
    /// empty.
    /// </summary>
    [JsonPropertyName("app_message")]
    public string? AppMessage { get; init; }

    [JsonPropertyName("created_at_utc")]
    public string CreatedAtUtc { get; init; } = string.Empty;

    [JsonPropertyName("updated_at_utc")]
    public string UpdatedAtUtc { get; init; } = string.Empty;
}

public sealed record DorteRioApprovalRequest
{
    [JsonPropertyName("id")]
    public string Id { get; init; } = string.Empty;

    [JsonPropertyName("title")]
    public string Title { get; init; } = string.Empty;

    [JsonPropertyName("summary")]
    public string Summary { get; init; } = string.Empty;

    [JsonPropertyName("requested_action")]
    public string RequestedAction { get; init; } = string.Empty;

    [JsonPropertyName("risk_level")]
    public string RiskLevel { get; init; } = string.Empty;

    [JsonPropertyName("status")]
    public string Status { get; init; } = string.Empty;

    [JsonPropertyName("decision_note")]
    public string? DecisionNote { get; init; }

    /// <summary>
    /// Each value stays an undecoded JsonElement, so evidence of any JSON shape (object, array,
    /// number) is held without a matching C# type; readers must check ValueKind before reading a
    /// value.
    /// </summary>
    [JsonPropertyName("evidence")]
    public Dictionary<string, System.Text.Json.JsonElement> Evidence { get; init; } = new();

    [JsonPropertyName("created_at_utc")]
    public string CreatedAtUtc { get; init; } = string.Empty;

    [JsonPropertyName("updated_at_utc")]
    public string UpdatedAtUtc { get; init; } = string.Empty;

    /// <summary>
    /// Nullable, so it can be null while the other timestamps are set.
    /// </summary>
    [JsonPropertyName("decided_at_utc")]
    public string? DecidedAtUtc { get; init; }
}

/// <summary>
/// Absent lists deserialize as empty, so callers can enumerate them without null checks.
/// They are settable, because the source-generated reader sets an absent init-only list to null.
/// </summary>
public sealed record DorteRioWorkItemsEnvelope
{
    [JsonPropertyName("ok")]
    public bool Ok { get; init; }

    [JsonPropertyName("instructions")]
    public List<DorteRioInstruction> Instructions { get; set; } = [];

    [JsonPropertyName("approval_requests")]
    public List<DorteRioApprovalRequest> ApprovalRequests { get; set; } = [];
}

/// <summary>
/// Status starts as "received", so a request built without setting it still reports receipt.
/// </summary>
public sealed record DorteRioInstructionAckRequest
{
    [JsonPropertyName("status")]
    public string Status { get; init; } = "received";

    [JsonPropertyName("message")]
    public string Message { get; init; } = string.Empty;
}

public sealed record DorteRioInstructionAckEnvelope
{
    /// <summary>
    /// A bool left unset stays false, so a response without "ok" reads as not ok.
    /// </summary>
    [JsonPropertyName("ok")]
    public bool Ok { get; init; }

    /// <summary>
    /// Null when the response has no "instruction", so check it as well as Ok.
    /// </summary>
    [JsonPropertyName("instruction")]
    public DorteRioInstruction? Instruction { get; init; }
}

public sealed record DorteRioAgentActivityEnvelope
{
    [JsonPropertyName("ok")]
    public bool Ok { get; init; }

    /// <summary>
    /// DorteRioAgentActivity is declared elsewhere; null when the response has no
    /// "agent_activity".
    /// </summary>
    [JsonPropertyName("agent_activity")]
    public DorteRioAgentActivity? AgentActivity { get; init; }
}
