/*
 * Permission vocabulary: an approval decision enum and a request status enum, both with explicit
 * values, and dotted string constants naming permission request types.
 */
namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// None is 0, so an unset decision reads as None. The numbers are fixed, so adding a member at the
/// end keeps existing values.
/// </summary>
public enum ApprovalDecision
{
    None = 0,
    Approved = 1,
    Denied = 2,
    Revoked = 3,
    Blocked = 4,
    NotRequired = 5,
    Required = 6,
    Reviewed = 7,
}

/// <summary>
/// Pending is 0 and so is the default status. Revoked and Blocked have different numbers here than
/// in ApprovalDecision.
/// </summary>
public enum PermissionRequestStatus
{
    Pending = 0,
    Approved = 1,
    Denied = 2,
    Revoked = 3,
    Expired = 4,
    Blocked = 5,
}

public static class PermissionRequestTypes
{
    public const string FolderRead = "folder.read";
    public const string LocalhostFetch = "localhost.fetch";
    public const string CommandExecution = "command.execution";
    public const string RemoteDesktopAction = "remote.desktopAction";
    public const string PrivateNetworkCidr = "privateNetwork.cidr";
}
