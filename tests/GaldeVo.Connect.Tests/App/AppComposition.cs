using GaldeVo.Connect.App.Services;
using GaldeVo.Connect.App.ViewModels;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Services;
using GaldeVo.Connect.Ipc.Services;
using GaldeVo.Connect.Tests.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace GaldeVo.Connect.Tests.App;

/// <summary>
/// The container App.xaml.cs builds: AddGaldeVoInfrastructure(), AddGaldeVoIpc(), then App's own
/// services and view models, with app data in a temp folder. The WinUI-only services (tray,
/// notifications, startup task, pickers) are small fakes of their interfaces; the WinUI browser
/// launcher and runtime identity stay the infrastructure's own.
/// </summary>
internal sealed class AppComposition : IAsyncDisposable
{
    /// <summary>
    /// Created before the constructor body runs, so its PathProvider exists in time to be
    /// registered below. DisposeAsync deletes it only after the provider is gone.
    /// </summary>
    private readonly TempAppData appData = new();

    public AppComposition(Action<IServiceCollection>? configure = null)
    {
        var services = new ServiceCollection();
        services.AddGaldeVoInfrastructure();
        services.AddGaldeVoIpc();
        // This is registered after AddGaldeVoInfrastructure(), so a single resolve of
        // IAppDataPathProvider gets this temp-folder instance: the container returns the last
        // registration.
        services.AddSingleton<IAppDataPathProvider>(appData.PathProvider);
        services.AddSingleton<ITrayIconService, FakeTray>();
        // Property initializers run before the constructor body, so this is the same
        // FakeNotifications a test later reads through Notifications.Shown.
        services.AddSingleton<IAppNotificationService>(Notifications);
        services.AddSingleton<ProtocolActivationService>();
        services.AddSingleton<IStartupTaskService, FakeStartupTask>();
        // The same instance is exposed as Picker, so a test sets Answer on the object the view
        // models actually call.
        services.AddSingleton<IDesktopPathSelectionService>(Picker);
        services.AddSingleton<ISelfDogfoodFeedbackService, SelfDogfoodFeedbackService>();
        services.AddTransient<HumanOnboardingWizardViewModel>();
        services.AddTransient<LocalActionRehearsalViewModel>();
        services.AddTransient<FirstLocalSessionWizardViewModel>();
        services.AddTransient<ReceiptTimelineReviewViewModel>();
        services.AddTransient<HumanEvidenceReviewViewModel>();
        services.AddTransient<HumanFixItPlannerViewModel>();
        services.AddTransient<HumanSafeTaskChecklistViewModel>();
        services.AddTransient<HumanMemoryNavigatorViewModel>();
        services.AddTransient<HumanLearningPathViewModel>();
        services.AddTransient<HumanAgentBriefViewModel>();
        services.AddTransient<HumanAgentResponseInboxViewModel>();
        services.AddTransient<HumanDecisionJournalViewModel>();
        services.AddTransient<HumanOperatorRunbookViewModel>();
        services.AddTransient<HumanPreFlightReviewViewModel>();
        services.AddTransient<DeveloperGatewayGuideViewModel>();
        services.AddTransient<BrowserValidatorWorkbenchViewModel>();
        services.AddTransient<HumanSiteClarityViewModel>();
        services.AddTransient<ModelsViewModel>();
        services.AddTransient<RuntimeViewModel>();
        // This is the only view model kept as a singleton, so every resolve from this provider
        // shares one ChatViewModel and its state.
        services.AddSingleton<ChatViewModel>();
        services.AddTransient<GgufSmokeTestViewModel>();
        services.AddTransient<MemoryViewModel>();
        services.AddTransient<FilesViewModel>();
        services.AddTransient<HumanExperienceGuideViewModel>();
        services.AddTransient<DashboardViewModel>();
        services.AddTransient<DevicePairingViewModel>();
        services.AddTransient<PermissionsViewModel>();
        services.AddTransient<ApprovalQueueViewModel>();
        services.AddTransient<FirstRunDemoViewModel>();
        services.AddTransient<HandoffReadinessViewModel>();
        services.AddTransient<ReleaseEvidenceCenterViewModel>();
        services.AddTransient<WindowsBuildRemediationViewModel>();
        services.AddTransient<SolveliaTalismanClientViewModel>();
        services.AddTransient<DesktopFeatureReviewViewModel>();
        services.AddTransient<AuditLogViewModel>();
        services.AddTransient<GovernanceViewModel>();
        services.AddTransient<AgentStatusViewModel>();
        services.AddTransient<DiagnosticsViewModel>();
        services.AddTransient<WindowsValidationViewModel>();
        services.AddTransient<InstallerReadinessViewModel>();
        services.AddTransient<UxSmokeTestViewModel>();
        services.AddTransient<RealDesktopFeatureReviewViewModel>();
        services.AddTransient<ChatControlViewModel>();
        services.AddTransient<ReviewCenterViewModel>();
        services.AddTransient<ReviewExportViewModel>();
        services.AddTransient<ScenarioLabViewModel>();
        services.AddTransient<OnboardingViewModel>();
        services.AddTransient<SettingsViewModel>();
        // This runs after every default registration, so a test's own registration of a service
        // type wins over the one above.
        configure?.Invoke(services);
        // The provider is built once, so changes to the collection after this point are never
        // seen.
        Services = services.BuildServiceProvider();
    }

