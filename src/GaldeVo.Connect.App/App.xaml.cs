/*
 * Builds the dependency-injection host for the WinUI desktop app and then drives launch. At launch
 * it picks a startup route from the local model registry and shows the main window unless a
 * protocol link or a notification started the app. It then runs best-effort startup steps:
 * notification registration, update check, tray setup, packaged GGUF worker refresh, background
 * sync and self-dogfood feedback. Protocol links, notification clicks and tray menu items all end
 * in OpenWindowRoute, which shows the window and navigates to a route key. The static Services
 * provider is assigned once in the constructor and every static helper reads it. Failures in
 * optional steps and unhandled exceptions are appended as JSON lines by RecordStartupDiagnostic
 * instead of stopping the app.
 */
using GaldeVo.Connect.App.Services;
using GaldeVo.Connect.App.ViewModels;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Services;
using GaldeVo.Connect.Ipc.Services;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace GaldeVo.Connect.App;

public partial class App : Application
{
    /// <summary>
    /// Contract key handed to the worker-engine availability check to locate the installed GGUF
    /// worker.
    /// </summary>
    private const string GgufWorkerContract = "galdevo.runtime.gguf.chat-instruct.v1";
    /// <summary>
    /// Its presence in the packaged adapter directory decides whether a worker refresh is attempted
    /// at all.
    /// </summary>
    private const string GgufWorkerExecutableFileName = "GaldeVo.Connect.GgufWorker.exe";

    /// <summary>
    /// Built once in the constructor and kept for the app's lifetime; its provider is what Services
    /// exposes.
    /// </summary>
    private readonly IHost host;
    /// <summary>
    /// Null until OnLaunched resolves MainWindow, so the route helpers check it and do nothing
    /// before then.
    /// </summary>
    private MainWindow? window;

