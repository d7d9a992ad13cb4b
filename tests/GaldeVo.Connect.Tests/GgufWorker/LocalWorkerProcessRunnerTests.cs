using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Services;
using GaldeVo.Connect.Tests.Core;

namespace GaldeVo.Connect.Tests.GgufWorker;

public sealed class LocalWorkerProcessRunnerTests
{
    [Fact]
    public async Task RunnerRefusesALaunchOutsideTheVerifiedFoldersWithOneBlockedTerminalEvent()
    {
        using var folder = new TempFolder();
        var engine = Directory.CreateDirectory(folder.File("engine")).FullName;
        var model = GgufWorkerProcess.WriteModel(Path.Combine(Directory.CreateDirectory(folder.File("store")).FullName, "tiny.gguf"));
        var request = new LocalWorkerProcessRunRequest
        {
            WorkingDirectory = engine,
            ExecutablePath = GgufWorkerProcess.ExecutablePath,
            WorkerRequest = GgufWorkerProcess.Request(model) with
            {
                AssociatedArtifacts = [new LocalWorkerProtocolAssociatedArtifact { Path = folder.File("tokenizer.json") }],
            },
        };

        var events = await new LocalWorkerProcessRunner(new PhysicalFileSystem()).RunAsync(request, DateTimeOffset.UnixEpoch).ToListAsync();

        var blocked = Assert.Single(events);
        Assert.Equal((LocalModelWorkerStreamEventKind.Blocked, true, "session-1"), (blocked.Kind, blocked.Terminal, blocked.SessionId));
        Assert.Equal(
        [
            "Worker process blocked: executable path is outside the verified worker directory.",
            "Worker process blocked: associated artifact 1 path is outside the verified model content snapshot.",
            "Worker process blocked: associated artifact 1 file does not exist.",
        ], blocked.Findings);
    }
}
