using System;
using Enum = System.Enum;
using Google.Protobuf.WellKnownTypes;
using GaldeVoCoreDomain = GaldeVo.Connect.Core.Domain;
using GaldeVoContracts = GaldeVo.Connect.Ipc.Contracts;

namespace GaldeVo.Connect.Ipc.Mapping;

internal static class GaldeVoAgentGrpcMapper
{
    /// <summary>
    /// Copies every status string unchanged, so it can be sent over IPC; ObservedUtc is converted
    /// with Timestamp.FromDateTimeOffset, which stores the instant in UTC.
    /// </summary>
    public static GaldeVoContracts.AgentStatusReply ToProto(GaldeVoCoreDomain.AgentStatus status)
    {
        return new GaldeVoContracts.AgentStatusReply
        {
            Status = status.Status,
            RuntimeConnectorStatus = status.RuntimeConnectorStatus,
            McpRelayStatus = status.McpRelayStatus,
            CommandExecutionStatus = status.CommandExecutionStatus,
            ObservedUtc = Timestamp.FromDateTimeOffset(status.ObservedUtc),
            McpToolExecutionStatus = status.McpToolExecutionStatus,
            ActiveTokenPollingStatus = status.ActiveTokenPollingStatus,
            PrivateNetworkScanStatus = status.PrivateNetworkScanStatus,
            EndpointReplayStatus = status.EndpointReplayStatus,
            RealFolderReadStatus = status.RealFolderReadStatus,
            RealLocalhostFetchStatus = status.RealLocalhostFetchStatus,
            ArbitraryFileAccessStatus = status.ArbitraryFileAccessStatus,
            CredentialScrapingStatus = status.CredentialScrapingStatus,
            ShellExecutionStatus = status.ShellExecutionStatus,
            IpcTransportStatus = status.IpcTransportStatus
        };
    }

    /// <summary>
    /// Inverse of the status ToProto; ToDateTimeOffset yields a zero offset, so the original offset
    /// of ObservedUtc is not kept across a round trip, only the instant.
    /// </summary>
    public static GaldeVoCoreDomain.AgentStatus ToDomain(GaldeVoContracts.AgentStatusReply reply)
    {
        return new GaldeVoCoreDomain.AgentStatus
        {
            Status = reply.Status,
            RuntimeConnectorStatus = reply.RuntimeConnectorStatus,
            McpRelayStatus = reply.McpRelayStatus,
            CommandExecutionStatus = reply.CommandExecutionStatus,
            ObservedUtc = reply.ObservedUtc.ToDateTimeOffset(),
            McpToolExecutionStatus = reply.McpToolExecutionStatus,
            ActiveTokenPollingStatus = reply.ActiveTokenPollingStatus,
            PrivateNetworkScanStatus = reply.PrivateNetworkScanStatus,
            EndpointReplayStatus = reply.EndpointReplayStatus,
            RealFolderReadStatus = reply.RealFolderReadStatus,
            RealLocalhostFetchStatus = reply.RealLocalhostFetchStatus,
            ArbitraryFileAccessStatus = reply.ArbitraryFileAccessStatus,
            CredentialScrapingStatus = reply.CredentialScrapingStatus,
            ShellExecutionStatus = reply.ShellExecutionStatus,
            IpcTransportStatus = reply.IpcTransportStatus
        };
    }

    public static GaldeVoContracts.PermissionRequestMessage ToProto(GaldeVoCoreDomain.LocalPermissionRequest request)
    {
        var proto = new GaldeVoContracts.PermissionRequestMessage
        {
            SchemaVersion = request.SchemaVersion,
            RequestId = request.RequestId,
            RequestedBy = request.RequestedBy,
            CreatedUtc = Timestamp.FromDateTimeOffset(request.CreatedUtc),
            ExpiresUtc = Timestamp.FromDateTimeOffset(request.ExpiresUtc),
            RequestType = request.RequestType,
            ScopeSummary = request.Scope.ToScopeSummary(),
            RiskSummary = request.RiskSummary,
            RedactionPolicy = request.RedactionPolicy.PolicyName,
            ApprovalRequired = request.ApprovalRequired,
            Status = request.Status.ToString(),
            ScopeType = request.Scope.ScopeType,
        };

        // Adds the scope-specific fields; fields that belong to other scope kinds keep their
        // protobuf defaults.
        WriteScope(proto, request.Scope);
        return proto;
    }

