using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Governance;

namespace GaldeVo.Connect.Tests.Infrastructure;

public sealed class GovernanceAnchorGuardTests
{
    [Fact]
    public async Task ProtectedAnchorWriteIsBlockedQueuedForReviewAndAudited()
    {
        using var appData = new TempAppData();
        var guard = new GovernanceAnchorGuard(new JsonTalkBackQueue(appData.PathProvider, appData.FileSystem), appData.AuditLog, appData.Clock);
        var root = appData.PathProvider.GetRootDirectory();

        var blocked = await guard.ValidateWriteAttemptAsync(Path.Combine(root, ".uai", "taboo.uai"), "test", "write taboo.uai");
        var allowed = await guard.ValidateWriteAttemptAsync(Path.Combine(root, "notes.txt"), "test", "write notes");

        Assert.False(blocked.IsAllowed);
        var talkBackId = blocked.TalkBackRequest!.TalkBackRequestId;
        Assert.True(File.Exists(Path.Combine(root, "uai-review-queue", talkBackId + ".json")));
        Assert.Equal(talkBackId, Assert.Single(await appData.AuditLog.ListAsync(AuditEventType.GovernanceWriteBlocked)).RequestId);
        Assert.True(allowed.IsAllowed);
        Assert.Null(allowed.TalkBackRequest);
    }
}
