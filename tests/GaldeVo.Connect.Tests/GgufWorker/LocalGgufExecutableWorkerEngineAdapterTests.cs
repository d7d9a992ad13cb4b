using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Services;
using GaldeVo.Connect.Tests.Infrastructure;

namespace GaldeVo.Connect.Tests.GgufWorker;

public sealed class LocalGgufExecutableWorkerEngineAdapterTests : IDisposable
{
    private static readonly DateTimeOffset Now = new(2025, 3, 4, 10, 0, 0, TimeSpan.Zero);
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets fresh app data, which Dispose
    /// removes.
    /// </summary>
    private readonly TempAppData appData = new();
    private readonly LocalGgufExecutableWorkerEngineAdapter adapter;

    public LocalGgufExecutableWorkerEngineAdapterTests()
    {
        adapter = new LocalGgufExecutableWorkerEngineAdapter(appData.FileSystem, appData.PathProvider, new LocalWorkerProcessRunner(appData.FileSystem));
    }

    public void Dispose() => appData.Dispose();

    /// <summary>
    /// Installs the built worker in the app-local GGUF engine folder with a manifest that pins its
    /// executable and program file.
    /// </summary>
    private void InstallWorker()
    {
        var root = adapter.GetEngineRootDirectory();
        // The worker goes into the adapter's own engine root, the folder it checks.
        GgufWorkerProcess.CopyBuiltWorker(root);

        // Pins are hashed from the copied files, so they match what the adapter finds there.
        string Pin(string name) => GgufWorkerProcess.Sha256(File.ReadAllBytes(Path.Combine(root, name)));
        var executable = Path.GetFileName(GgufWorkerProcess.ExecutablePath);
        File.WriteAllText(adapter.GetManifestPath(), JsonSerializer.Serialize(new LocalModelWorkerEngineManifest
        {
            WorkerContract = GgufWorkerProcess.Contract,
            AdapterProtocol = "galdevo.worker.stdin-stdout-jsonl.v1",
            ExecutableRelativePath = executable,
            ExecutableSha256 = Pin(executable),
            Files = [new LocalModelWorkerEngineManifestFile { RelativePath = "GaldeVo.Connect.GgufWorker.dll", Sha256 = Pin("GaldeVo.Connect.GgufWorker.dll") }],
            LocalUseAllowed = true,
        }, GgufWorkerProcess.Json));
    }

    /// <summary>A prepared chat turn with the user's approval of the worker start.</summary>
    private static LocalModelWorkerSessionRequest SessionRequest()
    {
        // PromptSha256 and PromptCharacterCount must agree with this text.
        const string prompt = "user: AB";
        return new LocalModelWorkerSessionRequest
        {
            PromptText = prompt,
            UserApprovedWorkerStart = true,
            PreparedTurn = new LocalChatTurnResult
            {
                WorkerTurnEnvelope = new LocalChatWorkerTurnEnvelope
                {
                    SessionId = "session-1",
                    TurnId = "turn-1",
                    ModelEntryId = "tiny",
                    WorkerContract = GgufWorkerProcess.Contract,
                    RuntimeEvidenceReceiptSha256 = GgufWorkerProcess.Sha256("runtime"u8.ToArray()),
                    PromptSha256 = LocalWorkerProtocolEvidenceRules.ComputeSha256(prompt),
                    PromptCharacterCount = prompt.Length,
                    Sampling = new LocalChatSamplingOptions { MaximumOutputTokens = 4 },
                    SolveliaRuntimeContext = GgufWorkerProcess.SolveliaContext,
                },
            },
        };
    }

    [Fact]
    public async Task AChangedWorkerExecutableBlocksStartAndStream()
    {
        InstallWorker();
        var request = SessionRequest();
        // Untouched files give a Ready session, which is kept for the stream below.
        var session = await adapter.StartAsync(request, Now);
        Assert.Equal(LocalModelWorkerSessionState.Ready, session.State);
        // Appending bytes changes the executable's hash after the session has started.
        File.AppendAllText(Path.Combine(adapter.GetEngineRootDirectory(), Path.GetFileName(GgufWorkerProcess.ExecutablePath)), "tampered");

        // Availability checks the pin again rather than keeping the earlier result.
        Assert.False(adapter.IsAvailable);
        var blockedStart = await adapter.StartAsync(request, Now);
        Assert.Equal(LocalModelWorkerSessionState.Blocked, blockedStart.State);
        Assert.Contains(blockedStart.Findings, finding => finding.Contains("does not match its pinned SHA-256", StringComparison.Ordinal));

        // The session is the earlier Ready one. The stream compares the current executable hash
        // with the hash recorded at start, and yields a single blocked event.
        var events = await adapter.StreamAsync(session, request, Now).ToListAsync();

        var blocked = Assert.Single(events);
        Assert.Equal(LocalModelWorkerStreamEventKind.Blocked, blocked.Kind);
        Assert.Contains("GGUF worker stream blocked: current worker engine executable SHA-256 does not match the started session.", blocked.Findings);
    }
}