    public static GaldeVoCoreDomain.LocalPermissionRequest ToDomain(GaldeVoContracts.PermissionRequestMessage message)
    {
        // The redaction policy is rebuilt from PolicyName alone, and the scope summary is not read
        // back. An unknown or empty Status string falls back to Pending; Enum.TryParse is
        // case-sensitive here, so a lowercase name also falls back.
        return new GaldeVoCoreDomain.LocalPermissionRequest
        {
            SchemaVersion = message.SchemaVersion,
            RequestId = message.RequestId,
            RequestedBy = message.RequestedBy,
            CreatedUtc = message.CreatedUtc.ToDateTimeOffset(),
            ExpiresUtc = message.ExpiresUtc.ToDateTimeOffset(),
            RequestType = message.RequestType,
            RiskSummary = message.RiskSummary,
            RedactionPolicy = new GaldeVoCoreDomain.RedactionPolicy { PolicyName = message.RedactionPolicy },
            ApprovalRequired = message.ApprovalRequired,
            Status = Enum.TryParse<GaldeVoCoreDomain.PermissionRequestStatus>(message.Status, out var status)
                ? status
                : GaldeVoCoreDomain.PermissionRequestStatus.Pending,
            Scope = ReadScope(message),
        };
    }

    public static GaldeVoContracts.PermissionGrantMessage ToProto(GaldeVoCoreDomain.LocalPermissionGrant grant)
    {
        var proto = new GaldeVoContracts.PermissionGrantMessage
        {
            GrantId = grant.GrantId,
            RequestId = grant.RequestId,
            RequestedBy = grant.RequestedBy,
            RequestType = grant.RequestType,
            ScopeSummary = grant.Scope.ToScopeSummary(),
            ScopeType = grant.Scope.ScopeType,
            ApprovedUtc = Timestamp.FromDateTimeOffset(grant.ApprovedUtc),
            IsActive = grant.IsActive,
        };

        if (grant.RevokedUtc is not null)
        {
            proto.RevokedUtc = Timestamp.FromDateTimeOffset(grant.RevokedUtc.Value);
        }

        WriteScope(proto, grant.Scope);
        return proto;
    }

    /// <summary>
    /// The null-conditional call maps an unset RevokedUtc to null instead of a timestamp.
    /// </summary>
    public static GaldeVoCoreDomain.LocalPermissionGrant ToDomain(GaldeVoContracts.PermissionGrantMessage message)
    {
        return new GaldeVoCoreDomain.LocalPermissionGrant
        {
            GrantId = message.GrantId,
            RequestId = message.RequestId,
            RequestedBy = message.RequestedBy,
            RequestType = message.RequestType,
            Scope = ReadScope(message),
            ApprovedUtc = message.ApprovedUtc.ToDateTimeOffset(),
            RevokedUtc = message.RevokedUtc?.ToDateTimeOffset(),
        };
    }

    /// <summary>
    /// A null RequestId is sent as an empty string, because generated protobuf string setters
    /// reject null. EventType is sent as the enum name, and Decision goes through the
    /// ApprovalDecision overload of ToProto.
    /// </summary>
    public static GaldeVoContracts.AuditEventMessage ToProto(GaldeVoCoreDomain.AuditEvent auditEvent)
    {
        return new GaldeVoContracts.AuditEventMessage
        {
            EventId = auditEvent.EventId,
            EventType = auditEvent.EventType.ToString(),
            Actor = auditEvent.Actor,
            UtcTimestamp = Timestamp.FromDateTimeOffset(auditEvent.UtcTimestamp),
            RequestId = auditEvent.RequestId ?? string.Empty,
            Decision = ToProto(auditEvent.Decision),
            ScopeSummary = auditEvent.ScopeSummary,
            RedactionStatus = auditEvent.RedactionStatus,
        };
    }

