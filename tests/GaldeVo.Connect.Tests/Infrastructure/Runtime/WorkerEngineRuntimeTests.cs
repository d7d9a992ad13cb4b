using System.IO.Compression;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Services;

namespace GaldeVo.Connect.Tests.Infrastructure.Runtime;

/// <summary>
/// xUnit builds a new instance for every test, so each test starts from its own RuntimeComposition,
/// which is disposed afterwards.
/// </summary>
public sealed class WorkerEngineRuntimeTests : IDisposable
{
    private readonly RuntimeComposition runtime = new();

    public void Dispose() => runtime.Dispose();

    [Fact]
    public async Task PublishedWorkerPackageInstallsAndMakesTheEngineAvailable()
    {
        var request = runtime.PublishRequest();

        // Preview writes and verifies the package file but installs nothing, so the engine must
        // still be unavailable afterwards.
        var preview = await runtime.Publisher.PreviewGgufAdapterPackageAsync(request, RuntimeComposition.Now);
        Assert.Equal(LocalGgufWorkerAdapterPackagePublishOutcome.PreviewVerified, preview.Outcome);
        Assert.True(File.Exists(preview.OutputPackagePath));
        Assert.False(runtime.Availability.GetStatus(RuntimeComposition.Contract).EngineAvailable);

        // Install takes the same request that was previewed; only this step makes the engine
        // available.
        var installed = await runtime.Publisher.InstallGgufAdapterPackageAsync(request, RuntimeComposition.Now);
        Assert.Equal(LocalGgufWorkerAdapterPackagePublishOutcome.Installed, installed.Outcome);
        Assert.Empty(installed.Findings);

        var status = runtime.Availability.GetStatus(RuntimeComposition.Contract);
        Assert.True(status.EngineAvailable);
        Assert.Equal(OperatingSystem.IsWindows() ? "GaldeVo.Connect.GgufWorker.exe" : "GaldeVo.Connect.GgufWorker", status.EngineExecutableRelativePath);
        // The status must report exactly the digests that the install returned.
        Assert.Equal((installed.ExecutableSha256, installed.ManifestEvidenceReceiptSha256), (status.EngineExecutableSha256, status.ManifestEvidenceReceiptSha256));
        // An installed engine still grants none of these capabilities.
        Assert.False(status.NetworkAccessAllowed || status.ProviderApisAllowed || status.TelemetryAllowed || status.CommandExecutionAllowed);
    }

    [Fact]
    public async Task ChatTurnOnTheActiveModelStreamsTokensFromTheWorkerProcess()
    {
        // The engine is installed and the model activated before the turn starts; without either,
        // the turn is blocked (see TurnIsHeldAtEachGateBeforeTheWorkerStarts).
        await runtime.Publisher.InstallGgufAdapterPackageAsync(runtime.PublishRequest(), RuntimeComposition.Now);
        await runtime.ActivateTinyModelAsync();
        var request = RuntimeComposition.Turn();

        var started = await runtime.ProviderSdk.StartTurnAsync(request, RuntimeComposition.Now);
        Assert.Equal(LocalModelProviderTurnOutcome.StreamingReady, started.Outcome);
        // A StreamingReady turn must carry a worker session, and the later lines rely on that with
        // "!".
        Assert.Empty(started.WorkerSession!.Findings);
        Assert.Equal((await runtime.Intake.LoadRegistryAsync()).ActiveEntryId, started.ActiveEntryId);

        var events = await runtime.ProviderSdk.StreamTurnAsync(started, request, RuntimeComposition.Now).ToListAsync();
        // The worker process streams two tokens, "C" then "A", for the prompt in Turn().
        Assert.Equal(["C", "A"], events.Where(item => item.Kind == LocalModelWorkerStreamEventKind.Token).Select(item => item.Content));
        Assert.All(events, item => Assert.Equal((started.WorkerSession.SessionId, RuntimeComposition.Now), (item.SessionId, item.GeneratedUtc)));
        // The last event is the terminal one, and its token count must agree with the two tokens
        // above.
        var terminal = events[^1];
        Assert.Equal((LocalModelWorkerStreamEventKind.Completed, true, 2), (terminal.Kind, terminal.Terminal, terminal.GeneratedOutputEvidence!.GeneratedTokenCount));
        Assert.True(terminal.RuntimeAdapterDeviceObservation.CpuExecutionObserved);

        var session = Assert.Single((await runtime.WorkerHost.LoadSessionRegistryAsync()).Sessions);
        // The session registry records the token count but must not persist the prompt text.
        Assert.Equal((started.WorkerSession.SessionId, LocalModelWorkerSessionState.Completed, 2, false), (session.SessionId, session.State, session.TokenEventCount, session.PromptTextPersisted));
        var ledger = Assert.Single((await runtime.Chat.LoadEpisodicLedgerAsync()).Records);
        Assert.Equal((LocalChatTurnOutcome.ReadyForWorker, started.PromptSha256), (ledger.Outcome, ledger.PromptSha256));
        // The ledger keeps only the prompt's SHA-256, so the raw prompt text must not appear
        // anywhere in its file.
        Assert.DoesNotContain("user: AB", await File.ReadAllTextAsync(runtime.Chat.GetEpisodicLedgerPath()));
    }

