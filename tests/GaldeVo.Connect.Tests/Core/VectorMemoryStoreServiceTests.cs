using System.Text.Json.Nodes;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Tests.Core;

public sealed class VectorMemoryStoreServiceTests
{
    private static readonly DateTimeOffset Now = new(2025, 3, 4, 10, 0, 0, TimeSpan.Zero);

    private static JsonObject Memory(string id, string text, string status = "active") =>
        new() { ["memoryType"] = "fact", ["memoryId"] = id, ["status"] = status, ["text"] = text };

    [Fact]
    public async Task SyncInsertsUpdatesSkipsUnchangedAndRefusesRecordsWithoutIdentity()
    {
        using var folder = new TempFolder();
        var path = folder.File("memory/vector-memory.db");
        var first = await new VectorMemoryStoreService(path).SyncAsync([Memory("m1", "alpha"), Memory("m2", "beta", "superseded")], Now);

        var second = await new VectorMemoryStoreService(path).SyncAsync(
            [Memory("m1", "alpha"), Memory("m2", "beta revised"), new JsonObject { ["memoryType"] = "fact" }],
            Now.AddMinutes(1));

        Assert.True(first.StoreWritten);
        Assert.Equal(["inserted", "inserted"], first.Items.Select(item => item.Action));
        Assert.Equal(["unchanged", "updated", "skipped"], second.Items.Select(item => item.Action));
        Assert.True(second.StoreWritten);
        Assert.Equal((2, 2, 2, "current"), (second.Status.RecordCount, second.Status.AuthoritativeActiveCount, second.Status.LexicalIndexItemCount, second.Status.IndexFreshness));
        Assert.Equal(Now.AddMinutes(1).ToString("O"), second.Status.LastRebuildUtc);

        var unchanged = await new VectorMemoryStoreService(path).SyncAsync([Memory("m1", "alpha")], Now.AddMinutes(2));
        Assert.False(unchanged.StoreWritten);
    }
}
