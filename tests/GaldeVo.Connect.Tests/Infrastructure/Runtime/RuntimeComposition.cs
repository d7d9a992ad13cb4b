using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Services;
using GaldeVo.Connect.Infrastructure.Settings;
using GaldeVo.Connect.Tests.Core;
using GaldeVo.Connect.Tests.GgufWorker;

namespace GaldeVo.Connect.Tests.Infrastructure.Runtime;

/// <summary>
/// The worker engine, runtime, chat and smoke-test services composed as the infrastructure
/// registration composes them, over a temp app-data folder, with the model intake and SOLVELIA
/// memory package services that they read.
/// </summary>
internal sealed class RuntimeComposition : IDisposable
{
    public const string Contract = GgufWorkerProcess.Contract;
    public static readonly DateTimeOffset Now = new(2025, 3, 4, 10, 0, 0, TimeSpan.Zero);

    public RuntimeComposition()
    {
        var fileSystem = AppData.FileSystem;
        var paths = AppData.PathProvider;
        StoragePaths = new LocalModelStoragePathService(paths, new JsonSettingsStore(paths, fileSystem));
        var processRunner = new LocalWorkerProcessRunner(fileSystem);
        GgufAdapter = new LocalGgufExecutableWorkerEngineAdapter(fileSystem, paths, processRunner, StoragePaths);
        var onnxAdapter = new LocalOnnxExecutableWorkerEngineAdapter(fileSystem, paths, processRunner, StoragePaths);
        Availability = new LocalModelWorkerEngineAvailabilityService(GgufAdapter, onnxAdapter);
        Installer = new LocalWorkerEnginePackageInstaller(GgufAdapter, onnxAdapter);
        Publisher = new LocalGgufWorkerAdapterPackagePublisher(paths, GgufAdapter, new LocalWorkerEnginePackageBuilder(GgufAdapter, onnxAdapter), Installer);
        var policy = new LocalModelPolicyEngine();
        Intake = new LocalModelIntakeService(fileSystem, paths, StoragePaths, new LocalModelVerifierService(fileSystem), policy, new LocalModelRegistryDatabaseService(fileSystem, paths, StoragePaths));
        RuntimeHost = new LocalModelRuntimeHostService(fileSystem, Intake, policy, Availability);
        var appInstance = new DesktopAppInstanceContext();
        Memory = new SolveliaMemoryPackageService(paths, fileSystem, appInstance, AppData.AuditLog);
        Chat = new LocalChatSessionService(fileSystem, paths, RuntimeHost, Memory, appInstance, new LocalFileWorkspaceService(paths, fileSystem));
        WorkerHost = new LocalModelWorkerHostManager(fileSystem, paths, GgufAdapter, onnxAdapter);
        ProviderSdk = new LocalModelProviderSdk(Chat, WorkerHost);
        SmokeEvidence = new LocalGgufSmokeTestEvidenceService(fileSystem, paths, RuntimeHost, Availability, WorkerHost, new DesktopAppRuntimeIdentityEvidenceService());
        SmokeRunner = new LocalGgufSmokeTestRunnerService(ProviderSdk, SmokeEvidence);
    }

    public TempAppData AppData { get; } = new();
    public LocalModelStoragePathService StoragePaths { get; }
    public LocalGgufExecutableWorkerEngineAdapter GgufAdapter { get; }
    public LocalModelWorkerEngineAvailabilityService Availability { get; }
    public LocalWorkerEnginePackageInstaller Installer { get; }
    public LocalGgufWorkerAdapterPackagePublisher Publisher { get; }
    public TempFolder Sources { get; } = new();
    public LocalModelIntakeService Intake { get; }
    public SolveliaMemoryPackageService Memory { get; }
    public LocalModelRuntimeHostService RuntimeHost { get; }
    public LocalChatSessionService Chat { get; }
    public LocalModelWorkerHostManager WorkerHost { get; }
    public LocalModelProviderSdk ProviderSdk { get; }
    public LocalGgufSmokeTestEvidenceService SmokeEvidence { get; }
    public LocalGgufSmokeTestRunnerService SmokeRunner { get; }

    /// <summary>A publish request for the built worker copied into its own adapter folder.</summary>
    public LocalGgufWorkerAdapterPackagePublishRequest PublishRequest() => PublishRequest(AppData.PathProvider, Publisher, Now);

    public static LocalGgufWorkerAdapterPackagePublishRequest PublishRequest(IAppDataPathProvider paths, ILocalGgufWorkerAdapterPackagePublisher publisher, DateTimeOffset now)
    {
        var folder = Path.Combine(paths.GetRootDirectory(), "Adapter");
        if (!Directory.Exists(folder))
        {
            GgufWorkerProcess.CopyBuiltWorker(folder);
        }

        return new LocalGgufWorkerAdapterPackagePublishRequest
        {
            AdapterOutputDirectory = folder,
            OutputPackagePath = publisher.CreateDefaultOutputPackagePath(now),
            LicenseId = "galdevo-managed-gguf-worker",
            Revision = "test",
            UserApprovedBuild = true,
            UserApprovedInstall = true
        };
    }

    /// <summary>
    /// Takes the tiny GGUF Llama through the model intake (owner sidecars, staging, verified
    /// content-addressed storage), activates it and loads the built-in local chat profile, as the
    /// Models and Chat screens do before a turn.
    /// </summary>
    public Task<string> ActivateTinyModelAsync() => ActivateTinyModelAsync(Intake, Memory, Sources.Path, Now);

    public static async Task<string> ActivateTinyModelAsync(ILocalModelIntakeService intake, ISolveliaMemoryPackageService memory, string sources, DateTimeOffset now)
    {
        var folder = Path.Combine(sources, "tiny");
        Directory.CreateDirectory(folder);
        GgufWorkerProcess.WriteModel(Path.Combine(folder, "tiny.gguf"));
        await intake.WriteFolderSidecarsAsync(new LocalModelFolderSidecarWriteRequest
        {
            SourceFolderPath = folder,
            ArtifactFileName = "tiny.gguf",
            LicenseId = "MIT",
            Revision = "r1",
            HardwareFit = "compatible",
            LocalUseAllowed = true,
            UserApprovedWrite = true
        }, now);
        await intake.StageFolderToIntakeAsync(new LocalModelFolderIntakeStageRequest
        {
            SourceFolderPath = folder,
            IntakePackageName = "tiny",
            ArtifactFileName = "tiny.gguf",
            UserApprovedStage = true
        }, now);
        await intake.ProcessIntakeAsync(now);
        var entry = Assert.Single((await intake.LoadRegistryAsync()).Entries);
        Assert.True((await intake.ActivateAsync(entry.EntryId, now)).Outcome == LocalModelLifecycleOutcome.Succeeded, string.Join(" | ", entry.Findings));
        await memory.EnsureBuiltInLocalChatProfileLoadedAsync(now);
        return entry.EntryId;
    }

    /// <summary>A chat turn on the active model with the user's runtime and worker approval.</summary>
    public static LocalModelProviderTurnRequest Turn(string prompt = "user: AB") => new()
    {
        PromptText = prompt,
        UserApprovedRuntimeStart = true,
        UserApprovedWorkerStart = true,
        Sampling = new LocalChatSamplingOptions { MaximumOutputTokens = 4 }
    };

    public void Dispose()
    {
        Sources.Dispose();
        AppData.Dispose();
    }
}
