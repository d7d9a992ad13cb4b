using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Target of a permission request; only an app identity can lead to auto-approval, a category on
/// its own is always refused.
/// </summary>
public sealed record LocalTrustedAutoApprovalRequestTarget
{
    [Display(Name = "App ID")]
    public string AppId { get; init; } = string.Empty;

    [Display(Name = "Category ID")]
    public string CategoryId { get; init; } = string.Empty;

    [Display(Name = "Has Target")]
    public bool HasTarget => !string.IsNullOrWhiteSpace(AppId) || !string.IsNullOrWhiteSpace(CategoryId);

    [Display(Name = "Target Summary")]
    public string TargetSummary => AppId.Length > 0 ? CategoryId.Length > 0
            ? "App " + AppId + "; category " + CategoryId
            : "App " + AppId : CategoryId.Length > 0
            ? "Category " + CategoryId
            : "No trusted auto-approval target";

    /// <summary>
    /// Both IDs pass through the policy normalizers so summaries and lookups see the same form.
    /// </summary>
    public static LocalTrustedAutoApprovalRequestTarget Create(
        string? appIdOrProcessName = null,
        string? categoryId = null)
    {
        return new LocalTrustedAutoApprovalRequestTarget
        {
            AppId = LocalTrustedAutoApprovalPolicy.NormalizeAppId(appIdOrProcessName),
            CategoryId = LocalTrustedAutoApprovalPolicy.NormalizeCategoryId(categoryId)
        };
    }

    public LocalTrustedAutoApprovalDecision Evaluate(LocalTrustedAutoApprovalPolicy policy)
    {
        ArgumentNullException.ThrowIfNull(policy);

        // App identity is checked first, so when both are set the category is ignored and the
        // policy alone decides.
        if (!string.IsNullOrWhiteSpace(AppId))
        {
            return policy.IsAppAutoApproved(AppId);
        }

        // A category comes from the caller, so it never auto-approves without a trusted executable
        // identity.
        if (!string.IsNullOrWhiteSpace(CategoryId))
        {
            return new LocalTrustedAutoApprovalDecision
            {
                IsAutoApproved = false,
                MatchedBy = "app-identity-required",
                RiskLevel = "Unknown",
                RiskWarning = "A caller-supplied category cannot auto-approve a permission request without a trusted executable identity."
            };
        }

        return new LocalTrustedAutoApprovalDecision
        {
            IsAutoApproved = false,
            MatchedBy = "no-target",
            RiskLevel = "Unknown",
            RiskWarning = "The permission request did not include an app or category target for trusted auto approval."
        };
    }
}