    [Fact]
    public async Task SmokeTestRunProducesAPassedPacketAndExportsIt()
    {
        await runtime.Publisher.InstallGgufAdapterPackageAsync(runtime.PublishRequest(), RuntimeComposition.Now);
        await runtime.ActivateTinyModelAsync();

        // One smoke run drives two turns, one that completes and one that is cancelled.
        var run = await runtime.SmokeRunner.RunSmokeTestAsync(RuntimeComposition.Now);
        Assert.Equal(("Completed", "Cancelled"), (run.CompletedTurn.TerminalKind, run.CancellationTurn.TerminalKind));
        // The findings are joined into the failure message so that a rejected run shows why.
        Assert.True(run.CurrentRunEvidence.IsAccepted, string.Join(" | ", run.Findings));
        Assert.Equal(LocalGgufSmokeTestEvidenceState.Passed, run.Packet.OverallState);
        Assert.Equal(run.CancellationTurn.WorkerSessionId, run.Packet.LatestCancelledWorkerSessionId);

        var export = await runtime.SmokeEvidence.ExportEvidencePacketAsync(RuntimeComposition.Now);
        Assert.Equal(LocalGgufSmokeTestEvidenceState.Passed, export.PacketState);
        // The digest is recomputed from the exported file's bytes, so the reported digest must
        // describe what was actually written.
        Assert.Equal(GgufWorker.GgufWorkerProcess.Sha256(await File.ReadAllBytesAsync(export.EvidencePath)), export.EvidenceSha256);
        // An ordinal prefix check keeps the export inside the evidence directory.
        Assert.StartsWith(runtime.SmokeEvidence.GetEvidenceDirectory(), export.EvidencePath, StringComparison.Ordinal);
    }

    [Fact]
    public async Task PackageWhoseExecutableDoesNotMatchItsManifestIsRefusedAndTheInstalledEngineKept()
    {
        var request = runtime.PublishRequest();
        var installed = await runtime.Publisher.InstallGgufAdapterPackageAsync(request, RuntimeComposition.Now);
        // The archive is written back when the Update-mode handle is disposed. The block therefore
        // has to close before the package is installed again.
        using (var package = ZipFile.Open(installed.OutputPackagePath, ZipArchiveMode.Update))
        {
            var executable = package.GetEntry(runtime.Availability.GetStatus(RuntimeComposition.Contract).EngineExecutableRelativePath)!;
            await using var stream = executable.Open();
            // Appending one zero byte changes the executable's SHA-256, so it no longer matches
            // the digest pinned in the manifest.
            stream.Seek(0, SeekOrigin.End);
            stream.WriteByte(0);
        }

        // This goes through the installer directly, with approval given, so the digest check is
        // the only thing that can refuse it.
        var refused = await runtime.Installer.InstallGgufPackageAsync(
            new LocalWorkerEnginePackageInstallRequest { SourcePackagePath = installed.OutputPackagePath, UserApprovedInstall = true },
            RuntimeComposition.Now);

        Assert.Equal(LocalWorkerEnginePackageInstallOutcome.Blocked, refused.Outcome);
        Assert.Contains(refused.Findings, finding => finding.Contains("does not match its pinned SHA-256", StringComparison.Ordinal));
        // After the refusal, the engine installed earlier is still available with its original
        // digest.
        var status = runtime.Availability.GetStatus(RuntimeComposition.Contract);
        Assert.True(status.EngineAvailable);
        Assert.Equal(installed.ExecutableSha256, status.EngineExecutableSha256);
    }

