using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Services;

namespace GaldeVo.Connect.Tests.Infrastructure.Remote;

public sealed class AgentInboxTests
{
    [Fact]
    public async Task DecidedInboxRequestGetsARoomReceiptAndAShareCardWithoutPrivateNotes()
    {
        using var services = new RemoteServices();
        var now = services.AppData.Clock.UtcNow();
        var request = await services.Inbox.CreateFromScenarioAsync("localhost-health-check", "Demo Agent", AgentInboxRequestSource.Demo, now);
        var room = await services.Rooms.GetOrCreateAsync(request.RequestId, now);
        await services.Rooms.AddOwnerNoteAsync(request.RequestId, "my private hesitation", "owner", now);

        await services.Inbox.SubmitDecisionAsync(request.RequestId, AgentInboxRequestDecision.Approve, "owner", now);
        var receipt = await services.Rooms.CreateDecisionReceiptAsync(request.RequestId, now);
        var card = await services.ShareCards.GenerateShareCardAsync(request.RequestId, ShareCardFormat.Markdown, now);

        Assert.Equal(RequestRoomActionKind.RoomOpened, Assert.Single(room.Messages).ActionKind);
        var decidedRoom = await services.Rooms.GetAsync(request.RequestId);
        Assert.Equal(AgentInboxRequestStatus.Approved, decidedRoom.Status);
        Assert.Equal(receipt.ReceiptId, Assert.Single(decidedRoom.Receipts).ReceiptId);
        Assert.Equal(Path.Combine(services.AppData.PathProvider.GetRootDirectory(), "share-cards", card.FileName), card.LocalPath);
        Assert.StartsWith($"galdevo-share-card-{request.RequestId}-", card.FileName);
        var shared = await File.ReadAllTextAsync(card.LocalPath);
        Assert.Contains(receipt.Summary, shared);
        Assert.DoesNotContain("my private hesitation", shared);
        foreach (var type in new[] { AuditEventType.PreviewRequestRoomOpened, AuditEventType.PreviewRequestRoomReceiptCreated, AuditEventType.PreviewRequestRoomShareCardGenerated })
        {
            Assert.Equal(request.RequestId, Assert.Single(await services.AuditAsync(type)).RequestId);
        }
    }

    [Fact]
    public async Task ReceiptNeedsADecisionAndARoomNeedsAKnownRequest()
    {
        using var services = new RemoteServices();
        var now = services.AppData.Clock.UtcNow();
        var request = await services.Inbox.CreateFromScenarioAsync("localhost-health-check", "Demo Agent", AgentInboxRequestSource.Demo, now);

        await Assert.ThrowsAsync<InvalidOperationException>(() => services.Rooms.CreateDecisionReceiptAsync(request.RequestId, now));
        await Assert.ThrowsAsync<KeyNotFoundException>(() => services.Rooms.GetOrCreateAsync("inbox-unknown", now));
        Assert.Empty(await services.AuditAsync(AuditEventType.PreviewRequestRoomReceiptCreated));
    }

    [Fact]
    public async Task TraySnapshotCountsWaitingInboxAndPermissionRequests()
    {
        using var services = new RemoteServices();
        var tray = new TrayStatusService(services.Inbox, services.Permissions, services.AppData.Clock);
        var request = await services.Inbox.CreateFromScenarioAsync("localhost-health-check", "Tray", AgentInboxRequestSource.Preview, services.AppData.Clock.UtcNow());
        await services.Permissions.CreateFolderReadRequestAsync("/home/owner/Documents", "Agent");

        var waiting = await tray.GetSnapshotAsync();
        await services.Inbox.SubmitDecisionAsync(request.RequestId, AgentInboxRequestDecision.Deny, "owner", services.AppData.Clock.UtcNow());
        var afterDecision = await tray.GetSnapshotAsync();

        Assert.Equal(2, waiting.PendingReviewCount);
        Assert.Contains("2 waiting", waiting.Tooltip);
        Assert.Equal(1, afterDecision.PendingReviewCount);
        Assert.Equal("Disabled", afterDecision.RuntimeEndpointAccess);
    }
}
