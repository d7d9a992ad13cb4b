/*
 * Wires the infrastructure layer into a Microsoft dependency injection container, registering
 * every service as a singleton so that one instance per container is built on first request and
 * shared by all consumers. Most entries map an interface directly to its implementation. A few use
 * factory lambdas, either to pass a file path computed from the app data provider or to expose one
 * concrete instance under more than one service type. Because the container builds constructor
 * dependencies when a service is first resolved, not when it is registered, the order of these
 * calls does not need to follow the dependency graph. Callers run the extension once at startup
 * and can keep chaining on the returned collection.
 */
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Governance;
using GaldeVo.Connect.Infrastructure.Security;
using GaldeVo.Connect.Infrastructure.Settings;
using Microsoft.Extensions.DependencyInjection;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Static holder for the extension method; it keeps no state of its own, so its only effect is to
/// add descriptors to the collection passed in.
/// </summary>
public static class InfrastructureServiceCollectionExtensions
{
    /// <summary>
    /// Appends descriptors without checking for ones already present. Calling it twice adds each
    /// service twice: resolving a single interface then returns the later registration, while
    /// enumerating IEnumerable of that interface yields both.
    /// </summary>
    public static IServiceCollection AddGaldeVoInfrastructure(this IServiceCollection services)
    {
        // The clock and the app-instance context are singletons, so every consumer reads the same
        // time source and the same instance context for the life of the container.
        services.AddSingleton<IUtcClock, SystemUtcClock>();
        services.AddSingleton<IDesktopAppInstanceContext, DesktopAppInstanceContext>();
        services.AddSingleton<IDesktopAppRuntimeIdentityEvidenceService, DesktopAppRuntimeIdentityEvidenceService>();
        services.AddSingleton<IFileSystem, PhysicalFileSystem>();
        // The audit log and inbox factories below call GetFilePath on this provider when they are
        // first resolved. Each factory runs once, so the file path it computes stays in use for
        // the rest of the container's lifetime.
        services.AddSingleton<IAppDataPathProvider, LocalAppDataPathProvider>();
        // Since every service here is a singleton, none of them may depend on a scoped service.
        // With scope validation on, the container throws on resolution; without it, the scoped
        // object would be captured for as long as the singleton lives.
        services.AddSingleton<IRedactionService, DefaultRedactionService>();
        // The audit log is Core's JSON-file log, kept in audit-log.json under the app data root.
        services.AddSingleton<IAuditLog>(provider =>
            new JsonFileAuditLog(provider.GetRequiredService<IAppDataPathProvider>().GetFilePath("audit-log.json")));
        // The agent inbox store is Core's JSON-file inbox, kept in agent-inbox.json under the app
        // data root; it is registered by concrete type and serves IAgentInboxService below.
        services.AddSingleton(provider => new JsonFileAgentInboxService(
            provider.GetRequiredService<IAppDataPathProvider>().GetFilePath("agent-inbox.json"),
            provider.GetRequiredService<IAgentInboxScenarioCatalog>()));
        // Registered only under its concrete type, so constructors must request
        // JsonRequestRoomStore itself; no interface in this method resolves to it.
        services.AddSingleton<JsonRequestRoomStore>();
        // The inbox factory above asks for this catalog even though it is registered afterwards.
        // That works because factories run lazily, and by the time anything is resolved every
        // descriptor added in this method is already present.
        services.AddSingleton<IAgentInboxScenarioCatalog, AgentInboxScenarioCatalog>();
        services.AddSingleton<IProtocolActivationParser, ProtocolActivationParser>();
        services.AddSingleton<IEndpointPluginCatalogService, EndpointPluginCatalogService>();
        services.AddSingleton<IDorteRioConnectClient, DorteRioConnectClient>();
        services.AddSingleton<IMemoryEndpointsConnectorClient, MemoryEndpointsConnectorClient>();
        // The credential-manager store is built once under its concrete type, and the two factory
        // registrations that follow forward both secret interfaces to that same object.
        // Registering either interface as AddSingleton with an interface and implementation type
        // pair instead would create a second, separate instance with its own state.
        services.AddSingleton<WindowsCredentialManagerMemoryEndpointsConnectorSecretStore>();
        services.AddSingleton<IMemoryEndpointsConnectorSecretProvider>(provider =>
            provider.GetRequiredService<WindowsCredentialManagerMemoryEndpointsConnectorSecretStore>());
        // Same forwarding for the store interface, so calls through this interface and through the
        // provider interface above land on one object.
        services.AddSingleton<IMemoryEndpointsConnectorSecretStore>(provider =>
            provider.GetRequiredService<WindowsCredentialManagerMemoryEndpointsConnectorSecretStore>());
        services.AddSingleton<IMemoryEndpointsConnectionTestService, MemoryEndpointsConnectionTestService>();
        services.AddSingleton<ISharedAccountInfrastructureStatusClient, SharedAccountInfrastructureStatusClient>();
        services.AddSingleton<IExternalBrowserLauncher, NoOpExternalBrowserLauncher>();
        services.AddSingleton<IAccountEmailBrowserSetupService, AccountEmailBrowserSetupService>();
        services.AddSingleton<IDorteRioInstructionPlanner, LocalModelDorteRioInstructionPlanner>();
        services.AddSingleton<ILocalDesktopAutomationPlatform, WindowsDesktopAutomationPlatform>();
        services.AddSingleton<IDorteRioDesktopActionService, DorteRioDesktopActionService>();
        services.AddSingleton<IDorteRioActionAuthorizationService, DorteRioActionAuthorizationService>();
        services.AddSingleton<IDorteRioInstructionExecutionService, DorteRioInstructionExecutionService>();
        services.AddSingleton<IDorteRioActiveSessionService, DorteRioActiveSessionService>();
        services.AddSingleton<IDorteRioBackgroundSyncService, DorteRioBackgroundSyncService>();
        // Forwards IAgentInboxService to the JsonFileAgentInboxService singleton instead of
        // constructing a new one. Consumers of the interface and of the concrete type therefore
        // share whatever state that single instance holds.
        services.AddSingleton<IAgentInboxService>(provider => provider.GetRequiredService<JsonFileAgentInboxService>());
        services.AddSingleton<IRequestRoomService, RequestRoomService>();
        services.AddSingleton<IShareCardService, ShareCardService>();
        services.AddSingleton<IHandoffReadinessService, HandoffReadinessService>();
        services.AddSingleton<ISolveliaTalismanClientBoundaryService, SolveliaTalismanClientBoundaryService>();
        services.AddSingleton<IDesktopFeatureReviewEvidenceService, DesktopFeatureReviewEvidenceService>();
        services.AddSingleton<IRealDesktopFeatureReviewEvidenceService, RealDesktopFeatureReviewEvidenceService>();
        services.AddSingleton<IRealDesktopFeatureReviewService, RealDesktopFeatureReviewService>();
        services.AddSingleton<IRealScreenshotEvidenceImportService, RealScreenshotEvidenceImportService>();
        services.AddSingleton<IHumanExperienceGuideService, HumanExperienceGuideService>();
        services.AddSingleton<IHumanOnboardingWizardService, HumanOnboardingWizardService>();
        services.AddSingleton<ILocalActionRehearsalService, LocalActionRehearsalService>();
        services.AddSingleton<IFirstLocalSessionWizardService, FirstLocalSessionWizardService>();
        services.AddSingleton<IReceiptTimelineReviewService, ReceiptTimelineReviewService>();
        services.AddSingleton<IHumanEvidenceReviewService, HumanEvidenceReviewService>();
        services.AddSingleton<IHumanFixItPlannerService, HumanFixItPlannerService>();
        services.AddSingleton<IHumanSafeTaskChecklistService, HumanSafeTaskChecklistService>();
        services.AddSingleton<IHumanMemoryNavigatorService, HumanMemoryNavigatorService>();
        services.AddSingleton<ISolveliaMemoryPackageService, SolveliaMemoryPackageService>();
        services.AddSingleton<ISolveliaWizardExportCaptureService, SolveliaWizardExportCaptureService>();
        services.AddSingleton<IHumanLearningPathService, HumanLearningPathService>();
        services.AddSingleton<IHumanAgentBriefService, HumanAgentBriefService>();
        services.AddSingleton<IHumanAgentResponseInboxService, HumanAgentResponseInboxService>();
        services.AddSingleton<IHumanDecisionJournalService, HumanDecisionJournalService>();
        services.AddSingleton<IHumanOperatorRunbookService, HumanOperatorRunbookService>();
        services.AddSingleton<IHumanPreFlightReviewService, HumanPreFlightReviewService>();
        services.AddSingleton<IDeveloperGatewayGuideService, DeveloperGatewayGuideService>();
        services.AddSingleton<IBrowserValidatorWorkbenchGuideService, BrowserValidatorWorkbenchGuideService>();
        services.AddSingleton<IHumanSiteClarityGuideService, HumanSiteClarityGuideService>();
        // Local model services are grouped here only for readability. Because resolution is lazy,
        // any dependencies among them, or on services elsewhere in this list, are satisfied
        // whatever their position.
        services.AddSingleton<ILocalModelRegistryDatabase, LocalModelRegistryDatabaseService>();
        services.AddSingleton<ILocalModelPolicyEngine, LocalModelPolicyEngine>();
        services.AddSingleton<ILocalModelHardwareFitService, LocalModelHardwareFitService>();
        services.AddSingleton<ILocalModelVerifier, LocalModelVerifierService>();
        services.AddSingleton<ILocalModelIntakeService, LocalModelIntakeService>();
        services.AddSingleton<ILocalModelKnownSourceRootService, LocalModelKnownSourceRootService>();
        services.AddSingleton<ILocalModelCatalogDownloadService, LocalModelCatalogDownloadService>();
        services.AddSingleton<ILocalModelHubCatalogService, LocalModelHubCatalogService>();
        services.AddSingleton<ILocalModelHubRunWorkflowService, LocalModelHubRunWorkflowService>();
        services.AddSingleton<ILocalModelConversionPlanService, LocalModelConversionPlanService>();
        services.AddSingleton<ILocalModelConvertedOutputIntakeService, LocalModelConvertedOutputIntakeService>();
        services.AddSingleton<ILocalFileWorkspaceService, LocalFileWorkspaceService>();
        services.AddSingleton<ILocalWorkerProcessRunner, LocalWorkerProcessRunner>();
        services.AddSingleton<ILocalGgufWorkerEngineAdapter, LocalGgufExecutableWorkerEngineAdapter>();
        services.AddSingleton<ILocalOnnxWorkerEngineAdapter, LocalOnnxExecutableWorkerEngineAdapter>();
        services.AddSingleton<ILocalModelWorkerEngineAvailability, LocalModelWorkerEngineAvailabilityService>();
        services.AddSingleton<ILocalWorkerEnginePackageInstaller, LocalWorkerEnginePackageInstaller>();
        services.AddSingleton<ILocalWorkerEnginePackageBuilder, LocalWorkerEnginePackageBuilder>();
        services.AddSingleton<ILocalGgufWorkerAdapterPackagePublisher, LocalGgufWorkerAdapterPackagePublisher>();
        services.AddSingleton<ILocalModelRuntimeNativePackageManifestEvidenceService, LocalModelRuntimeNativePackageManifestEvidenceService>();
        services.AddSingleton<ILocalModelRuntimeNativeGenerationExecutionEvidenceService, LocalModelRuntimeNativeGenerationExecutionEvidenceService>();
        services.AddSingleton<ILocalModelRuntimeBackendInventoryService, LocalModelRuntimeBackendInventoryService>();
        services.AddSingleton<ILocalModelRuntimeHostService, LocalModelRuntimeHostService>();
        services.AddSingleton<ILocalChatSessionService, LocalChatSessionService>();
        services.AddSingleton<ILocalModelWorkerHostManager, LocalModelWorkerHostManager>();
        services.AddSingleton<ILocalGgufSmokeTestEvidenceService, LocalGgufSmokeTestEvidenceService>();
        services.AddSingleton<ILocalGgufSmokeTestRunnerService, LocalGgufSmokeTestRunnerService>();
        services.AddSingleton<ILocalModelsSourceDiscoveryUiSmokeEvidenceService, LocalModelsSourceDiscoveryUiSmokeEvidenceService>();
        services.AddSingleton<ISolveliaLmRuntimeHandoffArchiveEvidenceService, SolveliaLmRuntimeHandoffArchiveEvidenceService>();
        services.AddSingleton<ILocalModelProviderSdk, LocalModelProviderSdk>();
        services.AddSingleton<IUsefulNowToolkitService, UsefulNowToolkitService>();
        services.AddSingleton<IChatControlPlanService, ChatControlPlanService>();
        services.AddSingleton<ILocalActionQueueService, LocalActionQueueService>();
        services.AddSingleton<ILocalCommandPlanningBoundaryService, LocalCommandPlanningBoundaryService>();
        services.AddSingleton<ILocalCommandStepEvidenceService, LocalCommandStepEvidenceService>();
        services.AddSingleton<ILocalCommandPlannerRecordService, LocalCommandPlannerRecordService>();
        services.AddSingleton<ILocalCommandDispatchEligibilityService, LocalCommandDispatchEligibilityService>();
        // The desktop observation provider is mapped to a process-based implementation. Replacing
        // it means changing only this line, since consumers receive it through the interface.
        services.AddSingleton<ILocalDesktopObservationProvider, ProcessDesktopObservationProvider>();
        services.AddSingleton<ILocalCommandDispatchExecutionService, LocalCommandDispatchExecutionService>();
        services.AddSingleton<ILocalCommandDispatchExecutionSmokeService, LocalCommandDispatchExecutionSmokeService>();
        services.AddSingleton<ILocalCommandPlannerRecordSmokeService, LocalCommandPlannerRecordSmokeService>();
        services.AddSingleton<IChatControlMacroPlanBuilderService, ChatControlMacroPlanBuilderService>();
        services.AddSingleton<IReleaseEvidenceService, ReleaseEvidenceService>();
        services.AddSingleton<IWindowsBuildRemediationService, WindowsBuildRemediationService>();
        services.AddSingleton<ITrayStatusService, TrayStatusService>();
        services.AddSingleton<IDesktopUpdateCheckService, DesktopUpdateCheckService>();
        // Each JSON-backed store and the service registered after it are separate singletons; a
        // service reaches its store only through constructor injection, so both stay single
        // instances shared across the container.
        services.AddSingleton<IDevicePairingStore, JsonDevicePairingStore>();
        services.AddSingleton<IDevicePairingService, MockDevicePairingService>();
        services.AddSingleton<IPermissionManifestStore, JsonPermissionManifestStore>();
        services.AddSingleton<IPermissionManifestService, PermissionManifestService>();
        services.AddSingleton<ICommandExecutionGrantConsumptionService, CommandExecutionGrantConsumptionService>();
        services.AddSingleton<IFeatureFlagService, FeatureFlagService>();
        services.AddSingleton<IGaldeVoControlPlane, GaldeVoControlPlane>();
        services.AddSingleton<IMcpCapabilityRegistry, McpCapabilityRegistry>();
        services.AddSingleton<ITalkBackQueue, JsonTalkBackQueue>();
        services.AddSingleton<IGovernanceAnchorGuard, GovernanceAnchorGuard>();
        services.AddSingleton<IGovernanceAnchorStatusService, GovernanceAnchorStatusService>();
        // The settings store is a singleton like the rest, so any state it keeps is shared by
        // every consumer for as long as the container lives.
        services.AddSingleton<ISettingsStore, JsonSettingsStore>();
        services.AddSingleton<ILocalModelStoragePathService, LocalModelStoragePathService>();
        services.AddSingleton<IInstalledAppInventoryService, WindowsInstalledAppInventoryService>();
        services.AddSingleton<IOperationalReadinessService, OperationalReadinessService>();
        services.AddSingleton<IDiagnosticReportService, DiagnosticReportService>();
        services.AddSingleton<ILocalCudaProbeDiagnosticService, LocalCudaProbeDiagnosticService>();
        services.AddSingleton<IHumanReviewQueueService, HumanReviewQueueService>();
        services.AddSingleton<IScaffoldScenarioService, ScaffoldScenarioService>();
        services.AddSingleton<IDiagnosticsSnapshotService, DiagnosticsSnapshotService>();
        services.AddSingleton<IDiagnosticsBundleService, DiagnosticsBundleService>();
        services.AddSingleton<IOnboardingChecklistService, OnboardingChecklistService>();
        services.AddSingleton<IWindowsValidationPlanService, WindowsValidationPlanService>();
        services.AddSingleton<IInstallerReadinessService, InstallerReadinessService>();
        services.AddSingleton<IUiShellCatalogService, UiShellCatalogService>();
        services.AddSingleton<ILocalUiDogfoodPromptBundleService, LocalUiDogfoodPromptBundleService>();
        services.AddSingleton<ILocalUiDogfoodGoalCoverageService, LocalUiDogfoodGoalCoverageService>();
        // New registrations can be added anywhere in the list. However, a second registration of
        // an interface that is already present would replace the earlier one for single-instance
        // resolution.
        services.AddSingleton<IPhase23AcceptanceReportService, Phase23AcceptanceReportService>();

        // Returns the same collection so the caller can chain further Add calls.
        return services;
    }

}
