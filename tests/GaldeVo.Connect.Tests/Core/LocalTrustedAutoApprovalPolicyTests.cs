using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Tests.Core;

public sealed class LocalTrustedAutoApprovalPolicyTests
{
    /// <summary>
    /// An active policy needs both the enable flag and the machine acknowledgement. Only the
    /// browser category is listed and no app ids.
    /// </summary>
    private static LocalTrustedAutoApprovalPolicy ActivePolicy() => LocalTrustedAutoApprovalPolicy.Create(new AppSettings
    {
        TrustedAutoApprovalEnabled = true,
        TrustedAutoApprovalTrustedMachineAcknowledged = true,
        TrustedAutoApprovalApprovedCategoryIds = [LocalTrustedAutoApprovalPolicy.BrowserCategoryId],
        TrustedAutoApprovalApprovedAppIds = [],
    });

    [Fact]
    public void ActivePolicyAllowsApprovedCategoryReviewsOthersAndBlocksMalformedApps()
    {
        var policy = ActivePolicy();

        Assert.True(policy.IsAccepted);
        // No app ids are listed, so Chrome can only match through its category.
        var allow = policy.IsAppAutoApproved(@"C:\Program Files\Google\Chrome\Application\chrome.exe");
        Assert.True(allow.IsAutoApproved);
        Assert.Equal("category-allowlist", allow.MatchedBy);

        // A recognised app outside the approved categories is left for manual review, not refused.
        var review = policy.IsAppAutoApproved("powershell.exe");
        Assert.False(review.IsAutoApproved);
        Assert.Equal("manual-review", review.MatchedBy);

        // A name that is not an executable is blocked as unknown rather than reviewed.
        var block = policy.IsAppAutoApproved("not an app");
        Assert.False(block.IsAutoApproved);
        Assert.Equal("unknown-app", block.MatchedBy);
    }

    [Fact]
    public void UnlistedPasswordManagerIsACredentialVaultAndRewrittenApprovalListsAreReported()
    {
        var app = LocalTrustedAutoApprovalPolicy.ClassifyInstalledApp(LocalTrustedAutoApprovalInstalledAppCandidate.Create("1Password", "1password.exe", "running process"));
        // Both lists are written in a form the policy rewrites, which sets NormalizationApplied.
        // Enabled is not set here, so the policy is not accepted.
        var policy = LocalTrustedAutoApprovalPolicy.Create(new AppSettings { TrustedAutoApprovalApprovedCategoryIds = ["Browser"], TrustedAutoApprovalApprovedAppIds = ["Chrome.EXE"] });

        Assert.Equal(("credential-vault", "Critical"), (app.CategoryId, app.RiskLevel));
        Assert.True(policy.NormalizationApplied);
        Assert.False(policy.IsAccepted);
    }

    [Fact]
    public void EnabledPolicyApprovesNothingUntilTheMachineIsAcknowledged()
    {
        // Even with complete control on, nothing is approved until the machine is acknowledged.
        var policy = LocalTrustedAutoApprovalPolicy.Create(new AppSettings
        {
            TrustedAutoApprovalEnabled = true,
            TrustedAutoApprovalCompleteControlEnabled = true,
        });

        var decision = policy.IsCategoryAutoApproved(LocalTrustedAutoApprovalPolicy.BrowserCategoryId);

        Assert.False(decision.IsAutoApproved);
        Assert.Equal("inactive", decision.MatchedBy);
        Assert.Equal("Acknowledgement Required", policy.StatusLabel);
    }
}