    [Fact]
    public async Task CudaProbeDiagnosticReportsNoCudaOnThisMachine()
    {
        // These assertions hold only on a machine where no CUDA driver can be loaded.
        var evidence = await new LocalCudaProbeDiagnosticService().CreateEvidenceAsync();

        // A missing driver still counts as accepted evidence, because no-GPU systems are
        // supported.
        Assert.True(evidence.IsAccepted);
        Assert.False(evidence.DriverLoaded || evidence.ProbeSucceeded || evidence.GgufGpuInferenceClaimAllowed);
        Assert.Equal(0, evidence.DeviceCount);
        Assert.Contains("CUDA probe diagnostic: CUDA driver was not available; no-GPU systems remain compatible.", evidence.Findings);
    }

    [Fact]
    public async Task TurnIsHeldAtEachGateBeforeTheWorkerStarts()
    {
        // Here the model is active but no engine is installed yet, so the first gate to fail is
        // the engine gate.
        await runtime.ActivateTinyModelAsync();
        var noEngine = await runtime.ProviderSdk.StartTurnAsync(RuntimeComposition.Turn(), RuntimeComposition.Now);
        Assert.Equal(LocalModelProviderTurnOutcome.Blocked, noEngine.Outcome);
        Assert.Contains("Runtime blocked: the verified worker engine for the active model is not available.", noEngine.ChatTurn.RuntimeReadiness.Findings);

        await runtime.Publisher.InstallGgufAdapterPackageAsync(runtime.PublishRequest(), RuntimeComposition.Now);
        // Each request is a copy of the default turn that changes exactly one gate.
        var noWorkerApproval = await runtime.ProviderSdk.StartTurnAsync(RuntimeComposition.Turn() with { UserApprovedWorkerStart = false }, RuntimeComposition.Now);
        var cancelled = await runtime.ProviderSdk.StartTurnAsync(RuntimeComposition.Turn() with { CancellationRequestedByUser = true }, RuntimeComposition.Now);

        Assert.Equal(LocalModelProviderTurnOutcome.WorkerApprovalRequired, noWorkerApproval.Outcome);
        Assert.Equal((LocalModelProviderTurnOutcome.Blocked, LocalChatTurnOutcome.Cancelled), (cancelled.Outcome, cancelled.ChatTurn.Outcome));
        // None of the held turns may start a worker session.
        Assert.All([noEngine, noWorkerApproval, cancelled], turn => Assert.Null(turn.WorkerSession));
    }