    public ServiceProvider Services { get; }

    public LocalAppDataPathProvider PathProvider => appData.PathProvider;

    public FakeNotifications Notifications { get; } = new();

    public FakePicker Picker { get; } = new();

    /// <summary>
    /// Throws when T was never registered, rather than returning null.
    /// </summary>
    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>
    /// The provider goes first so the services it owns are disposed before the temp app-data folder
    /// is removed.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await Services.DisposeAsync();
        appData.Dispose();
    }

    internal sealed class FakeNotifications : IAppNotificationService
    {
        public List<AgentInboxRequest> Shown { get; } = [];

        public void Register()
        {
        }

        public Task ShowAgentInboxRequestAsync(AgentInboxRequest request, CancellationToken cancellationToken = default)
        {
            Shown.Add(request);
            return Task.CompletedTask;
        }
    }

    internal sealed class FakePicker : IDesktopPathSelectionService
    {
        public string? Answer { get; set; }

        /// <summary>
        /// Both pickers ignore the title and current path and return whatever Answer holds at the
        /// time of the call.
        /// </summary>
        public Task<string?> PickFolderAsync(string title, string? currentPath, CancellationToken cancellationToken = default) => Task.FromResult(Answer);

        public Task<string?> PickZipPackagePathAsync(string title, string? currentPath, CancellationToken cancellationToken = default) => Task.FromResult(Answer);
    }

    private sealed class FakeStartupTask : IStartupTaskService
    {
        private StartupTaskPreferenceSnapshot snapshot = new();

        public Task<StartupTaskPreferenceSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default) => Task.FromResult(snapshot);

        public Task<StartupTaskPreferenceSnapshot> SetRequestedAsync(bool isRequested, CancellationToken cancellationToken = default)
        {
            // The with-expression keeps every other field of the snapshot and changes only
            // IsRequested.
            snapshot = snapshot with { IsRequested = isRequested };
            return Task.FromResult(snapshot);
        }
    }

    private sealed class FakeTray : ITrayIconService
    {
#pragma warning disable CS0067
        public event EventHandler? OpenDashboardRequested;
        public event EventHandler? OpenApprovalQueueRequested;
        public event EventHandler? CreateDemoRequestRequested;
        public event EventHandler? ExportReviewPacketRequested;
        public event EventHandler? SettingsRequested;
        public event EventHandler? QuitRequested;
#pragma warning restore CS0067

        public Task InitializeAsync(TrayStatusSnapshot snapshot) => Task.CompletedTask;

        public Task UpdateAsync(TrayStatusSnapshot snapshot) => Task.CompletedTask;

        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }
}
