using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Governance;
using GaldeVo.Connect.Infrastructure.Services;
using GaldeVo.Connect.Infrastructure.Settings;

namespace GaldeVo.Connect.Tests.Infrastructure.Guides;

public sealed class ReviewAndChecklistServiceTests
{
    [Fact]
    public async Task ReviewQueueListsBlockedAnchorWritesNewestFirst()
    {
        using var appData = new TempAppData();
        var queue = new HumanReviewQueueService(appData.PathProvider, appData.FileSystem, appData.Clock);

        // Before any anchor write is blocked the queue is empty, so the summary has no newest
        // time.
        var empty = await queue.GetSummaryAsync();
        Assert.Equal("No review items", empty.Status);
        Assert.Null(empty.NewestItemUtc);

        var guard = new GovernanceAnchorGuard(new JsonTalkBackQueue(appData.PathProvider, appData.FileSystem), appData.AuditLog, appData.Clock);
        // A write to a file under the root's .uai folder is refused by the guard, which records a
        // talk-back request; the review queue lists those requests.
        var anchor = Path.Combine(appData.PathProvider.GetRootDirectory(), ".uai", "taboo.uai");
        var first = await guard.ValidateWriteAttemptAsync(anchor, "test", "write first");
        // Spaces the two write attempts apart so the second is the newer one.
        await Task.Delay(20);
        var second = await guard.ValidateWriteAttemptAsync(anchor, "test", "write second");

        var items = await queue.ListAsync();
        // Newest first: the second blocked write comes before the first.
        Assert.Equal([second.TalkBackRequest!.TalkBackRequestId, first.TalkBackRequest!.TalkBackRequestId], items.Select(item => item.ReviewItemId));
        Assert.Equal("write second", items[0].BlockedOperation);
        var summary = await queue.GetSummaryAsync();
        Assert.Equal("Review required", summary.Status);
        Assert.Equal(2, summary.TotalCount);
        Assert.Equal(second.TalkBackRequest.CreatedUtc, summary.NewestItemUtc);
    }

    [Fact]
    public async Task OnboardingChecklistFollowsSavedMemorySettings()
    {
        using var appData = new TempAppData();
        var settings = new JsonSettingsStore(appData.PathProvider, appData.FileSystem);
        var checklist = new OnboardingChecklistService(settings, appData.Clock);
        // Four checklist items, none of them complete under default settings.
        Assert.Equal("0/4 complete", (await checklist.GetSnapshotAsync()).ProgressLabel);

        await settings.SaveAsync(new AppSettings { MemoryEndpointsMemoryEnabled = true, MemoryEndpointsWorkspaceId = "workspace-1" });

        var snapshot = await checklist.GetSnapshotAsync();
        Assert.Equal("2/4 complete", snapshot.ProgressLabel);
        // Turning memory on and setting a workspace completes exactly these two items, in this
        // order.
        Assert.Equal(["memory-enabled", "memory-workspace"], snapshot.Items.Where(item => item.IsComplete).Select(item => item.ChecklistKey));
    }

    [Fact]
    public void ShellCatalogListsEveryNavigationRouteWithItsPageAndViewModel()
    {
        var snapshot = new UiShellCatalogService().GetSnapshot();
        // The route count is pinned, so adding or removing a navigation route means changing this
        // number.
        Assert.Equal(49, snapshot.RouteCount);
        // Route keys must be unique: the distinct count has to equal the total.
        Assert.Equal(snapshot.RouteCount, snapshot.Routes.Select(route => route.RouteKey).Distinct().Count());
        Assert.True(snapshot.AllRoutesHaveAssets && snapshot.AllRoutesRegistered);
        var review = Assert.Single(snapshot.Routes, route => route.RouteKey == "ReviewCenter");
        Assert.Equal(("Review center", "ReviewCenterPage", "ReviewCenterViewModel"), (review.DisplayName, review.PageTypeName, review.ViewModelTypeName));
    }
}
