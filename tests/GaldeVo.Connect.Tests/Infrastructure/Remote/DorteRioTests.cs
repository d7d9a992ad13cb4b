using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Services;
using GaldeVo.Connect.Stubs.DorteRio;

namespace GaldeVo.Connect.Tests.Infrastructure.Remote;

public sealed class DorteRioTests
{
    [Fact]
    public async Task DeviceAuthorizationIssuesItsTokenOnceAfterTheUserApprovesTheCode()
    {
        await using var stub = DorteRioServer.Start("http://127.0.0.1:0");
        using var broker = RemoteServices.ClientFor(stub);
        var client = new DorteRioConnectClient(broker);

        var authorization = await client.StartDeviceAuthorizationAsync("GaldeVo Connect");
        Assert.Equal("pending", (await client.CompleteDeviceAuthorizationAsync(authorization)).Status);
        await RemoteServices.PostAsync(broker, "/account/device?user_code=" + authorization.UserCode, new { });
        var approved = await client.CompleteDeviceAuthorizationAsync(authorization);
        var again = await client.CompleteDeviceAuthorizationAsync(authorization);

        Assert.Equal("approved", approved.Status);
        Assert.NotEmpty(approved.AccessToken);
        Assert.Equal("issued", again.Status);
        Assert.Empty(again.AccessToken);
    }

    [Fact]
    public async Task RemoteInstructionWaitsForTheOwnerThenRunsAndIsAcknowledgedWithAuditEvents()
    {
        await using var stub = DorteRioServer.Start("http://127.0.0.1:0");
        using var broker = RemoteServices.ClientFor(stub);
        using var services = new RemoteServices(broker);
        var (request, sessionId) = await services.ConnectDorteRioSessionAsync(broker);
        await RemoteServices.PostAsync(broker, $"/api/connect/sessions/{sessionId}/instructions", new { instruction_text = "open notepad.exe" });

        await services.Sessions.RefreshSessionAsync(request.RequestId, services.AppData.Clock.UtcNow());
        var waiting = await services.Sessions.RefreshSessionAsync(request.RequestId, services.AppData.Clock.UtcNow());
        Assert.Equal(1, waiting.InstructionsPendingApproval);
        Assert.Empty(services.Platform.Launched);
        var permission = Assert.Single(await services.Permissions.ListPendingRequestsAsync());
        await services.Permissions.SubmitDecisionAsync(permission.RequestId, ApprovalDecision.Approved, "owner");
        var ran = await services.Sessions.RefreshSessionAsync(request.RequestId, services.AppData.Clock.UtcNow());

        Assert.Equal(1, ran.InstructionsExecuted);
        Assert.Equal(["notepad.exe"], services.Platform.Launched);
        var instruction = (await RemoteServices.GetAsync(broker, $"/api/connect/sessions/{sessionId}")).GetProperty("instructions")[0];
        Assert.Equal("completed", instruction.GetProperty("status").GetString());
        Assert.Contains((await services.Rooms.GetAsync(request.RequestId)).Messages, message => message.Title == "Remote instruction completed");
        Assert.Single(await services.AuditAsync(AuditEventType.DorteRioSessionClaimed));
        Assert.Equal(permission.RequestId, Assert.Single(await services.AuditAsync(AuditEventType.DorteRioApprovalRequested)).RequestId);
        Assert.Single(await services.AuditAsync(AuditEventType.DorteRioInstructionCompleted));
    }

    [Fact]
    public async Task InstructionsOutsideTheAllowlistAreRejectedWithoutAPermissionRequest()
    {
        await using var stub = DorteRioServer.Start("http://127.0.0.1:0");
        using var broker = RemoteServices.ClientFor(stub);
        using var services = new RemoteServices(broker);
        var (request, sessionId) = await services.ConnectDorteRioSessionAsync(broker);
        await RemoteServices.PostAsync(broker, $"/api/connect/sessions/{sessionId}/instructions", new { instruction_text = "open cmd.exe" });
        await RemoteServices.PostAsync(broker, $"/api/connect/sessions/{sessionId}/instructions", new { instruction_text = "delete every file" });

        var refresh = await services.Sessions.RefreshSessionAsync(request.RequestId, services.AppData.Clock.UtcNow());

        Assert.Equal(2, refresh.InstructionsRejected);
        Assert.Empty(await services.Permissions.ListPendingRequestsAsync());
        Assert.Empty(services.Platform.Launched);
        var instructions = (await RemoteServices.GetAsync(broker, $"/api/connect/sessions/{sessionId}")).GetProperty("instructions").EnumerateArray();
        Assert.All(instructions, instruction => Assert.Equal("rejected", instruction.GetProperty("status").GetString()));
        Assert.Equal(2, (await services.AuditAsync(AuditEventType.DorteRioInstructionRejected)).Count);
    }

    [Fact]
    public async Task BackgroundSyncChecksInAndPublishesTheAgentActivityTheWebsiteReads()
    {
        await using var stub = DorteRioServer.Start("http://127.0.0.1:0");
        using var broker = RemoteServices.ClientFor(stub);
        using var services = new RemoteServices(broker);
        var (_, sessionId) = await services.ConnectDorteRioSessionAsync(broker);
        await RemoteServices.PostAsync(broker, $"/api/connect/sessions/{sessionId}/instructions", new { instruction_text = "list windows" });
        await using var sync = new DorteRioBackgroundSyncService(services.Sessions, services.Settings, services.AppData.Clock);

        sync.Start();
        for (var attempt = 0; attempt < 100 && sync.Snapshot.LastRun is null; attempt++)
        {
            await Task.Delay(100);
        }

        await sync.StopAsync();

        Assert.False(sync.Snapshot.IsRunning);
        var refresh = Assert.Single(sync.Snapshot.LastRun!.Refreshes);
        var site = await RemoteServices.GetAsync(broker, $"/api/connect/sessions/{sessionId}");
        Assert.Equal(1, site.GetProperty("check_ins").GetInt32());
        Assert.True(site.GetProperty("receiving_remote_messages").GetBoolean());
        Assert.Equal(refresh.Session.LatestHeadline, site.GetProperty("agent_activity").GetProperty("headline").GetString());
        Assert.True(site.GetProperty("agent_activity").GetProperty("needs_attention").GetBoolean());
    }
}
