namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Decision starts as None and the platform name defaults to "SOLVELIA Memory". The other strings
/// default to empty, never null.
/// </summary>
public sealed record ApprovalRequest
{
    public string RequestId { get; init; } = string.Empty;

    public string RequestingPlatformName { get; init; } = "SOLVELIA Memory";

    public string WorkspaceName { get; init; } = string.Empty;

    public string RequestedCapability { get; init; } = string.Empty;

    public string RequestedPath { get; init; } = string.Empty;

    public string RequestedOperation { get; init; } = string.Empty;

    public string RequestingProcess { get; init; } = string.Empty;

    public DateTimeOffset RequestedUtc { get; init; }

    public DateTimeOffset ExpirationUtc { get; init; }

    public ApprovalDecision Decision { get; init; } = ApprovalDecision.None;

    public bool RememberExceptionRequested { get; init; }

    public string NotificationReplyAction { get; init; } = "reply";
}
