/*
 * Records an approved permission request as a grant and answers whether it is still in force.
 * FromRequest copies the request's identity, type, scope, auto-approval IDs and expiry, and adds
 * the approval time. IsActive and IsActiveAt then read revocation and expiry from that copy.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

public sealed record LocalPermissionGrant
{
    [Display(Name = "Grant")]
    public string GrantId { get; init; } = string.Empty;

    [Display(Name = "Request")]
    public string RequestId { get; init; } = string.Empty;

    [Display(Name = "Requested By")]
    public string RequestedBy { get; init; } = string.Empty;

    [Display(Name = "Scope")]
    public LocalPermissionScope Scope { get; init; } = new FolderReadScope();

    [Display(Name = "Request Type")]
    public string RequestType { get; init; } = string.Empty;

    [Display(Name = "Trusted Auto Approval App ID")]
    public string TrustedAutoApprovalAppId { get; init; } = string.Empty;

    [Display(Name = "Trusted Auto Approval Category ID")]
    public string TrustedAutoApprovalCategoryId { get; init; } = string.Empty;

    [Display(Name = "Approved Utc")]
    public DateTimeOffset ApprovedUtc { get; init; }

    [Display(Name = "Expires Utc")]
    public DateTimeOffset ExpiresUtc { get; init; }

    [Display(Name = "Revoked Utc")]
    public DateTimeOffset? RevokedUtc { get; init; }

    [Display(Name = "Scope Summary")]
    public string ScopeSummary => Scope.ToScopeSummary();

    /// <summary>
    /// Checks revocation only; ExpiresUtc plays no part here.
    /// </summary>
    [Display(Name = "Is Active")]
    public bool IsActive => !this.RevokedUtc.HasValue;

    /// <summary>
    /// Active only when never revoked and the expiry is strictly later than observedUtc; with
    /// ExpiresUtc at 10:00 and observedUtc at 10:00 it returns false.
    /// </summary>
    public bool IsActiveAt(DateTimeOffset observedUtc)
    {
        return !this.RevokedUtc.HasValue && this.ExpiresUtc > observedUtc;
    }

    /// <summary>
    /// Derives GrantId by prefixing the request ID, so request "r1" yields "grant-r1"; RevokedUtc
    /// is left null, so a new grant starts unrevoked.
    /// </summary>
    public static LocalPermissionGrant FromRequest(LocalPermissionRequest request, DateTimeOffset approvedUtc)
    {
        return new LocalPermissionGrant
        {
            GrantId = $"grant-{request.RequestId}",
            RequestId = request.RequestId,
            RequestedBy = request.RequestedBy,
            RequestType = request.RequestType,
            Scope = request.Scope,
            TrustedAutoApprovalAppId = request.TrustedAutoApprovalAppId,
            TrustedAutoApprovalCategoryId = request.TrustedAutoApprovalCategoryId,
            ApprovedUtc = approvedUtc,
            ExpiresUtc = request.ExpiresUtc
        };
    }
}
