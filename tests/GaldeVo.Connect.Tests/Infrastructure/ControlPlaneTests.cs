using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Security;
using GaldeVo.Connect.Infrastructure.Services;
using GaldeVo.Connect.Infrastructure.Settings;

namespace GaldeVo.Connect.Tests.Infrastructure;

public sealed class ControlPlaneTests
{
    private static (PermissionManifestService Permissions, GaldeVoControlPlane ControlPlane, JsonSettingsStore Settings) Compose(TempAppData appData)
    {
        var settings = new JsonSettingsStore(appData.PathProvider, appData.FileSystem);
        var manifestStore = new JsonPermissionManifestStore(appData.PathProvider, appData.FileSystem);
        var permissions = new PermissionManifestService(manifestStore, settings, appData.AuditLog, appData.Clock);
        return (permissions, new GaldeVoControlPlane(permissions, manifestStore, appData.AuditLog, new FeatureFlagService(), appData.Clock), settings);
    }

    [Fact]
    public async Task PermissionRequestIsDecidedAndItsGrantRevokedEachLeavingAnAuditEvent()
    {
        using var appData = new TempAppData();
        var (permissions, controlPlane, _) = Compose(appData);
        var started = appData.Clock.UtcNow();
        var request = await permissions.CreateFolderReadRequestAsync("/home/owner/Documents", "Test Agent");

        Assert.Equal(request.RequestId, Assert.Single(await controlPlane.ListPermissionRequestsAsync(pendingOnly: true)).RequestId);
        var decision = await controlPlane.SubmitPermissionDecisionAsync(request.RequestId, ApprovalDecision.Approved, "owner");
        Assert.Equal(ApprovalDecision.Approved, decision.Decision);
        Assert.Empty(await controlPlane.ListPermissionRequestsAsync(pendingOnly: true));
        var grant = Assert.Single(await controlPlane.ListApprovedGrantsAsync());
        Assert.True(grant.IsActive);

        var revocation = await controlPlane.RevokePermissionAsync(grant.GrantId, "owner");

        Assert.Equal(request.RequestId, revocation.RequestId);
        Assert.False(Assert.Single(await controlPlane.ListApprovedGrantsAsync()).IsActive);
        Assert.Equal(PermissionRequestStatus.Revoked, Assert.Single(await controlPlane.ListPermissionRequestsAsync(pendingOnly: false)).Status);
        foreach (var type in new[] { AuditEventType.PermissionRequested, AuditEventType.PermissionDecision, AuditEventType.PermissionRevoked })
        {
            Assert.Equal(request.RequestId, Assert.Single(await controlPlane.ListAuditEventsAsync(type, fromUtc: started)).RequestId);
        }

        Assert.Empty(await controlPlane.ListAuditEventsAsync(toUtc: started.AddMinutes(-1)));
        await Assert.ThrowsAsync<InvalidOperationException>(() => controlPlane.SubmitPermissionDecisionAsync(request.RequestId, ApprovalDecision.Denied, "owner"));
    }

    [Fact]
    public async Task FeatureFlagsAreListedAllOff()
    {
        using var appData = new TempAppData();

        var flags = await Compose(appData).ControlPlane.GetFeatureFlagsAsync();

        Assert.Equal(AppFeatureFlagKeys.SafetySensitiveKeys().Order(), flags.Select(flag => flag.FeatureKey).Order());
        Assert.All(flags, flag => Assert.Equal("Disabled", flag.StatusLabel));
    }

    [Fact]
    public async Task ActiveTrustedMachinePolicyAutoApprovesAnAppTargetButNeverCommandExecution()
    {
        using var appData = new TempAppData();
        var (permissions, controlPlane, settings) = Compose(appData);
        await settings.SaveAsync(new AppSettings { TrustedAutoApprovalEnabled = true, TrustedAutoApprovalTrustedMachineAcknowledged = true });

        var folder = await permissions.CreateFolderReadRequestAsync("/home/owner/Downloads", "Browser", trustedAutoApprovalTarget: LocalTrustedAutoApprovalRequestTarget.Create("chrome.exe"));
        var command = await permissions.CreateCommandExecutionRequestAsync("load-1", "wiki-1", "action-1", new string('a', 64), "Agent", trustedAutoApprovalTarget: LocalTrustedAutoApprovalRequestTarget.Create("chrome.exe"));

        Assert.Equal(PermissionRequestStatus.Approved, folder.Status);
        Assert.Equal(folder.RequestId, Assert.Single(await controlPlane.ListApprovedGrantsAsync()).RequestId);
        Assert.Equal(command.RequestId, Assert.Single(await controlPlane.ListPermissionRequestsAsync(pendingOnly: true)).RequestId);
        await Assert.ThrowsAsync<ArgumentException>(() => permissions.CreateFolderReadRequestAsync("/", "Agent"));
    }

    [Fact]
    public async Task RemoteDesktopScopeWaitsForTheOwnerOnceThenRunsOnTheGrantAndInvalidScopesAreBlocked()
    {
        using var appData = new TempAppData();
        var (permissions, controlPlane, _) = Compose(appData);
        var scope = new RemoteDesktopActionScope
        {
            RemoteSessionId = "session-1",
            InstructionId = "instruction-1",
            InstructionSha256 = new string('b', 64),
            ActionTypes = ["open_app"],
            TargetAppIds = ["notepad.exe"],
            AllTargetsResolved = true,
            StepCount = 1,
        };
        var now = appData.Clock.UtcNow();

        var first = await permissions.AuthorizeRemoteDesktopActionAsync(scope, now);
        var again = await permissions.AuthorizeRemoteDesktopActionAsync(scope with { }, now);
        await controlPlane.SubmitPermissionDecisionAsync(first.PermissionRequestId, ApprovalDecision.Approved, "owner");
        var approved = await permissions.AuthorizeRemoteDesktopActionAsync(scope, now);
        var blocked = await permissions.AuthorizeRemoteDesktopActionAsync(scope with { StepCount = 2 }, now);

        Assert.True(first.IsPending);
        Assert.Equal(first.PermissionRequestId, again.PermissionRequestId);
        Assert.True(approved.IsApproved);
        Assert.Equal("blocked", blocked.Status);
    }
}
