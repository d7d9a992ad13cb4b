/*
 * Declares the service contracts the core layer is programmed against: toolkit manifests, shell
 * navigation, shared-account readiness, memory packages and profiles, runtime handoff evidence,
 * wizard export capture, settings, clock, scenarios, request rooms, share cards, startup tasks,
 * Windows build and validation, and the tray. Time-dependent calls take their timestamp as an
 * argument (generatedUtc, createdUtc, observedUtc), so the caller picks the clock, for example
 * IUtcClock. Every Task-returning method accepts an optional CancellationToken defaulting to none,
 * except the two tray icon methods. Request-room mutations return the updated RequestRoomSnapshot,
 * and the tray status service produces the TrayStatusSnapshot that the tray icon service consumes.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IUsefulNowToolkitService
{
    /// <summary>
    /// The timestamp is a parameter rather than read inside the method, so callers that pass the
    /// same value ask for the same point in time.
    /// </summary>
    UsefulNowPersonalWorkspace GetPersonalWorkspace(DateTimeOffset generatedUtc);

    /// <summary>
    /// The manifest arrives as raw JSON text, and the outcome comes back as a
    /// UsefulNowManifestValidationResult value.
    /// </summary>
    UsefulNowManifestValidationResult ValidateEndpointManifest(string manifestJson, DateTimeOffset generatedUtc);

    UsefulNowDesktopReleaseManifest GetDesktopReleaseManifest(DateTimeOffset generatedUtc);
}

public interface IUiShellCatalogService
{
    UiShellNavigationSnapshot GetSnapshot();
}

public interface ISharedAccountInfrastructureStatusClient
{
    /// <summary>
    /// Readiness is queried for one site at a time, so checking several sites needs one call each.
    /// </summary>
    Task<SharedAccountInfrastructureReadiness> GetReadinessAsync(
        SharedAccountInfrastructureSite site,
        CancellationToken cancellationToken = default);
}

public interface ISolveliaMemoryPackageService
{
    /// <summary>
    /// These getters return plain path strings; the contract itself does not say whether the
    /// directories exist.
    /// </summary>
    string GetMemoryRootDirectory();

    string GetIntakeDirectory();

    string GetProfilesDirectory();

    string GetImportedPackagesDirectory();

    string GetLongTermWikiDirectory();

    string GetExportsDirectory();

    string GetProfileSnapshotsDirectory();

    string GetLoadSessionsDirectory();

    /// <summary>
    /// Unlike the getters above it, this returns the path of a single registry location instead of
    /// a directory.
    /// </summary>
    string GetRegistryPath();

    SolveliaMemoryPackageBoundary GetBoundary();

    SolveliaAgentFileHandoffDistributionStatus GetAgentFileHandoffDistributionStatus(DateTimeOffset generatedUtc);

    Task<SolveliaMemoryPackageScanResult> ScanPackagesAsync(
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);

    Task<SolveliaMemoryPackagePreviewResult> PreviewPackageAsync(
        string packageFileName,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);

    Task<SolveliaMemoryPackageProcessResult> ProcessIntakeAsync(
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);

    Task<SolveliaMemoryProfileRegistryDocument> LoadRegistryAsync(
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<SolveliaMemoryLoadSessionPortableCopyPlan>> ListLoadSessionPortableCopyPlansAsync(
        CancellationToken cancellationToken = default);

    Task<SolveliaMemoryPackageOperationResult> ImportPackageAsync(
        string packageFileName,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Three options are optional: longTermMemoryRootId and appInstanceId default to empty strings
    /// and useSharedLongTermMemory to false. A call with only profileId and a timestamp receives
    /// exactly those values.
    /// </summary>
    Task<SolveliaMemoryPackageOperationResult> LoadProfileAsync(
        string profileId,
        DateTimeOffset generatedUtc,
        string longTermMemoryRootId = "",
        bool useSharedLongTermMemory = false,
        string appInstanceId = "",
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes no profile id, only the timestamp and the same optional appInstanceId as
    /// LoadProfileAsync.
    /// </summary>
    Task<SolveliaMemoryPackageOperationResult> EnsureBuiltInLocalChatProfileLoadedAsync(
        DateTimeOffset generatedUtc,
        string appInstanceId = "",
        CancellationToken cancellationToken = default);

    /// <summary>
    /// userApproved has no default here or in the other write-style methods below, so every caller
    /// must state the approval value explicitly.
    /// </summary>
    Task<SolveliaMemoryPackageOperationResult> ExportProfilePackageAsync(
        string profileId,
        DateTimeOffset generatedUtc,
        bool userApproved,
        CancellationToken cancellationToken = default);

    Task<SolveliaMemoryPackageOperationResult> ExportWikiDocsAsync(
        string memoryRootId,
        DateTimeOffset generatedUtc,
        bool userApproved,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Listing, reading and saving all address a profile by its string id. Reading and saving add a
    /// relativePath that names a file within that profile.
    /// </summary>
    Task<IReadOnlyList<SolveliaMemoryProfileFileEntry>> ListProfileFilesAsync(
        string profileId,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);

    Task<SolveliaMemoryProfileFileReadResult> ReadProfileFileAsync(
        string profileId,
        string relativePath,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The new file text is passed whole as a string, together with the same profileId and
    /// relativePath pair that ReadProfileFileAsync takes.
    /// </summary>
    Task<SolveliaMemoryPackageOperationResult> SaveProfileFileAsync(
        string profileId,
        string relativePath,
        string content,
        DateTimeOffset generatedUtc,
        bool userApproved,
        CancellationToken cancellationToken = default);

    Task<SolveliaMemoryPackageOperationResult> CreateProfileSnapshotAsync(
        string profileId,
        DateTimeOffset generatedUtc,
        bool userApproved,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<SolveliaMemoryProfileSnapshotRecord>> ListProfileSnapshotsAsync(
        string profileId,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// A rollback names both the profile and the snapshot, and like snapshot creation it requires
    /// the userApproved flag.
    /// </summary>
    Task<SolveliaMemoryPackageOperationResult> RollbackProfileSnapshotAsync(
        string profileId,
        string snapshotId,
        DateTimeOffset generatedUtc,
        bool userApproved,
        CancellationToken cancellationToken = default);
}

public interface ISolveliaLmRuntimeHandoffArchiveEvidenceService
{
    SolveliaLmRuntimeHandoffBoundary GetBoundary();

    /// <summary>
    /// The request object carries the inspection input; the timestamp is supplied separately.
    /// </summary>
    Task<SolveliaLmRuntimeHandoffArchiveEvidence> InspectArchiveAsync(
        SolveliaLmRuntimeHandoffArchiveRequest request,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
}

public interface ISolveliaTalismanClientBoundaryService
{
    Task<SolveliaTalismanDesktopAlignmentSnapshot> CreateSnapshotAsync(
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);

    Task<SolveliaTalismanDesktopAlignmentSnapshot> WriteLocalSnapshotAsync(
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
}

public interface ISolveliaWizardExportCaptureService
{
    string GetDownloadStageDirectory();

    /// <summary>
    /// Preparation is synchronous and returns its result directly, while CompleteCaptureAsync is
    /// asynchronous and cancellable and takes the captured file path.
    /// </summary>
    SolveliaWizardExportCapturePrepareResult PrepareCapture(
        string browserResultPath,
        DateTimeOffset generatedUtc);

    Task<SolveliaWizardExportCaptureCompleteResult> CompleteCaptureAsync(
        string capturedPath,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
}

public interface ISettingsStore
{
    /// <summary>
    /// Loading and saving both work on the same AppSettings type. SaveAsync returns no result, so
    /// failures can only surface as exceptions or faults on the task.
    /// </summary>
    Task<AppSettings> LoadAsync(CancellationToken cancellationToken = default);

    Task SaveAsync(AppSettings settings, CancellationToken cancellationToken = default);
}

public interface IUtcClock
{
    /// <summary>
    /// Exposed as a method on an interface so that code depending on IUtcClock can be given any
    /// implementation of the current time.
    /// </summary>
    DateTimeOffset UtcNow();
}

public interface IScaffoldScenarioService
{
    /// <summary>
    /// Listing is synchronous. RunAsync selects a scenario by its string key.
    /// </summary>
    IReadOnlyList<ScaffoldScenarioDefinition> ListScenarios();

    Task<ScaffoldScenarioRunResult> RunAsync(
        string scenarioKey,
        CancellationToken cancellationToken = default);
}

public interface IRequestRoomService
{
    /// <summary>
    /// Unlike GetAsync, this takes an observedUtc timestamp along with the request id.
    /// </summary>
    Task<RequestRoomSnapshot> GetOrCreateAsync(
        string requestId,
        DateTimeOffset observedUtc,
        CancellationToken cancellationToken = default);

    Task<RequestRoomSnapshot> GetAsync(
        string requestId,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<RequestRoomSnapshot>> ListAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The note, the author and the creation time all come from the caller. The result is the
    /// room's snapshot after the note is added.
    /// </summary>
    Task<RequestRoomSnapshot> AddOwnerNoteAsync(
        string requestId,
        string note,
        string authoredBy,
        DateTimeOffset createdUtc,
        CancellationToken cancellationToken = default);

    Task<RequestRoomSnapshot> DraftClarificationAsync(
        string requestId,
        string question,
        string authoredBy,
        DateTimeOffset createdUtc,
        CancellationToken cancellationToken = default);

    Task<RequestRoomSnapshot> AddSystemMessageAsync(
        string requestId,
        string title,
        string message,
        string authoredBy,
        DateTimeOffset createdUtc,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Two timestamps with different roles: snoozedUntilUtc is when the snooze ends, and createdUtc
    /// is when the snooze action is recorded.
    /// </summary>
    Task<RequestRoomSnapshot> SnoozeAsync(
        string requestId,
        DateTimeOffset snoozedUntilUtc,
        string reason,
        DateTimeOffset createdUtc,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns a RequestRoomReceipt rather than a room snapshot, unlike the other mutating room
    /// methods.
    /// </summary>
    Task<RequestRoomReceipt> CreateDecisionReceiptAsync(
        string requestId,
        DateTimeOffset createdUtc,
        CancellationToken cancellationToken = default);
}

public interface IShareCardService
{
    /// <summary>
    /// The caller picks the card's layout through ShareCardFormat and supplies the generation time.
    /// </summary>
    Task<RequestRoomShareCard> GenerateShareCardAsync(
        string requestId,
        ShareCardFormat format,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);

    Task<ShareableRequestExplanation> GenerateExplanationAsync(
        string requestId,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike the other share-card methods, the checklist takes no timestamp.
    /// </summary>
    Task<IReadOnlyList<ComfortCheckItem>> GetComfortChecklistAsync(
        string requestId,
        CancellationToken cancellationToken = default);

    Task<FirstRunDemoSnapshot> GetFirstRunDemoSnapshotAsync(
        string requestId,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
}

public interface IStartupTaskService
{
    Task<StartupTaskPreferenceSnapshot> GetSnapshotAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the snapshot after the change, so a caller can show the new state without calling
    /// GetSnapshotAsync again.
    /// </summary>
    Task<StartupTaskPreferenceSnapshot> SetRequestedAsync(
        bool isRequested,
        CancellationToken cancellationToken = default);
}

public interface IWindowsBuildRemediationService
{
    Task<WindowsBuildRemediationSnapshot> CreateSnapshotAsync(
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);

    Task<WindowsBuildRemediationSnapshot> WriteLocalSnapshotAsync(
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default);
}

public interface IWindowsValidationPlanService
{
    Task<WindowsValidationPlan> GetPlanAsync(
        CancellationToken cancellationToken = default);
}

/// <summary>
/// The service is IAsyncDisposable, so its owner should release it with await using or
/// DisposeAsync. Each menu action is raised as a plain EventHandler with no payload.
/// </summary>
public interface ITrayIconService : IAsyncDisposable
{
    event EventHandler OpenDashboardRequested;
    event EventHandler OpenApprovalQueueRequested;
    event EventHandler CreateDemoRequestRequested;
    event EventHandler ExportReviewPacketRequested;
    event EventHandler SettingsRequested;
    event EventHandler QuitRequested;

    /// <summary>
    /// Neither tray method accepts a cancellation token. Both take a TrayStatusSnapshot, the type
    /// ITrayStatusService.GetSnapshotAsync returns.
    /// </summary>
    Task InitializeAsync(
        TrayStatusSnapshot snapshot);

    Task UpdateAsync(
        TrayStatusSnapshot snapshot);
}

public interface ITrayStatusService
{
    /// <summary>
    /// Produces the snapshot that is passed to ITrayIconService.InitializeAsync and UpdateAsync.
    /// </summary>
    Task<TrayStatusSnapshot> GetSnapshotAsync(
        CancellationToken cancellationToken = default);
}
