/*
 * Describes a permission request as a record whose values are set at creation and changed only by
 * copying. WithDecision returns a copy with a new status and decision. The scope and auto-approval
 * summaries are recomputed from current values each time they are read.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

/// <summary>
/// Represents a mocked GaldeVo Connect permission request.
/// </summary>
public sealed record LocalPermissionRequest
{
    [Display(Name = "Schema Version")]
    public string SchemaVersion { get; init; } = "1.0";

    [Display(Name = "Request")]
    public string RequestId { get; init; } = string.Empty;

    [Display(Name = "Requested By")]
    public string RequestedBy { get; init; } = "GaldeVo Connect Mock UI";

    [Display(Name = "Created Utc")]
    public DateTimeOffset CreatedUtc { get; init; }

    [Display(Name = "Expires Utc")]
    public DateTimeOffset ExpiresUtc { get; init; }

    [Display(Name = "Request Type")]
    public string RequestType { get; init; } = string.Empty;

    [Display(Name = "Scope")]
    public LocalPermissionScope Scope { get; init; } = new FolderReadScope();

    [Display(Name = "Risk Summary")]
    public string RiskSummary { get; init; } = string.Empty;

    [Display(Name = "Redaction Policy")]
    public RedactionPolicy RedactionPolicy { get; init; } = RedactionPolicy.Default();

    /// <summary>
    /// Defaults to true, so a request built without setting it asks for approval.
    /// </summary>
    [Display(Name = "Approval Required")]
    public bool ApprovalRequired { get; init; } = true;

    [Display(Name = "Trusted Auto Approval App ID")]
    public string TrustedAutoApprovalAppId { get; init; } = string.Empty;

    [Display(Name = "Trusted Auto Approval Category ID")]
    public string TrustedAutoApprovalCategoryId { get; init; } = string.Empty;

    /// <summary>
    /// Built afresh on each read from the two ID properties, so it follows whatever values the
    /// record holds.
    /// </summary>
    [Display(Name = "Trusted Auto Approval Target")]
    public string TrustedAutoApprovalTargetSummary =>
        LocalTrustedAutoApprovalRequestTarget.Create(this.TrustedAutoApprovalAppId, this.TrustedAutoApprovalCategoryId).TargetSummary;

    [Display(Name = "Requested Scope")]
    public string ScopeSummary => Scope.ToScopeSummary();

    /// <summary>
    /// New requests start as Pending with no decision until WithDecision replaces both.
    /// </summary>
    [Display(Name = "Status")]
    public PermissionRequestStatus Status { get; init; } = PermissionRequestStatus.Pending;

    [Display(Name = "Decision")]
    public ApprovalDecision Decision { get; init; } = ApprovalDecision.None;

    /// <summary>
    /// Uses a with-expression, so the original record is left unchanged and callers must keep the
    /// returned copy.
    /// </summary>
    public LocalPermissionRequest WithDecision(PermissionRequestStatus status, ApprovalDecision decision)
    {
        return this with
        {
            Status = status,
            Decision = decision
        };
    }
}
