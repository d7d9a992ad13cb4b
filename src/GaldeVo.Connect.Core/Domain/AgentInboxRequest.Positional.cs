namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// One inbox entry. DecidedUtc is nullable, so a request with no decision time can be represented,
/// while DecidedBy is always a non-null string.
/// </summary>
public sealed record AgentInboxRequest(
    string RequestId,
    string ProjectId,
    string ProjectName,
    string Capability,
    string RequestedPath,
    AgentInboxRequestStatus Status,
    DateTimeOffset CreatedUtc,
    DateTimeOffset ExpireUtc,
    AgentInboxRequestDecision Decision,
    string DecidedBy,
    DateTimeOffset? DecidedUtc)
{
    /// <summary>
    /// This is an init property outside the positional list, so it does not change the constructor.
    /// It is empty, not null, when not set.
    /// </summary>
    public string DecisionNote { get; init; } = string.Empty;
}

/// <summary>
/// ExpirationWindow is a duration, not an instant, so an expiry time has to be derived from it. For
/// example, a 15-minute window starting at 10:00 UTC gives 10:15 UTC.
/// </summary>
public sealed record AgentInboxScenario(
    string Key,
    string Title,
    string DisplayName,
    string RequestedPath,
    string Description,
    TimeSpan ExpirationWindow);