    /// <summary>
    /// An unknown EventType name falls back to AppStarted. An empty or whitespace RequestId becomes
    /// null, which undoes the empty-string substitution in ToProto; a RequestId of "  " also comes
    /// back as null.
    /// </summary>
    public static GaldeVoCoreDomain.AuditEvent ToDomain(GaldeVoContracts.AuditEventMessage message)
    {
        return new GaldeVoCoreDomain.AuditEvent
        {
            EventId = message.EventId,
            EventType = Enum.TryParse<GaldeVoCoreDomain.AuditEventType>(message.EventType, out var type)
                ? type
                : GaldeVoCoreDomain.AuditEventType.AppStarted,
            Actor = message.Actor,
            UtcTimestamp = message.UtcTimestamp.ToDateTimeOffset(),
            RequestId = string.IsNullOrWhiteSpace(message.RequestId) ? null : message.RequestId,
            Decision = ToDomain(message.Decision),
            ScopeSummary = message.ScopeSummary,
            RedactionStatus = message.RedactionStatus,
        };
    }

    public static GaldeVoContracts.FeatureFlagMessage ToProto(GaldeVoCoreDomain.AppFeatureFlag flag)
    {
        return new GaldeVoContracts.FeatureFlagMessage
        {
            FeatureKey = flag.FeatureKey,
            IsEnabled = flag.IsEnabled,
            Description = flag.Description,
            StatusLabel = flag.StatusLabel,
        };
    }

    /// <summary>
    /// Only key, enabled state and description are copied back; StatusLabel keeps whatever the
    /// domain type gives it by default.
    /// </summary>
    public static GaldeVoCoreDomain.AppFeatureFlag ToDomain(GaldeVoContracts.FeatureFlagMessage message)
    {
        return new GaldeVoCoreDomain.AppFeatureFlag
        {
            FeatureKey = message.FeatureKey,
            IsEnabled = message.IsEnabled,
            Description = message.Description,
        };
    }

    /// <summary>
    /// Maps the four named contract values one to one; None and any other value, including a number
    /// outside the contract enum, become None.
    /// </summary>
    public static GaldeVoCoreDomain.ApprovalDecision ToDomain(GaldeVoContracts.ApprovalDecisionValue decision)
    {
        return decision switch
        {
            GaldeVoContracts.ApprovalDecisionValue.Approved => GaldeVoCoreDomain.ApprovalDecision.Approved,
            GaldeVoContracts.ApprovalDecisionValue.Denied => GaldeVoCoreDomain.ApprovalDecision.Denied,
            GaldeVoContracts.ApprovalDecisionValue.Revoked => GaldeVoCoreDomain.ApprovalDecision.Revoked,
            GaldeVoContracts.ApprovalDecisionValue.Blocked => GaldeVoCoreDomain.ApprovalDecision.Blocked,
            _ => GaldeVoCoreDomain.ApprovalDecision.None,
        };
    }

    /// <summary>
    /// Mirror of the contract-to-domain mapping, so a round trip keeps the four named decisions and
    /// turns anything else into None.
    /// </summary>
    public static GaldeVoContracts.ApprovalDecisionValue ToProto(GaldeVoCoreDomain.ApprovalDecision decision)
    {
        return decision switch
        {
            GaldeVoCoreDomain.ApprovalDecision.Approved => GaldeVoContracts.ApprovalDecisionValue.Approved,
            GaldeVoCoreDomain.ApprovalDecision.Denied => GaldeVoContracts.ApprovalDecisionValue.Denied,
            GaldeVoCoreDomain.ApprovalDecision.Revoked => GaldeVoContracts.ApprovalDecisionValue.Revoked,
            GaldeVoCoreDomain.ApprovalDecision.Blocked => GaldeVoContracts.ApprovalDecisionValue.Blocked,
            _ => GaldeVoContracts.ApprovalDecisionValue.None,
        };
    }

