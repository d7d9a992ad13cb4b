/*
 * Declares the core layer's service contracts as interfaces only, each typed against records from
 * GaldeVo.Connect.Core.Domain. Data passes between contracts through those record types: an
 * action-queue receipt feeds the command planner record, which feeds dispatch eligibility
 * evidence, which dispatch execution requires. In the same way, a started provider turn must exist
 * before it can be streamed. Many guide and wizard contracts are synchronous and take the
 * generation time as a parameter instead of reading a clock. Every asynchronous member accepts a
 * CancellationToken that defaults to an uncancelled token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

/// <summary>
/// Offers the whole catalog as one snapshot, plus paired lookups for two particular plugins. Each
/// pair has a Get method returning the descriptor and an Is...Installed method returning only a
/// bool, so callers that need details must call the Get member.
/// </summary>
public interface IEndpointPluginCatalogService
{
    Task<EndpointPluginCatalogSnapshot> GetCatalogAsync(CancellationToken cancellationToken = default);
    Task<EndpointPluginDescriptor> GetDorteRioPluginAsync(CancellationToken cancellationToken = default);
    Task<bool> IsDorteRioPluginInstalledAsync(CancellationToken cancellationToken = default);
    Task<EndpointPluginDescriptor> GetMemoryEndpointsPluginAsync(CancellationToken cancellationToken = default);
    Task<bool> IsMemoryEndpointsPluginInstalledAsync(CancellationToken cancellationToken = default);
}

public interface IExternalBrowserLauncher
{
    /// <summary>
    /// The outcome comes back only as a bool; the contract defines no error type or message for a
    /// failed launch.
    /// </summary>
    Task<bool> LaunchUriAsync(Uri uri, CancellationToken cancellationToken = default);
}

public interface IFeatureFlagService
{
    /// <summary>
    /// The result is a read-only list of the same element type that
    /// IGaldeVoControlPlane.GetFeatureFlagsAsync returns.
    /// </summary>
    Task<IReadOnlyList<AppFeatureFlag>> ListAsync(CancellationToken cancellationToken = default);
}

public interface IHandoffReadinessService
{
    /// <summary>
    /// The snapshot time is passed in as generatedUtc, so a caller can stamp several snapshots and
    /// guides with one shared instant.
    /// </summary>
    Task<HandoffReadinessSnapshot> CreateSnapshotAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
}

public interface IFirstLocalSessionWizardService
{
    FirstLocalSessionWizard GetWizard(DateTimeOffset generatedUtc);
}

/// <summary>
/// Path checks come in two forms. CanRead and CanWrite answer synchronously with a bool, while
/// ValidateWriteAttemptAsync returns a full result and also takes the triggering context and the
/// operation that would be blocked.
/// </summary>
public interface IGovernanceAnchorGuard
{
    bool CanRead(string path);
    bool CanWrite(string path);
    Task<GovernanceAnchorWriteValidationResult> ValidateWriteAttemptAsync(string path, string triggeringContext, string blockedOperation, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the same triggeringContext and blockedOperation strings as ValidateWriteAttemptAsync.
    /// A caller handling a blocked write can therefore pass identical values here, with the
    /// creation time supplied by the caller.
    /// </summary>
    TalkBackRequest CreateTalkBackRequest(string triggeringContext, string blockedOperation, DateTimeOffset createdUtc);
}

public interface IGovernanceAnchorStatusService
{
    /// <summary>
    /// Scoped by a caller-given rootDirectory rather than a fixed location, so the same service can
    /// report anchors under different roots.
    /// </summary>
    Task<IReadOnlyList<ProtectedGovernanceAnchor>> ListStatusesAsync(string rootDirectory, CancellationToken cancellationToken = default);
}

/// <summary>
/// This and the Human... guide and wizard contracts that follow share one shape: a synchronous
/// getter whose only argument is the generation timestamp.
/// </summary>
public interface IHumanAgentBriefService
{
    HumanAgentBriefGuide GetGuide(DateTimeOffset generatedUtc);
}

public interface IHumanAgentResponseInboxService
{
    HumanAgentResponseInboxGuide GetGuide(DateTimeOffset generatedUtc);
}

public interface IHumanDecisionJournalService
{
    HumanDecisionJournalGuide GetGuide(DateTimeOffset generatedUtc);
}

public interface IHumanEvidenceReviewService
{
    HumanEvidenceReviewGuide GetGuide(DateTimeOffset generatedUtc);
}

public interface IHumanExperienceGuideService
{
    HumanExperienceGuide GetGuide(DateTimeOffset generatedUtc);
}

public interface IHumanFixItPlannerService
{
    HumanFixItPlannerGuide GetGuide(DateTimeOffset generatedUtc);
}

public interface IHumanLearningPathService
{
    HumanLearningPathGuide GetGuide(DateTimeOffset generatedUtc);
}

public interface IHumanMemoryNavigatorService
{
    HumanMemoryNavigatorGuide GetGuide(DateTimeOffset generatedUtc);
}

public interface IHumanOnboardingWizardService
{
    HumanOnboardingWizard GetWizard(DateTimeOffset generatedUtc);
}

public interface IHumanOperatorRunbookService
{
    HumanOperatorRunbookGuide GetGuide(DateTimeOffset generatedUtc);
}

public interface IHumanPreFlightReviewService
{
    HumanPreFlightReviewGuide GetGuide(DateTimeOffset generatedUtc);
}

/// <summary>
/// Unlike the guide contracts, the review queue is asynchronous. GetSummaryAsync takes no list, so
/// the summary comes from its own call rather than from items the caller already holds.
/// </summary>
public interface IHumanReviewQueueService
{
    Task<IReadOnlyList<HumanReviewQueueItem>> ListAsync(CancellationToken cancellationToken = default);
    Task<HumanReviewQueueSummary> GetSummaryAsync(CancellationToken cancellationToken = default);
}

public interface IHumanSafeTaskChecklistService
{
    HumanSafeTaskChecklistGuide GetGuide(DateTimeOffset generatedUtc);
}

public interface IHumanSiteClarityGuideService
{
    HumanSiteClarityGuide GetGuide(DateTimeOffset generatedUtc);
}

public interface IInstallerReadinessService
{
    Task<InstallerReadinessSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default);
}

public interface IInstalledAppInventoryService
{
    /// <summary>
    /// The list is read-only and typed as auto-approval candidates rather than as a general
    /// application inventory.
    /// </summary>
    Task<IReadOnlyList<LocalTrustedAutoApprovalInstalledAppCandidate>> ListApprovalCandidatesAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// ValidatePlan, BuildReceipt and BuildCommandExecutionReceipt all take plan JSON as a raw string.
/// GetSamplePlanJson supplies a string of the same kind for callers to start from.
/// GetAllowedActions takes no arguments, so its list cannot vary with a plan or a time.
/// </summary>
public interface ILocalActionQueueService
{
    LocalActionQueueDescriptor GetDescriptor(DateTimeOffset generatedUtc);
    IReadOnlyList<string> GetAllowedActions();
    string GetSamplePlanJson(DateTimeOffset generatedUtc);
    LocalActionQueueValidationResult ValidatePlan(string planJson, DateTimeOffset generatedUtc);
    LocalActionQueueReceipt BuildReceipt(string planJson, DateTimeOffset generatedUtc);
    /// <summary>
    /// Needs more than BuildReceipt: the app settings, a LocalPermissionGrant and the id of the
    /// requested action. A grant object must already be in hand, for example one from
    /// IGaldeVoControlPlane.ListApprovedGrantsAsync.
    /// </summary>
    LocalActionQueueReceipt BuildCommandExecutionReceipt(string planJson, DateTimeOffset generatedUtc, AppSettings settings, LocalPermissionGrant grant, string requestedActionId);
}

public interface ILocalActionRehearsalService
{
    LocalActionRehearsalGuide GetGuide(DateTimeOffset generatedUtc);
}

/// <summary>
/// Four memory stores each get a synchronous Get...Path method and a matching asynchronous
/// Load...Async method: the episodic ledger, the semantic memory index, the memory archive and the
/// memory compaction.
/// </summary>
public interface ILocalChatSessionService
{
    LocalChatBoundary GetBoundary();
    string GetEpisodicLedgerPath();
    Task<LocalChatEpisodicLedgerDocument> LoadEpisodicLedgerAsync(CancellationToken cancellationToken = default);
    string GetSemanticMemoryIndexPath();
    Task<LocalChatSemanticMemoryIndexDocument> LoadSemanticMemoryIndexAsync(CancellationToken cancellationToken = default);
    string GetMemoryArchivePath();
    Task<LocalChatMemoryArchiveDocument> LoadMemoryArchiveAsync(CancellationToken cancellationToken = default);
    string GetMemoryCompactionPath();
    Task<LocalChatMemoryCompactionDocument> LoadMemoryCompactionAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Preparing a turn and validating structured output are separate calls, each with its own
    /// request type and the caller's timestamp.
    /// </summary>
    Task<LocalChatTurnResult> PrepareTurnAsync(LocalChatTurnRequest request, DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
    Task<LocalStructuredOutputValidationResult> ValidateStructuredOutputAsync(
        LocalStructuredOutputValidationRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// This is the middle step of the command chain. It consumes the LocalCommandPlannerRecord that
/// ILocalCommandPlannerRecordService.Build makes from a queue receipt, and its evidence is what
/// ILocalCommandDispatchExecutionService.ExecuteAsync requires.
/// </summary>
public interface ILocalCommandDispatchEligibilityService
{
    LocalCommandDispatchEligibilityEvidence Build(LocalCommandPlannerRecord plannerRecord, string requestedActionId);
}

public interface ILocalCommandDispatchExecutionService
{
    /// <summary>
    /// Receives the plan JSON alongside the eligibility evidence and requestedActionId. The caller
    /// must keep the original plan string through the whole chain, because the evidence alone
    /// cannot satisfy this signature.
    /// </summary>
    Task<LocalCommandDispatchExecutionEvidence> ExecuteAsync(
        string planJson,
        LocalCommandDispatchEligibilityEvidence dispatchEligibility,
        string requestedActionId,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// Unlike the Build services, this smoke contract starts from plan JSON rather than a receipt or
/// record. It splits BuildAsync, which returns evidence, from ExportAsync, which returns an export
/// result, and both take the same three inputs.
/// </summary>
public interface ILocalCommandDispatchExecutionSmokeService
{
    string GetEvidenceDirectory();
    Task<LocalCommandDispatchExecutionEvidence> BuildAsync(
        string planJson,
        string requestedActionId,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
    Task<LocalCommandDispatchExecutionExportResult> ExportAsync(
        string planJson,
        string requestedActionId,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// First step after the action queue: it takes a LocalActionQueueReceipt, such as one from
/// ILocalActionQueueService.BuildReceipt, plus the requested action id.
/// </summary>
public interface ILocalCommandPlannerRecordService
{
    LocalCommandPlannerRecord Build(LocalActionQueueReceipt receipt, string requestedActionId);
}

/// <summary>
/// Mirrors the dispatch execution smoke contract: it starts from plan JSON and an action id, and
/// keeps building evidence separate from exporting it.
/// </summary>
public interface ILocalCommandPlannerRecordSmokeService
{
    string GetEvidenceDirectory();
    Task<LocalCommandPlannerRecordSmokeEvidence> BuildAsync(
        string planJson,
        string requestedActionId,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
    Task<LocalCommandPlannerRecordSmokeExportResult> ExportAsync(
        string planJson,
        string requestedActionId,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// A second branch from the same queue receipt. Its evidence is the only input type, besides the
/// action id, that ILocalCommandStepEvidenceService.Build accepts.
/// </summary>
public interface ILocalCommandPlanningBoundaryService
{
    LocalCommandPlanningBoundaryEvidence Validate(LocalActionQueueReceipt receipt, string requestedActionId);
}

public interface ILocalCommandStepEvidenceService
{
    LocalCommandStepEvidence Build(LocalCommandPlanningBoundaryEvidence planningBoundaryEvidence, string requestedActionId);
}

/// <summary>
/// Both members take only a cancellation token, so no device or path choice passes through the
/// contract. The second is a separately named variant that returns the same evidence type.
/// </summary>
public interface ILocalCudaProbeDiagnosticService
{
    Task<LocalCudaProbeDiagnosticEvidence> CreateEvidenceAsync(CancellationToken cancellationToken = default);
    Task<LocalCudaProbeDiagnosticEvidence> CreateTeslaK80EvidenceAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// All nine members return a bool and define no error detail. Move and click take integer
/// coordinates, and click also takes a count. Three members hand back an application id through an
/// out parameter: for the foreground, for a window matched by a title fragment, and for a point.
/// </summary>
public interface ILocalDesktopAutomationPlatform
{
    bool TryLaunchApplication(string applicationId);
    bool TryFocusWindow(string titleFragment);
    bool TryTypeText(string text);
    bool TrySendHotkey(string hotkey);
    bool TryMovePointer(int x, int y);
    bool TryClickPointer(int x, int y, int clickCount);
    bool TryGetForegroundApplicationId(out string applicationId);
    bool TryResolveWindowApplicationId(string titleFragment, out string applicationId);
    bool TryResolvePointApplicationId(int x, int y, out string applicationId);
}

public interface ILocalDesktopObservationProvider
{
    /// <summary>
    /// Returns one observation object covering visible windows, not a collection per window.
    /// </summary>
    Task<LocalDesktopWindowObservation> ObserveVisibleWindowsAsync(CancellationToken cancellationToken = default);
}

public interface IGaldeVoControlPlane
{
    Task<AgentStatus> GetAgentStatusAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Passing false asks for the list without the pending-only restriction.
    /// </summary>
    Task<IReadOnlyList<LocalPermissionRequest>> ListPermissionRequestsAsync(bool pendingOnly, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<LocalPermissionGrant>> ListApprovedGrantsAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Decisions are submitted by requestId, but RevokePermissionAsync goes by grantId, so a caller
    /// finds the grant id, for example through ListApprovedGrantsAsync, before revoking. Both calls
    /// record who acted.
    /// </summary>
    Task<ApprovalDecisionEnvelope> SubmitPermissionDecisionAsync(string requestId, ApprovalDecision decision, string decidedBy, CancellationToken cancellationToken = default);
    /// <summary>
    /// Every filter is optional. With all three left null, the call passes no constraint on event
    /// type or time range.
    /// </summary>
    Task<IReadOnlyList<AuditEvent>> ListAuditEventsAsync(AuditEventType? eventType = null, DateTimeOffset? fromUtc = null, DateTimeOffset? toUtc = null, CancellationToken cancellationToken = default);
    Task<RevocationEventEnvelope> RevokePermissionAsync(string grantId, string revokedBy, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<AppFeatureFlag>> GetFeatureFlagsAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// Exposes three locations (inbox directory, context store directory and registry path) alongside
/// scan, registry load and registration operations.
/// </summary>
public interface ILocalFileWorkspaceService
{
    string GetInboxDirectory();
    string GetContextStoreDirectory();
    string GetRegistryPath();
    LocalFileWorkspaceBoundary GetBoundary();
    Task<LocalFileWorkspaceScanResult> ScanAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
    Task<LocalFileContextRegistryDocument> LoadRegistryAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// The file is named by fileName rather than a full path. The explicit userApproved flag means
    /// approval is decided by the caller and passed in.
    /// </summary>
    Task<LocalFileContextRegistrationResult> RegisterContextFileAsync(string fileName, DateTimeOffset generatedUtc, bool userApproved, CancellationToken cancellationToken = default);
}

public interface ILocalGgufSmokeTestEvidenceService
{
    string GetEvidenceDirectory();
    /// <summary>
    /// Building returns the packet itself, while exporting returns a separate result type; both
    /// take only the time.
    /// </summary>
    Task<LocalGgufSmokeTestEvidencePacket> BuildEvidencePacketAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
    Task<LocalGgufSmokeTestEvidenceExportResult> ExportEvidencePacketAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
}

public interface ILocalGgufSmokeTestRunnerService
{
    Task<LocalGgufSmokeTestRunResult> RunSmokeTestAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
}

/// <summary>
/// Preview and install take the identical request type and time, so one request object can be
/// previewed and then installed unchanged. CreateDefaultOutputPackagePath takes the time, so the
/// default path can differ per call.
/// </summary>
public interface ILocalGgufWorkerAdapterPackagePublisher
{
    string GetDefaultAdapterOutputDirectory();
    string GetPackageOutputDirectory();
    string CreateDefaultOutputPackagePath(DateTimeOffset generatedUtc);
    Task<LocalGgufWorkerAdapterPackagePublishResult> PreviewGgufAdapterPackageAsync(LocalGgufWorkerAdapterPackagePublishRequest request, DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
    Task<LocalGgufWorkerAdapterPackagePublishResult> InstallGgufAdapterPackageAsync(LocalGgufWorkerAdapterPackagePublishRequest request, DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
}

/// <summary>
/// Extends ILocalModelWorkerEngineAdapter with three synchronous getters: the executable boundary,
/// a manifest path and the engine root directory.
/// </summary>
public interface ILocalGgufWorkerEngineAdapter : ILocalModelWorkerEngineAdapter
{
    LocalModelWorkerExecutableBoundary GetExecutableBoundary();
    string GetManifestPath();
    string GetEngineRootDirectory();
}

public interface ILocalModelCatalogDownloadService
{
    LocalModelCatalogBoundary GetBoundary();
    string GetCatalogPath();
    string GetDownloadStageDirectory();
    Task<LocalModelCatalogDocument> LoadCatalogAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Saves a whole catalog document and returns no value, which pairs with LoadCatalogAsync for a
    /// load, edit, save cycle.
    /// </summary>
    Task SaveCatalogAsync(LocalModelCatalogDocument document, CancellationToken cancellationToken = default);
    Task<LocalModelDownloadResult> DownloadToIntakeAsync(LocalModelDownloadRequest request, DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
    /// <summary>
    /// Same as the overload above, plus an IProgress&lt;LocalModelDownloadProgressUpdate&gt; for
    /// updates during the download.
    /// </summary>
    Task<LocalModelDownloadResult> DownloadToIntakeAsync(LocalModelDownloadRequest request, DateTimeOffset generatedUtc, IProgress<LocalModelDownloadProgressUpdate> progress, CancellationToken cancellationToken = default);
    /// <summary>
    /// Cancels by the same request type used to start the download, so the caller keeps that
    /// request. This is separate from cancelling the running call through its token.
    /// </summary>
    Task<LocalModelDownloadCancelResult> CancelStagedDownloadAsync(LocalModelDownloadRequest request, DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
}

public interface ILocalModelConversionPlanService
{
    LocalModelConversionBoundary GetBoundary();
    string GetPlanPath();
    Task<LocalModelConversionPlanDocument> LoadPlanAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// BuildPlanAsync creates a plan from the given time, while LoadPlanAsync reads one; both
    /// return the same document type.
    /// </summary>
    Task<LocalModelConversionPlanDocument> BuildPlanAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
}

/// <summary>
/// Review and stage-and-process take the same request type, so one request can be reviewed first
/// and then passed unchanged to staging.
/// </summary>
public interface ILocalModelConvertedOutputIntakeService
{
    Task<LocalModelConvertedOutputIntakeReviewResult> ReviewConvertedOutputAsync(
        LocalModelConvertedOutputIntakeRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
    Task<LocalModelConvertedOutputStageProcessResult> StageAndProcessConvertedOutputAsync(
        LocalModelConvertedOutputIntakeRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
}

public interface ILocalModelHardwareFitService
{
    LocalModelHardwareProfile GetProfile(string targetDirectory);
    /// <summary>
    /// Both members take targetDirectory, so fit is judged against a chosen directory. EvaluateFit
    /// adds the model's requirements.
    /// </summary>
    LocalModelHardwareFitResult EvaluateFit(LocalModelHardwareRequirements requirements, string targetDirectory);
}

public interface ILocalModelHubCatalogService
{
    LocalModelHubCatalogBoundary GetBoundary();
    Task<LocalModelHubCatalogSearchResult> SearchAsync(
        LocalModelHubCatalogSearchRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
}

public interface ILocalModelHubRunWorkflowService
{
    LocalModelHubRunWorkflowBoundary GetBoundary();
    /// <summary>
    /// The optional progress sink comes after the token. Callers who pass progress by position must
    /// therefore also pass a token, or use a named argument.
    /// </summary>
    Task<LocalModelHubRunWorkflowResult> RunAsync(
        LocalModelHubRunWorkflowRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default,
        IProgress<LocalModelHubRunWorkflowPhaseEvidence>? progress = null);
}

public interface ILocalModelIntakeService
{
    string GetIntakeDirectory();
    LocalModelIntakeBoundary GetBoundary();
    string GetContentStoreDirectory();
    string GetRegistryPath();
    string GetIntakeLedgerPath();
    Task<LocalModelIntakeSnapshot> ScanAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
    /// <summary>
    /// Folder work is split into separate calls, each with its own request type: review, discovery,
    /// root validation (the only synchronous one), sidecar writing and staging into intake.
    /// </summary>
    Task<LocalModelFolderIntakeReviewResult> ReviewFolderForIntakeAsync(LocalModelFolderIntakeReviewRequest request, DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
    Task<LocalModelSourceFolderDiscoveryResult> DiscoverSourceFoldersAsync(LocalModelSourceFolderDiscoveryRequest request, DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
    LocalModelSourceRootValidationResult ValidateSourceRoot(LocalModelSourceRootValidationRequest request);
    Task<LocalModelFolderSidecarWriteResult> WriteFolderSidecarsAsync(LocalModelFolderSidecarWriteRequest request, DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
    Task<LocalModelFolderIntakeStageResult> StageFolderToIntakeAsync(LocalModelFolderIntakeStageRequest request, DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
    Task<LocalModelRegistryDocument> LoadRegistryAsync(CancellationToken cancellationToken = default);
    Task<LocalModelIntakeLedgerDocument> LoadIntakeLedgerAsync(CancellationToken cancellationToken = default);
    Task<LocalModelIntakeProcessResult> ProcessIntakeAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
    /// <summary>
    /// Activates by entry id with an optional reason that defaults to an empty string.
    /// RollbackActivationAsync takes no entry id, so the caller cannot choose which activation is
    /// rolled back.
    /// </summary>
    Task<LocalModelLifecycleResult> ActivateAsync(string entryId, DateTimeOffset generatedUtc, string reason = "", CancellationToken cancellationToken = default);
    Task<LocalModelLifecycleResult> RollbackActivationAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
    Task<LocalModelLifecycleResult> RepairRegistryAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
    Task<LocalModelLifecycleResult> UninstallAsync(string entryId, DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
    Task<LocalModelLifecycleResult> GarbageCollectAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
}

public interface ILocalModelKnownSourceRootService
{
    LocalModelKnownSourceRootBoundary GetBoundary();
    LocalModelKnownSourceRootSnapshot ListKnownSourceRoots();
}

public interface ILocalModelPolicyEngine
{
    /// <summary>
    /// Each method returns the same decision type for a different check: a download request against
    /// the catalog boundary, an entry chosen for activation, and an entry checked for a runtime
    /// kind, worker contract and runtime boundary.
    /// </summary>
    LocalModelPolicyDecision EvaluateCatalogDownloadRequest(LocalModelDownloadRequest request, LocalModelCatalogBoundary boundary);
    LocalModelPolicyDecision EvaluateActivationSelection(LocalModelRegistryEntry entry);
    LocalModelPolicyDecision EvaluateRuntimeReadinessEntry(LocalModelRegistryEntry entry, LocalModelRuntimeKind runtimeKind, string workerContract, LocalModelRuntimeBoundary boundary);
}

public interface ILocalModelProviderSdk
{
    LocalModelProviderBoundary GetBoundary();
    Task<LocalModelProviderTurnStartResult> StartTurnAsync(LocalModelProviderTurnRequest request, DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the LocalModelProviderTurnStartResult from StartTurnAsync along with the same request,
    /// so StartTurnAsync must run first. Events arrive as an IAsyncEnumerable to be consumed with
    /// await foreach.
    /// </summary>
    IAsyncEnumerable<LocalModelWorkerStreamEvent> StreamTurnAsync(LocalModelProviderTurnStartResult startedTurn, LocalModelProviderTurnRequest request, DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
}

public interface ILocalModelRegistryDatabase
{
    string GetDatabasePath();
    /// <summary>
    /// BuildSnapshot is synchronous. SaveSnapshotAsync takes the same registry and time and also
    /// returns a snapshot, while LoadSnapshotAsync needs no registry.
    /// </summary>
    LocalModelRegistryDatabaseSnapshot BuildSnapshot(LocalModelRegistryDocument registry, DateTimeOffset generatedUtc);
    Task<LocalModelRegistryDatabaseSnapshot> SaveSnapshotAsync(LocalModelRegistryDocument registry, DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
    Task<LocalModelRegistryDatabaseSnapshot> LoadSnapshotAsync(CancellationToken cancellationToken = default);
}

public interface ILocalModelRuntimeBackendInventoryService
{
    Task<LocalModelRuntimeBackendInventory> LoadInventoryAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default);
}

public interface ILocalModelRuntimeHostService
{
    LocalModelRuntimeBoundary GetBoundary();
    /// <summary>
    /// Defaults are both approvals false, a Disabled local API binding, Auto offload and no backend
    /// device selection. A call with only the time therefore asks for readiness without approving a
    /// runtime start or a local API.
    /// </summary>
    Task<LocalModelRuntimeReadiness> EvaluateReadinessAsync(
        DateTimeOffset generatedUtc,
        bool userApprovedRuntimeStart = false,
        bool userApprovedLocalApi = false,
        LocalModelLocalApiBinding requestedLocalApiBinding = LocalModelLocalApiBinding.Disabled,
        LocalModelRuntimeOffloadPreference runtimeOffloadPreference = LocalModelRuntimeOffloadPreference.Auto,
        LocalModelRuntimeBackendDeviceSelection? backendDeviceSelection = null,
        CancellationToken cancellationToken = default);
}
