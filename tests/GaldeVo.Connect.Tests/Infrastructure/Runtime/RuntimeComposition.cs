using System.Reflection;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;
using GaldeVo.Connect.Infrastructure.Services;
using GaldeVo.Connect.Infrastructure.Settings;
using GaldeVo.Connect.Tests.GgufWorker;

namespace GaldeVo.Connect.Tests.Infrastructure.Runtime;

/// <summary>
/// The worker engine, runtime, chat and smoke-test services composed as the infrastructure
/// registration composes them, over a temp app-data folder. The model registry and the SOLVELIA
/// profile registry belong to services of issues still open (model intake, memory packages): the
/// model registry file is written here as the intake writes it, and the memory package service is
/// a stand-in that answers LoadRegistryAsync only.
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
        RuntimeHost = new LocalModelRuntimeHostService(fileSystem, StoragePaths, Availability);
        var memory = DispatchProxy.Create<ISolveliaMemoryPackageService, MemoryRegistryStandIn>();
        Chat = new LocalChatSessionService(fileSystem, paths, RuntimeHost, memory, new DesktopAppInstanceContext());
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
    public LocalModelRuntimeHostService RuntimeHost { get; }
    public LocalChatSessionService Chat { get; }
    public LocalModelWorkerHostManager WorkerHost { get; }
    public LocalModelProviderSdk ProviderSdk { get; }
    public LocalGgufSmokeTestEvidenceService SmokeEvidence { get; }
    public LocalGgufSmokeTestRunnerService SmokeRunner { get; }

    /// <summary>A publish request for the built worker copied into its own adapter folder.</summary>
    public LocalGgufWorkerAdapterPackagePublishRequest PublishRequest()
    {
        var folder = Path.Combine(AppData.PathProvider.GetRootDirectory(), "Adapter");
        if (!Directory.Exists(folder))
        {
            GgufWorkerProcess.CopyBuiltWorker(folder);
        }

        return new LocalGgufWorkerAdapterPackagePublishRequest
        {
            AdapterOutputDirectory = folder,
            OutputPackagePath = Publisher.CreateDefaultOutputPackagePath(Now),
            LicenseId = "galdevo-managed-gguf-worker",
            Revision = "test",
            UserApprovedBuild = true,
            UserApprovedInstall = true
        };
    }

    /// <summary>Stores the tiny GGUF Llama in the content store and records it as the active registry entry.</summary>
    public async Task ActivateTinyModelAsync()
    {
        var store = StoragePaths.GetContentStoreDirectory();
        Directory.CreateDirectory(store);
        var model = File.ReadAllBytes(GgufWorkerProcess.WriteModel(Path.Combine(store, "tiny.gguf")));
        var sidecarSha256 = GgufWorkerProcess.Sha256("sidecar"u8.ToArray());
        var registry = new LocalModelRegistryDocument
        {
            ActivationAllowed = true,
            ActiveEntryId = "tiny",
            Entries =
            [
                new LocalModelRegistryEntry
                {
                    EntryId = "tiny",
                    Name = "Tiny Llama",
                    Format = LocalModelArtifactFormat.Gguf,
                    SizeBytes = model.Length,
                    Sha256 = GgufWorkerProcess.Sha256(model),
                    Status = LocalModelRegistryStatus.Active,
                    StoredArtifactRelativePath = "Store\\sha256\\tiny.gguf",
                    StoredLicenseSidecarRelativePath = "Store\\sha256\\tiny.license.json",
                    StoredLicenseSidecarSha256 = sidecarSha256,
                    StoredInventorySidecarRelativePath = "Store\\sha256\\tiny.inventory.json",
                    StoredInventorySidecarSha256 = sidecarSha256,
                    ContentAddressed = true,
                    ImmutableSnapshot = true,
                    ActivationAllowed = true
                }
            ]
        };
        Directory.CreateDirectory(Path.GetDirectoryName(StoragePaths.GetRegistryPath())!);
        await new AtomicJsonFileStore<LocalModelRegistryDocument>(AppData.FileSystem, GaldeVoJsonContext.Default.LocalModelRegistryDocument, static () => new())
            .WriteAsync(StoragePaths.GetRegistryPath(), registry);
    }

    /// <summary>A chat turn on the active model with the user's runtime and worker approval.</summary>
    public static LocalModelProviderTurnRequest Turn(string prompt = "user: AB") => new()
    {
        PromptText = prompt,
        UserApprovedRuntimeStart = true,
        UserApprovedWorkerStart = true,
        Sampling = new LocalChatSamplingOptions { MaximumOutputTokens = 4 }
    };

    public static async Task<List<LocalModelWorkerStreamEvent>> StreamAsync(IAsyncEnumerable<LocalModelWorkerStreamEvent> stream)
    {
        var events = new List<LocalModelWorkerStreamEvent>();
        await foreach (var item in stream)
        {
            events.Add(item);
        }

        return events;
    }

    public void Dispose() => AppData.Dispose();

    /// <summary>
    /// Stands in for the SOLVELIA memory package service (issue 16) with a registry whose current
    /// load session, for the default app instance, points to the imported profile p1.
    /// </summary>
    public class MemoryRegistryStandIn : DispatchProxy
    {
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) =>
            targetMethod?.Name == nameof(ISolveliaMemoryPackageService.LoadRegistryAsync)
                ? Task.FromResult(new SolveliaMemoryProfileRegistryDocument
                {
                    Profiles = [new SolveliaMemoryProfileEntry { ProfileId = "p1", DisplayName = "Profile One" }],
                    LoadSessions =
                    [
                        new SolveliaMemoryLoadSession
                        {
                            LoadSessionId = "load-1",
                            AppInstanceId = DesktopAppInstanceContext.DefaultAppInstanceId,
                            IsCurrentForAppInstance = true,
                            ProfileId = "p1",
                            UaiRelativePath = "Memories/Profiles/p1/.uai",
                            SessionRelativePath = "Memories/Sessions/load-1.json",
                            LongTermMemoryRootId = "root-1",
                            LongTermMemoryRootRelativePath = "Profiles/p1",
                            LongTermMemoryMode = SolveliaLongTermMemoryMode.Isolated,
                            LoadedUtc = Now,
                            RuntimeExecutionAllowed = false
                        }
                    ]
                })
                : throw new NotSupportedException(targetMethod?.Name);
    }
}