    /// <summary>
    /// The ScopeType string picks the concrete scope. Only an exact, case-sensitive
    /// "localhostFetch" or "commandExecution" matches; any other value, including empty, produces a
    /// FolderReadScope. For example, "LocalhostFetch" yields a FolderReadScope whose FolderPath is
    /// read from the message, which is empty if WriteScope wrote host fields.
    /// </summary>
    private static GaldeVoCoreDomain.LocalPermissionScope ReadScope(GaldeVoContracts.PermissionRequestMessage message)
    {
        return message.ScopeType switch
        {
            "localhostFetch" => new GaldeVoCoreDomain.LocalhostFetchScope
            {
                Host = message.Host,
                Port = message.Port,
                Path = message.Path,
            },
            "commandExecution" => new GaldeVoCoreDomain.CommandExecutionScope
            {
                LoadSessionId = message.LoadSessionId,
                WikiRootId = message.WikiRootId,
                ActionId = message.ActionId,
                GateReceiptSha256 = message.GateReceiptSha256,
                OperatorReviewRequired = message.OperatorReviewRequired,
            },
            _ => new GaldeVoCoreDomain.FolderReadScope
            {
                FolderPath = message.FolderPath,
            }
        };
    }

    /// <summary>
    /// Same selection as the request overload, duplicated because the grant message is a separate
    /// generated type; the two must be changed together.
    /// </summary>
    private static GaldeVoCoreDomain.LocalPermissionScope ReadScope(GaldeVoContracts.PermissionGrantMessage message)
    {
        return message.ScopeType switch
        {
            "localhostFetch" => new GaldeVoCoreDomain.LocalhostFetchScope
            {
                Host = message.Host,
                Port = message.Port,
                Path = message.Path,
            },
            "commandExecution" => new GaldeVoCoreDomain.CommandExecutionScope
            {
                LoadSessionId = message.LoadSessionId,
                WikiRootId = message.WikiRootId,
                ActionId = message.ActionId,
                GateReceiptSha256 = message.GateReceiptSha256,
                OperatorReviewRequired = message.OperatorReviewRequired,
            },
            _ => new GaldeVoCoreDomain.FolderReadScope
            {
                FolderPath = message.FolderPath,
            }
        };
    }

    /// <summary>
    /// Switches on the runtime type of the scope. A scope of any other class writes no fields, and
    /// ReadScope then rebuilds a FolderReadScope unless ScopeType names one of the other two kinds.
    /// </summary>
    private static void WriteScope(GaldeVoContracts.PermissionRequestMessage message, GaldeVoCoreDomain.LocalPermissionScope scope)
    {
        switch (scope)
        {
            // Only the folder path is carried for folder scopes.
            case GaldeVoCoreDomain.FolderReadScope folderScope:
                message.FolderPath = folderScope.FolderPath;
                break;
            // Host, port and path travel as three separate fields, and ReadScope puts them back
            // together under "localhostFetch".
            case GaldeVoCoreDomain.LocalhostFetchScope localhostScope:
                message.Host = localhostScope.Host;
                message.Port = localhostScope.Port;
                message.Path = localhostScope.Path;
                break;
            // All five command fields, including the review flag, must also be read in ReadScope,
            // or they are lost on the way back.
            case GaldeVoCoreDomain.CommandExecutionScope commandScope:
                message.LoadSessionId = commandScope.LoadSessionId;
                message.WikiRootId = commandScope.WikiRootId;
                message.ActionId = commandScope.ActionId;
                message.GateReceiptSha256 = commandScope.GateReceiptSha256;
                message.OperatorReviewRequired = commandScope.OperatorReviewRequired;
                break;
        }
    }

    /// <summary>
    /// Grant counterpart of the request WriteScope; it has to stay in step with the grant ReadScope
    /// so that every field written here is read back.
    /// </summary>
    private static void WriteScope(GaldeVoContracts.PermissionGrantMessage message, GaldeVoCoreDomain.LocalPermissionScope scope)
    {
        switch (scope)
        {
            case GaldeVoCoreDomain.FolderReadScope folderScope:
                message.FolderPath = folderScope.FolderPath;
                break;
            case GaldeVoCoreDomain.LocalhostFetchScope localhostScope:
                message.Host = localhostScope.Host;
                message.Port = localhostScope.Port;
                message.Path = localhostScope.Path;
                break;
            case GaldeVoCoreDomain.CommandExecutionScope commandScope:
                message.LoadSessionId = commandScope.LoadSessionId;
                message.WikiRootId = commandScope.WikiRootId;
                message.ActionId = commandScope.ActionId;
                message.GateReceiptSha256 = commandScope.GateReceiptSha256;
                message.OperatorReviewRequired = commandScope.OperatorReviewRequired;
                break;
        }
    }
}
