using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Result of checking whether a DorteRio-originated protected action
/// may execute on this endpoint.
/// </summary>
public sealed record DorteRioActionAuthorizationResult
{
    /// <summary>
    /// Authorization status.
    /// approved means execution is authorized.
    /// pending means owner approval is still required.
    /// blocked means policy rejected execution.
    /// </summary>
    [Display(Name = "Status")]
    public string Status { get; init; } = "blocked";

    /// <summary>
    /// True only for the exact lowercase value "approved" under an ordinal comparison, so
    /// "Approved" or any unknown status counts as not approved.
    /// </summary>
    [Display(Name = "Approved")]
    public bool IsApproved => string.Equals(Status, "approved", StringComparison.Ordinal);

    /// <summary>
    /// Also needs an exact lowercase ordinal match; a default record reports neither approved nor
    /// pending, because Status starts as "blocked".
    /// </summary>
    [Display(Name = "Pending")]
    public bool IsPending => string.Equals(Status, "pending", StringComparison.Ordinal);

    [Display(Name = "Auto Approved")]
    public bool AutoApproved { get; init; }

    /// <summary>
    /// Empty unless a permission request was made for this action.
    /// </summary>
    [Display(Name = "Permission Request ID")]
    public string PermissionRequestId { get; init; } = string.Empty;

    [Display(Name = "Display Message")]
    public string DisplayMessage { get; init; } =
        "The protected remote action is not authorized.";

    /// <summary>
    /// Action scope used by a dorterio-originated remote session.
    /// </summary>
    [Display(Name = "Scope")]
    public RemoteDesktopActionScope Scope { get; init; } = new();
}
