/*
 * Enums for a local model provider turn, a worker session's state and worker stream event kinds,
 * each written to JSON by name. Each enum's first member, Blocked or SessionStarted, is its
 * default.
 */
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

#pragma warning disable CS0618

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelProviderTurnOutcome
{
    Blocked,
    RuntimeApprovalRequired,
    WorkerApprovalRequired,
    WorkerStartBlocked,
    StreamingReady,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelWorkerSessionState
{
    Blocked,
    Ready,
    Streaming,
    Completed,
    Cancelled,
    Failed,
}

/// <summary>
/// Progress and Warning come after Error, so their numbers are 6 and 7 and do not follow the
/// session's order of events.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelWorkerStreamEventKind
{
    SessionStarted,
    Token,
    Completed,
    Cancelled,
    Blocked,
    Error,
    Progress,
    Warning,
}
#pragma warning restore CS0618
