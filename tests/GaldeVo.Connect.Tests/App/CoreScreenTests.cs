using GaldeVo.Connect.App.ViewModels;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Tests.Core;
using GaldeVo.Connect.Tests.GgufWorker;
using GaldeVo.Connect.Tests.Infrastructure.Memory;
using GaldeVo.Connect.Tests.Infrastructure.Runtime;

namespace GaldeVo.Connect.Tests.App;

/// <summary>
/// Dashboard, Chat, Models, Runtime, GGUF smoke test, Memory, Files and Settings: each view model
/// resolved from the app's composition, doing its page's first action on a temp app-data folder.
/// </summary>
public sealed class CoreScreenTests : IAsyncLifetime
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own composition and temp
    /// app-data folder.
    /// </summary>
    private readonly AppComposition app = new();
    /// <summary>
    /// Holds the tiny model's source files, apart from the app's own data folder.
    /// </summary>
    private readonly TempFolder sources = new();

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync()
    {
        await app.DisposeAsync();
        sources.Dispose();
    }

    [Fact]
    public async Task DashboardShowsLocalOnlyThenADemoRequestWaitingAndApprovesIt()
    {
        var dashboard = app.Get<DashboardViewModel>();
        await dashboard.RefreshAsync();
        // Fresh app data has nothing queued, so the status is "Local Only".
        Assert.Equal(("Local Only", "No requests waiting"), (dashboard.AppStatus, dashboard.PendingActionHeadline));

        // The demo request is selected as soon as it is created, so approving needs no explicit
        // selection.
        await dashboard.CreateSafeDemoRequestAsync();
        Assert.Equal("Waiting for Decision", dashboard.AppStatus);
        var request = Assert.Single(dashboard.PendingInboxRequests);
        Assert.Same(request, dashboard.SelectedPendingInboxRequest);

        await dashboard.ApproveSelectedPendingActionAsync();
        Assert.Empty(dashboard.PendingInboxRequests);
        Assert.Equal($"Approved request {request.RequestId}. A local receipt was created.", dashboard.StatusMessage);
    }

    [Fact]
    public async Task DashboardDecisionWithNothingSelectedIsRefused()
    {
        var dashboard = app.Get<DashboardViewModel>();
        await dashboard.RefreshAsync();

        // The queue is empty after the refresh, so nothing can be selected and the deny is
        // refused.
        await dashboard.DenySelectedPendingActionAsync();

        Assert.Equal("Select a pending action first.", dashboard.StatusMessage);
    }

    [Fact]
    public async Task ModelsRoutesToModelSetupUntilAVerifiedModelIsActiveThenLists()
    {
        var models = app.Get<ModelsViewModel>();
        await models.RefreshForStartupModelSetupAsync();
        // With no active model, the chat window stays disabled and model setup is shown.
        Assert.Equal((false, true), (models.StartupRoute.ChatWindowEnabled, models.StartupRoute.ModelSetupVisible));

        // Returns the registry entry id that the route and the picker row are compared with.
        var entryId = await ActivateTinyModelAsync();
        // The startup route and the picker list refresh separately, so both are reloaded after
        // activation.
        await models.RefreshForStartupModelSetupAsync();
        await models.RefreshModelPickerAsync();

        Assert.Equal((true, false, entryId), (models.StartupRoute.ChatWindowEnabled, models.StartupRoute.ModelSetupVisible, models.StartupRoute.ActiveModelEntryId));
        var row = Assert.Single(models.ModelPickerRows, item => item.Source == LocalModelPickerRowSource.Local);
        // The active model's own row offers no primary action.
        Assert.Equal((entryId, "Active", false), (row.RegistryEntryId, row.StatusText, row.PrimaryActionEnabled));
        Assert.StartsWith("Choose a local model: 1 verified full local model(s) on this PC.", models.ModelPickerStatus, StringComparison.Ordinal);
    }

    [Fact]
    public async Task ChatTurnOnTheActiveModelStreamsTheWorkersTokensIntoTheScreen()
    {
        await InstallWorkerAsync();
        await ActivateTinyModelAsync();
        var chat = app.Get<ChatViewModel>();
        await chat.RefreshModelsAsync();
        Assert.True(chat.ChatInputEnabled);

        chat.PromptText = "user: AB";
        // Four output tokens keep the worker's run short while still producing streamed text.
        chat.MaximumOutputTokens = 4;
        await chat.PrepareTurnAsync();

        Assert.Equal("Completed", chat.WorkerSessionTerminalKind);
        Assert.True(chat.WorkerTokenEventCount > 0, chat.StatusMessage);
        // Every streamed character must reach the preview; a dropped or doubled token would change
        // its length.
        Assert.Equal(chat.WorkerStreamedCharacterCount, chat.GeneratedTextPreview.Length);
        // Completion clears both the turn flag and the stream flag.
        Assert.False(chat.TurnInProgress || chat.WorkerStreamActive);
    }

    [Fact]
    public async Task ChatTurnAssemblesTheRegisteredFilesIntoTheWorkersPromptOnlyWhileTheirToggleIsOn()
    {
        await InstallWorkerAsync();
        await ActivateTinyModelAsync();
        await RegisterFilesAsync(("a.txt", "alpha notes"), ("b.txt", "beta notes"));
        var chat = app.Get<ChatViewModel>();
        await chat.RefreshModelsAsync();
        // 32000 characters is large enough that no source has to be compacted.
        chat.PromptAssemblyBudgetCharacters = 32000;
        chat.IncludeRegisteredLocalFileContext = true;
        chat.PromptText = "user: AB";
        chat.MaximumOutputTokens = 4;
        await chat.PrepareTurnAsync();

        Assert.Equal("Completed", chat.WorkerSessionTerminalKind);
        Assert.Equal((chat.AssemblySourceCount, 0, true), (chat.AssemblyIncludedSourceCount, chat.AssemblyCompactedSourceCount, chat.RequiredPersonaIncluded));
        // The assembled prompt adds the file and persona text, so its hash differs from the hash
        // of the bare prompt.
        Assert.NotEqual(GgufWorkerProcess.Sha256("user: AB"u8.ToArray()), chat.PromptSha256);
        var withFiles = chat.AssemblyIncludedSourceCount;
        // After the first turn, the semantic memory holds one entry fewer than the included source
        // count.
        Assert.Equal(withFiles - 1, chat.SemanticMemoryEntryCount);

        chat.IncludeRegisteredLocalFileContext = false;
        chat.PromptText = "user: AB";
        await chat.PrepareTurnAsync();
        // With the toggle off, exactly the two file sources drop out, and the memory count stays
        // where it was.
        Assert.Equal((withFiles - 2, withFiles - 1), (chat.AssemblyIncludedSourceCount, chat.SemanticMemoryEntryCount));
        var ledger = (await app.Get<ILocalChatSessionService>().LoadEpisodicLedgerAsync()).Records;
        // The ledger keeps one record per turn in order: two file sources in the first turn, none
        // in the second.
        Assert.Equal([2, 0], ledger.Select(record => record.Sources.Count(source => source.Kind == LocalChatPromptAssemblySourceKind.RegisteredLocalFileContext)));
    }

    [Fact]
    public async Task ChatTurnOverItsAssemblyBudgetCutsTheSourceThatDoesNotFitAndJournalsTheCompaction()
    {
        // 40 plus 60 characters against a 100-character budget, so the second file cannot fit
        // whole.
        await RegisterFilesAsync(("a.txt", new string('a', 40)), ("b.txt", new string('b', 60)));
        var chat = app.Get<ILocalChatSessionService>();
        // This calls the service directly, with no model or worker, so only prompt assembly is
        // exercised.
        var request = new LocalChatTurnRequest { PromptText = "user: AB", PromptAssemblyBudgetCharacters = 100 };

        var assembly = (await chat.PrepareTurnAsync(request, DateTimeOffset.UtcNow)).PromptAssembly!;
        // Three sources, all included, one of them cut, and the assembled prompt fills the
        // 100-character budget exactly.
        Assert.Equal((3, 3, 1, 100), (assembly.SourceCount, assembly.IncludedSourceCount, assembly.CompactedSourceCount, assembly.AssembledPromptCharacterCount));
        Assert.Equal([false, false, true], assembly.Sources.Select(source => source.Compacted));
        // The cut file still ends directly before the user's prompt.
        Assert.EndsWith("b\n\nuser: AB", assembly.AssembledPromptText, StringComparison.Ordinal);

        // After two turns there are two semantic entries and two compaction records, one of each
        // per turn.
        var repeat = await chat.PrepareTurnAsync(request, DateTimeOffset.UtcNow);
        Assert.Equal((2, 2), (repeat.SemanticMemoryEntryCount, repeat.MemoryCompactionRecordCount));
        Assert.Equal(1, (await chat.LoadMemoryCompactionAsync()).Records[^1].CompactedSourceCount);
        // "bbbb" occurs only in the cut file, so neither the compaction journal nor the index may
        // hold its text.
        Assert.DoesNotContain("bbbb", await File.ReadAllTextAsync(chat.GetMemoryCompactionPath()) + await File.ReadAllTextAsync(chat.GetSemanticMemoryIndexPath()));
    }

    [Fact]
    public async Task ChatEnterWithoutAVerifiedModelKeepsTheMessageAndNamesTheBlocker()
    {
        var chat = app.Get<ChatViewModel>();
        await chat.RefreshModelsAsync();
        chat.PromptText = "hello";

        // Without a verified model, Enter is refused and the typed message stays in the box.
        await chat.PrepareTurnAsync();

        Assert.Equal("Enter is disabled until you choose a verified local model.", chat.StatusMessage);
        Assert.Equal(("hello", false), (chat.PromptText, chat.TurnInProgress));
    }

    [Fact]
    public async Task ChatEnterWhenTheModelRegistryCannotBeReadEndsTheTurnAndNamesTheFailure()
    {
        await ActivateTinyModelAsync();
        var chat = app.Get<ChatViewModel>();
        await chat.RefreshModelsAsync();
        // The registry is corrupted after the refresh, so the failure surfaces during the turn
        // rather than while loading models.
        await File.WriteAllTextAsync(app.Get<ILocalModelIntakeService>().GetRegistryPath(), "{");
        chat.PromptText = "hello";

        await chat.PrepareTurnAsync();

        Assert.StartsWith("Local model turn failed before a response", chat.StatusMessage, StringComparison.Ordinal);
        // The turn flag is cleared on failure too, so the screen cannot stay stuck in a turn.
        Assert.False(chat.TurnInProgress);
    }

    [Fact]
    public async Task RuntimeEvaluatesBlockedThenPassesOnceThePickedWorkerPackageIsInstalledAndAModelIsActive()
    {
        var runtime = app.Get<RuntimeViewModel>();
        await runtime.EvaluateAsync();
        Assert.Equal((LocalModelRuntimeGateState.Blocked, false), (runtime.GateState, runtime.WorkerEngineAvailable));

        // The folder picker returns this folder, and CopyWorker has already put a built worker in
        // it.
        app.Picker.Answer = CopyWorker();
        await runtime.SelectGgufPackageAdapterOutputDirectoryAsync();
        // The package is installed only with both the build and the install approvals set.
        runtime.GgufPackageBuildApproved = runtime.GgufPackageInstallApproved = true;
        await runtime.InstallGgufAdapterPackageAsync();

        Assert.Equal(app.Picker.Answer, runtime.GgufPackageAdapterOutputDirectory);
        // The hash shown on the screen must be the one the availability service reports for the
        // worker contract.
        Assert.Equal(app.Get<ILocalModelWorkerEngineAvailability>().GetStatus(GgufWorkerProcess.Contract).EngineExecutableSha256, runtime.GgufEngineExecutableSha256);
        Assert.NotEmpty(runtime.GgufEngineExecutableSha256);

        // A worker and an active model are both in place before the second evaluation.
        await ActivateTinyModelAsync();
        await runtime.EvaluateAsync();
        Assert.Equal((LocalModelRuntimeGateState.ReadyForWorker, "Runtime gate passed for the active verified local model."), (runtime.GateState, runtime.StatusMessage));
    }

    [Fact]
    public async Task GgufSmokeTestRefreshesToNotPassedThenARunCompletesAndExports()
    {
        var smoke = app.Get<GgufSmokeTestViewModel>();
        await smoke.RefreshAsync();
        // Any state except Passed is accepted before a run.
        Assert.NotEqual(LocalGgufSmokeTestEvidenceState.Passed, smoke.OverallState);

        await InstallWorkerAsync();
        await ActivateTinyModelAsync();
        await smoke.RunSmokeAsync();
        Assert.Equal("GGUF smoke run completed with current-run evidence state Passed.", smoke.StatusMessage);
        Assert.Equal(LocalGgufSmokeTestEvidenceState.Passed, smoke.OverallState);

        await smoke.ExportAsync();
        Assert.True(File.Exists(smoke.LatestExportPath));
    }

    [Fact]
    public async Task MemoryScansAnIntakePackageAndImportsTheSelectedOne()
    {
        var memory = app.Get<MemoryViewModel>();
        await memory.RefreshAsync();
        // The package goes into the intake folder the first refresh reported, and the second
        // refresh scans it.
        WritePackage(memory.IntakeDirectory, "p1");

        await memory.RefreshAsync();
        memory.SelectedCandidate = Assert.Single(memory.Candidates);
        await memory.ImportSelectedAsync();

        var profile = Assert.Single((await app.Get<ISolveliaMemoryPackageService>().LoadRegistryAsync()).Profiles);
        Assert.Equal(("p1", SolveliaMemoryProfileStatus.Imported), (profile.ProfileId, profile.Status));
        Assert.Contains(memory.Profiles, item => item.ProfileId == "p1");
    }

    [Fact]
    public async Task MemoryCapturedWizardExportNeedsTheOwnersApprovalBeforeImport()
    {
        var memory = app.Get<MemoryViewModel>();
        await memory.RefreshAsync();
        // Returns the path where the wizard's captured export is expected to land.
        var target = memory.PrepareWizardExportCapture("wizard.solvelia");
        Assert.NotEmpty(target);
        // Stands in for the wizard writing its export. The overwrite covers a file already sitting
        // at the target.
        File.Move(WritePackage(memory.IntakeDirectory, "w1"), target, overwrite: true);
        await memory.CompleteWizardExportCaptureAsync(target);
        Assert.True(memory.WizardExportCaptured, memory.WizardStatus);

        // A captured wizard package is not imported until its approval is checked.
        await memory.ImportSelectedAsync();
        Assert.Equal("Check local wizard import approval before importing the captured package.", memory.StatusMessage);

        memory.WizardImportApprovalChecked = true;
        await memory.ImportSelectedAsync();
        Assert.Contains(memory.Profiles, item => item.ProfileId == "w1");
        // The import uses up the approval, so the next import needs a new check.
        Assert.False(memory.WizardImportApprovalChecked);
    }

    [Fact]
    public async Task FilesRegistersAnInboxFileOnlyWithApprovalAndSpendsTheApproval()
    {
        var files = app.Get<FilesViewModel>();
        await files.RefreshAsync();
        // The file is written after the first refresh, so only the second refresh lists it.
        await File.WriteAllTextAsync(Path.Combine(files.InboxDirectory, "notes.txt"), "local notes");

        await files.RefreshAsync();
        files.SelectedCandidate = Assert.Single(files.Candidates);
        // Without approval, nothing is registered.
        await files.RegisterSelectedAsync();
        Assert.Equal(0, files.RegisteredCount);

        // The candidate is taken from the list again; it must still be the only one after the
        // refused attempt.
        files.SelectedCandidate = Assert.Single(files.Candidates);
        files.RegistrationApprovalChecked = true;
        await files.RegisterSelectedAsync();
        Assert.Equal(1, files.RegisteredCount);
        // The approval is spent by the registration.
        Assert.False(files.RegistrationApprovalChecked);
    }

    [Fact]
    public async Task SettingsLoadsSavesToTheStoreAndLoadsBackInAFreshScreen()
    {
        var settings = app.Get<SettingsViewModel>();
        await settings.LoadAsync();
        Assert.Equal("Settings loaded. Changes stay on this computer unless an optional plugin is enabled.", settings.StatusMessage);
        Assert.NotEmpty(settings.PluginCatalogEntries);

        settings.StartWithWindows = true;
        await settings.SaveAsync();
        Assert.Equal("Settings saved on this computer.", settings.StatusMessage);

        // A second view model from the same composition, so its values can only come from the
        // settings store.
        var reloaded = app.Get<SettingsViewModel>();
        await reloaded.LoadAsync();
        // Saving StartWithWindows also records the sign-in start request.
        Assert.True(reloaded.Settings.StartWithWindows && reloaded.Settings.StartAtSignInRequested);
    }

    [Fact]
    public async Task SettingsCommandExecutionGateIsRefusedWithoutApprovalOrScope()
    {
        var settings = app.Get<SettingsViewModel>();
        await settings.LoadAsync();
        var before = await app.Get<ISettingsStore>().LoadAsync();

        await settings.EnableCommandExecutionGateAsync();
        Assert.Equal("Command execution gate change blocked: explicit owner approval is required.", settings.StatusMessage);

        settings.CommandExecutionGateApprovalChecked = true;
        await settings.EnableCommandExecutionGateAsync();
        // With approval but no load session ID, the change is still blocked, and the approval is
        // cleared anyway.
        Assert.StartsWith("Command execution gate change blocked: load session ID", settings.StatusMessage, StringComparison.Ordinal);
        Assert.False(settings.CommandExecutionGateApprovalChecked);
        // Neither refused attempt changed the stored gate value.
        Assert.Equal(before.CommandExecutionGateEnabled, (await app.Get<ISettingsStore>().LoadAsync()).CommandExecutionGateEnabled);
    }

    private string CopyWorker()
    {
        var folder = Path.Combine(app.PathProvider.GetRootDirectory(), "Adapter");
        GgufWorkerProcess.CopyBuiltWorker(folder);
        return folder;
    }

    private async Task InstallWorkerAsync()
    {
        var publisher = app.Get<ILocalGgufWorkerAdapterPackagePublisher>();
        var installed = await publisher.InstallGgufAdapterPackageAsync(RuntimeComposition.PublishRequest(app.PathProvider, publisher, DateTimeOffset.UtcNow), DateTimeOffset.UtcNow);
        Assert.Equal(LocalGgufWorkerAdapterPackagePublishOutcome.Installed, installed.Outcome);
    }

    private async Task RegisterFilesAsync(params (string Name, string Text)[] files)
    {
        var workspace = app.Get<ILocalFileWorkspaceService>();
        foreach (var (name, text) in files)
        {
            // CreateDirectory returns the inbox whether or not it already existed, so each file is
            // written into it.
            await File.WriteAllTextAsync(Path.Combine(Directory.CreateDirectory(workspace.GetInboxDirectory()).FullName, name), text);
            Assert.Equal(LocalFileContextRegistrationOutcome.Succeeded, (await workspace.RegisterContextFileAsync(name, DateTimeOffset.UtcNow, true)).Outcome);
        }
    }

    /// <summary>
    /// Model sources come from the test's own folder, not from the app-data folder.
    /// </summary>
    private Task<string> ActivateTinyModelAsync() => RuntimeComposition.ActivateTinyModelAsync(
        app.Get<ILocalModelIntakeService>(), app.Get<ISolveliaMemoryPackageService>(), sources.Path, DateTimeOffset.UtcNow);

    /// <summary>A .solvelia package in the published format, written through the memory tests' writer into this app's intake.</summary>
    private static string WritePackage(string intakeDirectory, string profileId)
    {
        // The fixture is disposed on return, so its package is copied into the intake rather than
        // referenced where it was written.
        using var fixture = new MemoryPackageFixture();
        var path = fixture.WritePackage(profileId + ".solvelia", profileId);
        var target = Path.Combine(intakeDirectory, profileId + ".solvelia");
        File.Copy(path, target, true);
        return target;
    }
}
