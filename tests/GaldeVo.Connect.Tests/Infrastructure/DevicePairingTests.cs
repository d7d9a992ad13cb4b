using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Security;

namespace GaldeVo.Connect.Tests.Infrastructure;

public sealed class DevicePairingTests
{
    [Fact]
    public async Task MockPairingSessionIsStartedAndCompletedThroughTheJsonStore()
    {
        using var appData = new TempAppData();
        var store = new JsonDevicePairingStore(appData.PathProvider, appData.FileSystem, appData.Clock);
        var service = new MockDevicePairingService(store, appData.AuditLog, appData.Clock);
        Assert.Equal(DevicePairingState.NotStarted, (await store.GetAsync())!.State);

        var started = await service.StartMockPairingAsync();
        var refused = await service.RevokeAsync();
        var waiting = await service.MarkWaitingForUserAsync();
        var approved = await service.SimulateApprovalAsync();

        Assert.Equal(DevicePairingState.CodeIssued, started.State);
        Assert.Matches("^[A-Z2-9]{4}-[A-Z2-9]{4}$", started.UserCode);
        Assert.Equal(DevicePairingState.CodeIssued, refused.State);
        Assert.Equal(DevicePairingState.WaitingForUser, waiting.State);
        Assert.Equal(DevicePairingState.Approved, approved.State);
        var reloaded = await new JsonDevicePairingStore(appData.PathProvider, appData.FileSystem, appData.Clock).GetAsync();
        Assert.Equal((started.DevicePairingSessionId, DevicePairingState.Approved), (reloaded!.DevicePairingSessionId, reloaded.State));
        var audited = await appData.AuditLog.ListAsync(AuditEventType.DevicePairing);
        Assert.Equal(3, audited.Count);
        Assert.DoesNotContain(started.UserCode, await appData.AuditLog.ExportJsonAsync());

        await service.ClearAsync();
        Assert.Equal(DevicePairingState.NotStarted, (await store.GetAsync())!.State);
    }
}