    [Fact]
    public async Task StoredModelChangedOnDiskBlocksTheRuntimeGate()
    {
        await runtime.Publisher.InstallGgufAdapterPackageAsync(runtime.PublishRequest(), RuntimeComposition.Now);
        await runtime.ActivateTinyModelAsync();
        // The gate is shown Ready first, so the later Blocked can only come from the change on
        // disk.
        Assert.Equal(LocalModelRuntimeGateState.ReadyForWorker, (await runtime.RuntimeHost.EvaluateReadinessAsync(RuntimeComposition.Now, userApprovedRuntimeStart: true)).GateState);
        var entry = Assert.Single((await runtime.Intake.LoadRegistryAsync()).Entries);
        // Stored paths use backslashes and are converted for the host OS. Appending text changes
        // the file's SHA-256.
        await File.AppendAllTextAsync(Path.Combine(runtime.Intake.GetContentStoreDirectory(), entry.StoredArtifactRelativePath.Replace('\\', Path.DirectorySeparatorChar)), "changed");

        var readiness = await runtime.RuntimeHost.EvaluateReadinessAsync(RuntimeComposition.Now, userApprovedRuntimeStart: true);

        Assert.Equal(LocalModelRuntimeGateState.Blocked, readiness.GateState);
        Assert.False(readiness.RuntimeExecutionAllowed);
        Assert.Contains(readiness.Findings, finding => finding.Contains("SHA-256", StringComparison.Ordinal));
    }

    [Fact]
    public async Task StreamIsRefusedForARequestOtherThanTheStartedOne()
    {
        await runtime.Publisher.InstallGgufAdapterPackageAsync(runtime.PublishRequest(), RuntimeComposition.Now);
        await runtime.ActivateTinyModelAsync();
        var started = await runtime.ProviderSdk.StartTurnAsync(RuntimeComposition.Turn(), RuntimeComposition.Now);

        // A prompt different from the started one changes the request fingerprint.
        var events = await runtime.ProviderSdk.StreamTurnAsync(started, RuntimeComposition.Turn("user: BA"), RuntimeComposition.Now).ToListAsync();

        var blocked = Assert.Single(events);
        Assert.Equal((LocalModelWorkerStreamEventKind.Blocked, true), (blocked.Kind, blocked.Terminal));
        Assert.Contains("Provider SDK stream blocked: stream request fingerprint does not match the started provider turn.", blocked.Findings);
        // The refused stream does not advance the session, which stays Ready.
        Assert.Equal(LocalModelWorkerSessionState.Ready, Assert.Single((await runtime.WorkerHost.LoadSessionRegistryAsync()).Sessions).State);
    }

    [Fact]
    public async Task PublishWithoutInstallApprovalLeavesTheEngineUninstalled()
    {
        // Everything else in the request is valid, so the missing approval alone blocks the
        // install.
        var result = await runtime.Publisher.InstallGgufAdapterPackageAsync(runtime.PublishRequest() with { UserApprovedInstall = false }, RuntimeComposition.Now);

        Assert.Equal(LocalGgufWorkerAdapterPackagePublishOutcome.Blocked, result.Outcome);
        Assert.Contains("GGUF worker package install blocked: the user must approve the package install.", result.Findings);
        Assert.False(runtime.Availability.GetStatus(RuntimeComposition.Contract).EngineAvailable);
    }

    [Fact]
    public async Task StructuredOutputIsCheckedAgainstItsSchema()
    {
        // The schema requires "answer" and requires it to be a string. A number fails the type
        // check, and plain text fails before schema checking.
        const string schema = """{"type":"object","required":["answer"],"properties":{"answer":{"type":"string"}}}""";

        var valid = await runtime.Chat.ValidateStructuredOutputAsync(new LocalStructuredOutputValidationRequest { OutputJson = """{"answer":"yes"}""", SchemaJson = schema }, RuntimeComposition.Now);
        var invalid = await runtime.Chat.ValidateStructuredOutputAsync(new LocalStructuredOutputValidationRequest { OutputJson = """{"answer":1}""", SchemaJson = schema }, RuntimeComposition.Now);
        var notJson = await runtime.Chat.ValidateStructuredOutputAsync(new LocalStructuredOutputValidationRequest { OutputJson = "answer", SchemaJson = schema }, RuntimeComposition.Now);

        Assert.True(valid.Valid);
        Assert.Empty(valid.Errors);
        Assert.False(invalid.Valid);
        // The error names the failing property by its JSON path.
        Assert.Contains(invalid.Errors, error => error.Contains("/answer", StringComparison.Ordinal));
        Assert.False(notJson.Valid);
    }
}