    public App()
    {
        InitializeComponent();
        // The three exception hooks are attached before the host is built, so later XAML, thread
        // and unobserved-task failures reach RecordStartupDiagnostic.
        UnhandledException += OnUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnhandledException;
        TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

        var builder = Host.CreateApplicationBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Information);
        builder.Services.AddGaldeVoInfrastructure();
        builder.Services.AddGaldeVoIpc();
        builder.Services.AddSingleton<IExternalBrowserLauncher, WinUiExternalBrowserLauncher>();
        builder.Services.AddSingleton<IDesktopAppRuntimeIdentityEvidenceService, WinUiDesktopAppRuntimeIdentityEvidenceService>();
        builder.Services.AddSingleton<MainWindow>();
        builder.Services.AddSingleton<TrayIconService>();
        // The interface is forwarded to the concrete singleton instead of being registered on its
        // own, so resolving TrayIconService or ITrayIconService yields the same object rather than
        // two separate instances.
        builder.Services.AddSingleton<ITrayIconService>(provider => provider.GetRequiredService<TrayIconService>());
        builder.Services.AddSingleton<WindowsAppNotificationService>();
        // Same forwarding as the tray: OnLaunched subscribes on the concrete
        // WindowsAppNotificationService, and callers using IAppNotificationService get that same
        // instance.
        builder.Services.AddSingleton<IAppNotificationService>(provider => provider.GetRequiredService<WindowsAppNotificationService>());
        builder.Services.AddSingleton<ProtocolActivationService>();
        builder.Services.AddSingleton<IStartupTaskService, StartupTaskService>();
        builder.Services.AddSingleton<IDesktopPathSelectionService, WinUiPathSelectionService>();
        builder.Services.AddSingleton<IDesktopObservationPreviewService, RedactedDesktopObservationPreviewService>();
        builder.Services.AddSingleton<ISelfDogfoodFeedbackService, SelfDogfoodFeedbackService>();
        builder.Services.AddTransient<HumanOnboardingWizardViewModel>();
        builder.Services.AddTransient<LocalActionRehearsalViewModel>();
        builder.Services.AddTransient<FirstLocalSessionWizardViewModel>();
        builder.Services.AddTransient<ReceiptTimelineReviewViewModel>();
        builder.Services.AddTransient<HumanEvidenceReviewViewModel>();
        builder.Services.AddTransient<HumanFixItPlannerViewModel>();
        builder.Services.AddTransient<HumanSafeTaskChecklistViewModel>();
        builder.Services.AddTransient<HumanMemoryNavigatorViewModel>();
        builder.Services.AddTransient<HumanLearningPathViewModel>();
        builder.Services.AddTransient<HumanAgentBriefViewModel>();
        builder.Services.AddTransient<HumanAgentResponseInboxViewModel>();
        builder.Services.AddTransient<HumanDecisionJournalViewModel>();
        builder.Services.AddTransient<HumanOperatorRunbookViewModel>();
        builder.Services.AddTransient<HumanPreFlightReviewViewModel>();
        builder.Services.AddTransient<DeveloperGatewayGuideViewModel>();
        builder.Services.AddTransient<BrowserValidatorWorkbenchViewModel>();
        builder.Services.AddTransient<HumanSiteClarityViewModel>();
        builder.Services.AddTransient<ModelsViewModel>();
        builder.Services.AddTransient<RuntimeViewModel>();
        // Registered as a singleton unlike the transient view models around it, so every resolve
        // shares one ChatViewModel and its state, while the others are created anew on each
        // resolve.
        builder.Services.AddSingleton<ChatViewModel>();
        builder.Services.AddTransient<GgufSmokeTestViewModel>();
        builder.Services.AddTransient<MemoryViewModel>();
        builder.Services.AddTransient<FilesViewModel>();
        builder.Services.AddTransient<HumanExperienceGuideViewModel>();
        builder.Services.AddTransient<DashboardViewModel>();
        builder.Services.AddTransient<DevicePairingViewModel>();
        builder.Services.AddTransient<PermissionsViewModel>();
        builder.Services.AddTransient<ApprovalQueueViewModel>();
        builder.Services.AddTransient<FirstRunDemoViewModel>();
        builder.Services.AddTransient<HandoffReadinessViewModel>();
        builder.Services.AddTransient<ReleaseEvidenceCenterViewModel>();
        builder.Services.AddTransient<WindowsBuildRemediationViewModel>();
        builder.Services.AddTransient<SolveliaTalismanClientViewModel>();
        builder.Services.AddTransient<DesktopFeatureReviewViewModel>();
        builder.Services.AddTransient<AuditLogViewModel>();
        builder.Services.AddTransient<GovernanceViewModel>();
        builder.Services.AddTransient<AgentStatusViewModel>();
        builder.Services.AddTransient<DiagnosticsViewModel>();
        builder.Services.AddTransient<WindowsValidationViewModel>();
        builder.Services.AddTransient<InstallerReadinessViewModel>();
        builder.Services.AddTransient<UxSmokeTestViewModel>();
        builder.Services.AddTransient<RealDesktopFeatureReviewViewModel>();
        builder.Services.AddTransient<ChatControlViewModel>();
        builder.Services.AddTransient<LocalActionQueueViewModel>();
        builder.Services.AddTransient<ReviewCenterViewModel>();
        builder.Services.AddTransient<ReviewExportViewModel>();
        builder.Services.AddTransient<ScenarioLabViewModel>();
        builder.Services.AddTransient<OnboardingViewModel>();
        builder.Services.AddTransient<SettingsViewModel>();
        // Until Services is assigned here it holds null despite its non-nullable type, so any
        // static helper called earlier would fail on its first resolve.
        host = builder.Build();
        Services = host.Services;
    }

    /// <summary>
    /// Static so that static helpers can resolve services without an App instance; the private
    /// setter is only used by the constructor.
    /// </summary>
    public static IServiceProvider Services { get; private set; } = null!;

    /// <summary>
    /// Order of steps: activation arguments are read first so the foreground decision is known, the
    /// route is resolved before the window is created so the first page matches registry state, and
    /// the open-request handler is attached before Register is called. ConfigureAwait(true) resumes
    /// each await on the UI context, which the window calls need.
    /// </summary>
    protected override async void OnLaunched(LaunchActivatedEventArgs args)
    {
        var activatedArguments = Microsoft.Windows.AppLifecycle.AppInstance.GetCurrent().GetActivatedEventArgs();
        // Example: a normal launch has Kind Launch and gives true; a protocol link or a toast
        // click gives false, so the window stays hidden until HandleActivationAsync opens a route.
        var foregroundOnNormalLaunch = ShouldActivateForegroundOnLaunch(activatedArguments);
        var startupRoute = await ResolveStartupRouteAsync().ConfigureAwait(true);
        window = Services.GetRequiredService<MainWindow>();
        window.ApplyStartupRoute(startupRoute);
        if (foregroundOnNormalLaunch)
        {
            window.ShowFromTaskbarCorner();
        }

        var notificationService = Services.GetRequiredService<WindowsAppNotificationService>();
        notificationService.RequestOpenRequested += OnNotificationRequestOpenRequested;
        TryRegisterNotificationService(notificationService);
        // Not awaited: the update check runs while the remaining steps continue, and its own catch
        // is what records any failure.
        TryCheckForUpdatesOnLaunchAsync(notificationService);
        WireTrayIconEvents();
        await TryInitializeTrayAsync().ConfigureAwait(true);
        await TryRefreshPackagedGgufWorkerAsync().ConfigureAwait(true);
        TryStartDorteRioBackgroundSync();
        // Passes true rather than the computed flag; protocol and notification activations return
        // before the flag is read, and any other kind shows the window here.
        await HandleActivationAsync(activatedArguments, true).ConfigureAwait(true);
        // Runs last, so its navigation to LocalActionQueue comes after whatever route activation
        // chose.
        await TryRecordSelfDogfoodChildStartupAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Raised by the notification service while the app is running; it uses the same open path as a
    /// cold-start notification activation.
    /// </summary>
    private async void OnNotificationRequestOpenRequested(object? sender, AgentInboxRequestOpenRequestedEventArgs args)
    {
        await OpenAgentInboxRequestAsync(args.RequestId).ConfigureAwait(true);
    }

    private void WireTrayIconEvents()
    {
        var tray = Services.GetRequiredService<ITrayIconService>();
        // The open-dashboard tray item navigates to the Chat route, not the Dashboard route.
        tray.OpenDashboardRequested += (_, _) => OpenWindowRoute("Chat");
        tray.OpenApprovalQueueRequested += (_, _) => OpenWindowRoute("ApprovalQueue");
        tray.CreateDemoRequestRequested += async (_, _) => await CreateTrayDemoRequestAsync().ConfigureAwait(true);
        tray.ExportReviewPacketRequested += (_, _) => OpenWindowRoute("ReviewExport");
        tray.SettingsRequested += (_, _) => OpenWindowRoute("Settings");
        // Quit runs strictly in order: the window is marked for explicit quit, background sync is
        // stopped, the tray is disposed, and only after those awaits finish is Exit called.
        tray.QuitRequested += async (_, _) =>
        {
            window?.PrepareForExplicitQuit();
            await TryStopDorteRioBackgroundSyncAsync().ConfigureAwait(true);
            // The cast requires the resolved tray object to implement IAsyncDisposable.
            await ((IAsyncDisposable)tray).DisposeAsync().ConfigureAwait(true);
            Exit();
        };
    }

    /// <summary>
    /// The tray is initialized from a status snapshot taken just before; this is only called
    /// through TryInitializeTrayAsync, which catches its failures.
    /// </summary>
    private async Task InitializeTrayAsync()
    {
        var trayStatus = await Services.GetRequiredService<ITrayStatusService>().GetSnapshotAsync().ConfigureAwait(true);
        await Services.GetRequiredService<ITrayIconService>().InitializeAsync(trayStatus).ConfigureAwait(true);
    }

    private static bool ShouldActivateForegroundOnLaunch(Microsoft.Windows.AppLifecycle.AppActivationArguments activationArguments)
    {
        var kind = activationArguments.Kind;
        return kind != Microsoft.Windows.AppLifecycle.ExtendedActivationKind.Protocol
            && kind != Microsoft.Windows.AppLifecycle.ExtendedActivationKind.AppNotification;
    }

    /// <summary>
    /// A registration failure is recorded and swallowed, and launch continues without it.
    /// </summary>
    private static void TryRegisterNotificationService(WindowsAppNotificationService notificationService)
    {
        try
        {
            notificationService.Register();
        }
        catch (Exception exception)
        {
            RecordStartupDiagnostic("notification-registration", exception);
        }
    }

    private async Task TryInitializeTrayAsync()
    {
        try
        {
            await InitializeTrayAsync().ConfigureAwait(true);
        }
        catch (Exception exception)
        {
            RecordStartupDiagnostic("tray-initialization", exception);
        }
    }

    /// <summary>
    /// Acts only when the command line marks this process as a self-dogfood child; then it opens
    /// LocalActionQueue and records startup feedback under the app's display name.
    /// </summary>
    private async Task TryRecordSelfDogfoodChildStartupAsync()
    {
        try
        {
            var commandLine = Environment.GetCommandLineArgs();
            var selfDogfood = Services.GetRequiredService<ISelfDogfoodFeedbackService>();
            if (!selfDogfood.IsSelfDogfoodChildStartup(commandLine))
            {
                return;
            }

            window?.NavigateToRoute("LocalActionQueue");
            await selfDogfood.RecordChildStartupFeedbackAsync(commandLine, "GaldeVo Connect").ConfigureAwait(true);
        }
        catch (Exception exception)
        {
            RecordStartupDiagnostic("self-dogfood-child-feedback", exception);
        }
    }

    /// <summary>
    /// Any failure to load the registry yields the fail-closed model setup projection, so the
    /// window always receives a route.
    /// </summary>
    private static async Task<LocalModelStartupRouteProjection> ResolveStartupRouteAsync()
    {
        try
        {
            var registry = await Services.GetRequiredService<ILocalModelIntakeService>().LoadRegistryAsync().ConfigureAwait(true);
            return LocalModelStartupRouteProjection.Create(registry);
        }
        catch (Exception exception)
        {
            RecordStartupDiagnostic("model-startup-route", exception);
            return LocalModelStartupRouteProjection.FailClosedModelSetup();
        }
    }

    /// <summary>
    /// Start is called synchronously here; the matching stop is awaited from the tray's quit
    /// handler.
    /// </summary>
    private static void TryStartDorteRioBackgroundSync()
    {
        try
        {
            Services.GetRequiredService<IDorteRioBackgroundSyncService>().Start();
        }
        catch (Exception exception)
        {
            RecordStartupDiagnostic("dorterio-background-sync-start", exception);
        }
    }

    private static async Task TryCheckForUpdatesOnLaunchAsync(WindowsAppNotificationService notificationService)
    {
        try
        {
            // A fresh AppSettings instance, not one from the container, supplies the version that
            // is checked.
            var settings = new AppSettings();
            var result = await Services.GetRequiredService<IDesktopUpdateCheckService>()
                .CheckForUpdatesOnLaunchAsync(settings.AppVersion)
                .ConfigureAwait(true);
            // Only an available update produces a notification; otherwise nothing is shown.
            if (result.UpdateAvailable)
            {
                await notificationService.ShowDesktopUpdateAvailableAsync(result).ConfigureAwait(true);
            }
        }
        catch (Exception exception)
        {
            RecordStartupDiagnostic("launch-update-check", exception);
        }
    }

    /// <summary>
    /// Reinstalls the bundled GGUF worker when its content differs from the installed engine: it
    /// returns early if the bundled executable is missing or both directory digests match,
    /// otherwise it publishes and installs the bundle, and any non-Installed outcome is raised so
    /// the catch records it.
    /// </summary>
    private static async Task TryRefreshPackagedGgufWorkerAsync()
    {
        try
        {
            var publisher = Services.GetRequiredService<ILocalGgufWorkerAdapterPackagePublisher>();
            var packagedAdapterRoot = publisher.GetDefaultAdapterOutputDirectory();
            // With no bundled executable there is nothing to install, so it returns before hashing
            // anything.
            if (!System.IO.File.Exists(System.IO.Path.Combine(packagedAdapterRoot, GgufWorkerExecutableFileName)))
            {
                return;
            }

            var packagedInventorySha256 = await ComputeDirectoryInventorySha256Async(packagedAdapterRoot).ConfigureAwait(true);
            var installedStatus = Services.GetRequiredService<ILocalModelWorkerEngineAvailability>().GetStatus(GgufWorkerContract);
            // With no available engine or a missing engine directory the installed digest is the
            // empty string, which never equals the 64-character packaged digest, so the install
            // goes ahead.
            var installedInventorySha256 = installedStatus.EngineAvailable && System.IO.Directory.Exists(installedStatus.EngineRootDirectory)
                ? await ComputeDirectoryInventorySha256Async(installedStatus.EngineRootDirectory).ConfigureAwait(true)
                : string.Empty;
            // Case-insensitive comparison of two hex strings; both come from the same helper,
            // which emits lowercase.
            if (string.Equals(installedInventorySha256, packagedInventorySha256, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // One timestamp feeds both the output package path and the install call, so they
            // agree.
            var now = Services.GetRequiredService<IUtcClock>().UtcNow();
            // Both approval flags are set to true here without prompting the user.
            var request = new LocalGgufWorkerAdapterPackagePublishRequest
            {
                AdapterOutputDirectory = packagedAdapterRoot,
                OutputPackagePath = publisher.CreateDefaultOutputPackagePath(now),
                LicenseId = "galdevo-managed-gguf-worker",
                Revision = "app-packaged-gguf-worker-" + packagedInventorySha256[..12],
                UserApprovedBuild = true,
                UserApprovedInstall = true
            };
            var installResult = await publisher.InstallGgufAdapterPackageAsync(request, now).ConfigureAwait(true);
            if (installResult.Outcome != LocalGgufWorkerAdapterPackagePublishOutcome.Installed)
            {
                // Turning a non-Installed outcome into an exception routes it through the catch
                // below, logged under the same step name as other failures.
                throw new InvalidOperationException("Packaged GGUF worker refresh did not install: " + installResult.Outcome + ".");
            }
        }
        catch (Exception exception)
        {
            RecordStartupDiagnostic("packaged-gguf-worker-refresh", exception);
        }
    }

    /// <summary>
    /// Returns one digest for a whole tree: each file adds a line of relative path, byte length and
    /// file SHA-256, and the SHA-256 of all lines as UTF-8 is returned as lowercase hex. A missing
    /// directory gives the empty string; an existing empty directory hashes empty text. Any rename,
    /// size or content change alters the result.
    /// </summary>
    private static async Task<string> ComputeDirectoryInventorySha256Async(string directory)
    {
        if (!System.IO.Directory.Exists(directory))
        {
            return string.Empty;
        }

        // A full root path makes GetRelativePath work whether the caller passed a relative or
        // absolute directory.
        var root = System.IO.Path.GetFullPath(directory);
        var builder = new StringBuilder();
        // Sorting by relative path, ignoring case, keeps the digest independent of the file
        // system's enumeration order.
        foreach (var path in System.IO.Directory.EnumerateFiles(root, "*", System.IO.SearchOption.AllDirectories)
                     .OrderBy(path => System.IO.Path.GetRelativePath(root, path), StringComparer.OrdinalIgnoreCase))
        {
            // Separators become forward slashes, so runtimes\win-x64\a.dll is written as
            // runtimes/win-x64/a.dll.
            var relativePath = System.IO.Path.GetRelativePath(root, path).Replace(System.IO.Path.DirectorySeparatorChar, '/');
            var info = new System.IO.FileInfo(path);
            var hash = await ComputeSha256Async(path).ConfigureAwait(true);
            builder.Append(relativePath).Append('|').Append(info.Length).Append('|').Append(hash).Append('\n');
        }

        // Hashing the joined text gives a fixed 64 lowercase hex characters whatever the number of
        // files.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(builder.ToString()))).ToLowerInvariant();
    }

    private static async Task<string> ComputeSha256Async(string path)
    {
        // The stream is opened read-only and disposed when the method exits, including when
        // hashing throws.
        await using var stream = System.IO.File.OpenRead(path);
        var hash = await SHA256.HashDataAsync(stream).ConfigureAwait(true);
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    /// <summary>
    /// Called from the tray quit handler; failures are logged with a diagnostic step name even
    /// though this runs at shutdown.
    /// </summary>
    private static async Task TryStopDorteRioBackgroundSyncAsync()
    {
        try
        {
            await Services.GetRequiredService<IDorteRioBackgroundSyncService>().StopAsync().ConfigureAwait(true);
        }
        catch (Exception exception)
        {
            RecordStartupDiagnostic("dorterio-background-sync-stop", exception);
        }
    }

    /// <summary>
    /// Appends one JSON object per line to startup-diagnostics.jsonl under
    /// LocalApplicationData\GaldeVo\Connect\Startup. Every step name and unhandled-exception hook
    /// writes here. Any failure to write is swallowed so logging can never throw out of a handler.
    /// </summary>
    private static void RecordStartupDiagnostic(string step, Exception exception)
    {
        // CreateDirectory returns without error when the folder already exists, so it is safe to
        // call on every record.
        try
        {
            var root = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "GaldeVo",
                "Connect",
                "Startup");
            System.IO.Directory.CreateDirectory(root);
            // Missing stack traces become empty strings, so every record carries the same five
            // properties.
            var record = JsonSerializer.Serialize(new
            {
                recordedAt = DateTimeOffset.UtcNow,
                step,
                exceptionType = exception.GetType().Name,
                exceptionMessage = exception.Message,
                exceptionStackTrace = exception.StackTrace ?? string.Empty
            });
            // Each call opens, appends and closes the file, so every record occupies exactly one
            // line.
            System.IO.File.AppendAllText(System.IO.Path.Combine(root, "startup-diagnostics.jsonl"), record + Environment.NewLine);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Only records the exception; Handled is not set, so the framework's default handling still
    /// applies.
    /// </summary>
    private static void OnUnhandledException(object? sender, Microsoft.UI.Xaml.UnhandledExceptionEventArgs args)
    {
        if (args.Exception is not null)
        {
            RecordStartupDiagnostic("xaml-unhandled", args.Exception);
        }
    }

    private static void OnAppDomainUnhandledException(object? sender, System.UnhandledExceptionEventArgs args)
    {
        // ExceptionObject is typed as object; a thrown value that is not an Exception is not
        // recorded.
        if (args.ExceptionObject is Exception exception)
        {
            RecordStartupDiagnostic("app-domain-unhandled", exception);
        }
    }

    private static void OnUnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs args)
    {
        // Records the aggregate exception without calling SetObserved.
        RecordStartupDiagnostic("task-unobserved", args.Exception);
    }

    /// <summary>
    /// Handles three shapes: a protocol activation passes its absolute URI to
    /// ProtocolActivationService, a notification activation reads its requestId argument, and any
    /// other kind only shows the window when the flag is true.
    /// </summary>
    private async Task HandleActivationAsync(Microsoft.Windows.AppLifecycle.AppActivationArguments activationArguments, bool foregroundOnNormalLaunch)
    {
        if (activationArguments.Kind == Microsoft.Windows.AppLifecycle.ExtendedActivationKind.Protocol
            && activationArguments.Data is Windows.ApplicationModel.Activation.IProtocolActivatedEventArgs protocolArgs)
        {
            var result = await Services.GetRequiredService<ProtocolActivationService>().HandleAsync(protocolArgs.Uri.AbsoluteUri).ConfigureAwait(true);
            // If the link yields no request nothing is opened, and since protocol launches skip
            // the foreground step the window stays hidden.
            if (result.Request is not null)
            {
                await OpenAgentInboxRequestAsync(result.Request.RequestId).ConfigureAwait(true);
            }

            return;
        }

        if (activationArguments.Kind == Microsoft.Windows.AppLifecycle.ExtendedActivationKind.AppNotification
            && activationArguments.Data is Microsoft.Windows.AppNotifications.AppNotificationActivatedEventArgs notificationArgs)
        {
            // A missing requestId argument becomes the empty string, which the open path treats as
            // no request: no audit event and the Dashboard route.
            var requestId = notificationArgs.Arguments.ContainsKey("requestId") ? notificationArgs.Arguments["requestId"] : string.Empty;
            await OpenAgentInboxRequestAsync(requestId).ConfigureAwait(true);
            return;
        }

        if (foregroundOnNormalLaunch)
        {
            window?.ShowFromTaskbarCorner();
        }
    }

    /// <summary>
    /// Looks up the request, writes an audit event and picks a route. Traces: empty id gives no
    /// lookup, no audit, Dashboard; Pending gives ApprovalQueue; Approved gives the DorteRio actor
    /// text and Dashboard; an unknown id gives a null request, the preview text, and Dashboard.
    /// </summary>
    private async Task OpenAgentInboxRequestAsync(string requestId)
    {
        var request = string.IsNullOrWhiteSpace(requestId)
            ? null
            : await Services.GetRequiredService<IAgentInboxService>().GetByRequestIdAsync(requestId).ConfigureAwait(true);

        // The audit event is written whenever an id is supplied, even if the lookup found nothing,
        // and it carries only the identifier.
        if (!string.IsNullOrWhiteSpace(requestId))
        {
            var auditEvent = AuditEvent.Create(
                AuditEventType.LocalActionPreviewRequested,
                request?.Status == AgentInboxRequestStatus.Approved ? "GaldeVo Connect DorteRio" : "GaldeVo Connect Preview",
                Services.GetRequiredService<IUtcClock>().UtcNow(),
                requestId,
                ApprovalDecision.Required,
                request?.Status == AgentInboxRequestStatus.Approved
                    ? "DorteRio approval opened after the unified session verification gate was confirmed."
                    : "Preview inbox request opened for local review.",
                "Open event contains request identifier only.");
            await Services.GetRequiredService<IAuditLog>().AppendAsync(auditEvent).ConfigureAwait(true);
        }

        // Only a pending request goes to ApprovalQueue; every other status, or no request, goes to
        // Dashboard.
        OpenWindowRoute(request?.Status == AgentInboxRequestStatus.Pending ? "ApprovalQueue" : "Dashboard");
    }

    /// <summary>
    /// Creates a preview request from the localhost-health-check scenario, makes sure its request
    /// room exists, shows its notification, refreshes the tray from a snapshot taken after
    /// creation, and opens ApprovalQueue.
    /// </summary>
    private async Task CreateTrayDemoRequestAsync()
    {
        var clock = Services.GetRequiredService<IUtcClock>();
        var inbox = Services.GetRequiredService<IAgentInboxService>();
        var notificationService = Services.GetRequiredService<IAppNotificationService>();
        var requestRoomService = Services.GetRequiredService<IRequestRoomService>();
        var trayStatusService = Services.GetRequiredService<ITrayStatusService>();
        var trayIconService = Services.GetRequiredService<ITrayIconService>();

        var request = await inbox.CreateFromScenarioAsync(
            "localhost-health-check",
            "GaldeVo Connect Tray Menu",
            AgentInboxRequestSource.Preview,
            clock.UtcNow()).ConfigureAwait(true);
        // The clock is read again here, so this timestamp can be slightly later than the one used
        // to create the request.
        await requestRoomService.GetOrCreateAsync(request.RequestId, clock.UtcNow()).ConfigureAwait(true);
        await notificationService.ShowAgentInboxRequestAsync(request).ConfigureAwait(true);
        var trayStatus = await trayStatusService.GetSnapshotAsync().ConfigureAwait(true);
        await trayIconService.UpdateAsync(trayStatus).ConfigureAwait(true);
        OpenWindowRoute("ApprovalQueue");
    }

    /// <summary>
    /// Returns silently before the window exists, which covers tray events raised before OnLaunched
    /// resolves MainWindow.
    /// </summary>
    private void OpenWindowRoute(string routeKey)
    {
        if (window is null)
        {
            return;
        }

        // The window is shown first and then navigated to the route key.
        window.ShowFromTaskbarCorner();
        window.NavigateToRoute(routeKey);
    }
}
