/*
 * Shows a local GGUF smoke-test evidence packet and lets the user run a smoke test, rebuild the
 * packet or export it. Each of the three commands awaits one service call, stamped with the
 * injected clock's current UTC time. Each then passes the resulting packet to Apply, which copies
 * its fields into bindable properties and refills the Items and Findings collections. Run-specific
 * and export-specific values sit in properties that Apply never writes, so they keep their last
 * values across later refreshes. Apply sets StatusMessage to the packet summary, so the run and
 * export commands write their own status text only after calling it.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

/// <summary>
/// Every displayed value is a property with a private setter over a backing field, so only the
/// three command methods and Apply change what the view shows.
/// </summary>
public sealed class GgufSmokeTestViewModel : ViewModelBase
{
    /// <summary>
    /// Builds and exports evidence packets and reports the directory they go to. The constructor,
    /// RefreshAsync, ExportAsync and Apply call it.
    /// </summary>
    private readonly ILocalGgufSmokeTestEvidenceService evidenceService;
    /// <summary>
    /// Called only by RunSmokeAsync, which gets both the two run turns and a packet back from it.
    /// </summary>
    private readonly ILocalGgufSmokeTestRunnerService runnerService;
    /// <summary>
    /// Each command reads the current time from it once, right before its single service call, and
    /// passes that time on.
    /// </summary>
    private readonly IUtcClock clock;
    private LocalModelRuntimeGateState runtimeGateState;
    private LocalModelArtifactFormat activeModelFormat;
    private long activeModelArtifactByteCount;
    private bool runtimeExecutionAllowed;
    private bool workerEngineAvailable;
    private int workerEngineFileCount;
    private int latestWorkerTokenEventCount;
    private int latestWorkerStreamedContentCharacterCount;
    private int latestWorkerTerminalEventCount;
    private int latestCompletedWorkerTokenEventCount;
    private int latestCompletedWorkerStreamedContentCharacterCount;
    private int latestCancelledWorkerTerminalEventCount;
    private bool registryPromptTextPersisted;
    private bool registryGeneratedTextPersisted;
    private bool tokenStreamingEvidencePresent;
    private bool cancellationEvidencePresent;
    private bool exportTargetPackagedIdentityRequired;
    private bool exportTargetClosedBoundary;
    private int latestRunCompletedTokenEventCount;
    private int latestRunCancellationTerminalEventCount;
    private bool desktopPackagedIdentityProven;
    private bool desktopRunningAsPackagedApp;
    /// <summary>
    /// Placeholder text until the first command finishes; Apply then replaces it with the packet
    /// summary.
    /// </summary>
    private string statusMessage = "GGUF smoke evidence has not been refreshed.";
    private string generatedUtc = string.Empty;
    /// <summary>
    /// Missing is shown until a packet has been applied.
    /// </summary>
    private LocalGgufSmokeTestEvidenceState overallState = LocalGgufSmokeTestEvidenceState.Missing;
    private string summary = "No GGUF smoke evidence packet has been built.";
    /// <summary>
    /// Shown before any packet arrives; Apply overwrites it with packet.WorkerContract.
    /// </summary>
    private string workerContract = "galdevo.runtime.gguf.chat-instruct.v1";
    private string activeModelEntryId = string.Empty;
    private string activeModelName = string.Empty;
    private string activeModelArtifactSha256 = string.Empty;
    private string runtimeEvidenceReceiptSha256 = string.Empty;
    private string workerEngineRootDirectory = string.Empty;
    private string workerEngineManifestEvidenceReceiptSha256 = string.Empty;
    private string workerEngineManifestSha256 = string.Empty;
    private string workerEngineExecutableSha256 = string.Empty;
    private string workerEngineFileInventorySha256 = string.Empty;
    private string workerSessionRegistryPath = string.Empty;
    private string latestWorkerSessionId = string.Empty;
    /// <summary>
    /// This field and the next show "None" until Apply copies the packet's values over them.
    /// </summary>
    private string latestWorkerTerminalKind = "None";
    private string latestWorkerState = "None";
    private string latestWorkerRuntimeEvidenceReceiptSha256 = string.Empty;
    private string latestWorkerManifestEvidenceReceiptSha256 = string.Empty;
    private string latestWorkerManifestSha256 = string.Empty;
    private string latestWorkerExecutableSha256 = string.Empty;
    private string latestCompletedWorkerSessionId = string.Empty;
    private string latestCancelledWorkerSessionId = string.Empty;
    /// <summary>
    /// Filled in the constructor from the evidence service and read again on every Apply.
    /// </summary>
    private string evidenceDirectory = string.Empty;
    /// <summary>
    /// The latest-export fields are written only by ExportAsync. Before the first export they stay
    /// empty or "None", and refresh and run leave them untouched.
    /// </summary>
    private string latestExportPath = string.Empty;
    private string latestExportSha256 = string.Empty;
    private string latestExportState = "None";
    /// <summary>
    /// These export-target defaults stay on screen until ExportAsync replaces them with the target
    /// reported by the export result.
    /// </summary>
    private string exportTargetRequiredFor = "Required For Installed-App UI GGUF Smoke Evidence";
    private string exportTargetSearchDirectory = string.Empty;
    private string exportTargetFilePattern = "local-gguf-smoke-*.json";
    private string exportTargetDiscoveryScript = "Find-GaldeVoInstalledAppGgufSmokePacket.ps1";
    /// <summary>
    /// Written only by RunSmokeAsync, together with the other latest-run fields, so they still
    /// describe the last smoke run after a refresh or export.
    /// </summary>
    private string latestRunCompletedSessionId = string.Empty;
    private string latestRunCancellationSessionId = string.Empty;
    private string latestRunPacketState = "None";
    /// <summary>
    /// Default text until Apply copies DesktopAppRuntimeIdentity.RequiredFor from a packet.
    /// </summary>
    private string desktopIdentityRequiredFor = "Required For Installed-App UI GGUF Smoke Evidence";
    private string desktopIdentityEvidenceSource = string.Empty;
    private string desktopIdentityPackageFamilyName = string.Empty;
    private string desktopIdentityPackageFullName = string.Empty;
    private string desktopIdentityProcessName = string.Empty;
    private string desktopIdentityProcessPath = string.Empty;

    /// <summary>
    /// Get-only instance kept for the object's lifetime. Apply clears and refills it instead of
    /// replacing it, so a bound list stays attached and learns of each change through
    /// CollectionChanged.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Evidence Items")]
    public ObservableCollection<LocalGgufSmokeTestEvidenceItem> Items { get; } = new();

    /// <summary>
    /// Refilled from packet.Findings by Apply in the same way as Items. Strings are added in packet
    /// order, duplicates included.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Findings")]
    public ObservableCollection<string> Findings { get; } = new();

    /// <summary>
    /// Stores the three services and reads the evidence directory, so a path can be shown before
    /// any command has run. It then creates the three commands that wrap the async methods below.
    /// </summary>
    public GgufSmokeTestViewModel(
        ILocalGgufSmokeTestEvidenceService evidenceService,
        ILocalGgufSmokeTestRunnerService runnerService,
        IUtcClock clock)
    {
        this.evidenceService = evidenceService;
        this.runnerService = runnerService;
        this.clock = clock;
        // Writing the field directly raises no change notification; the value is already in place
        // when the constructor returns.
        evidenceDirectory = evidenceService.GetEvidenceDirectory();
        // With default options an AsyncRelayCommand reports CanExecute false while its own task
        // runs, so a repeated click does not start a second run. The three commands are
        // independent of each other, though, and when two overlap, the one whose Apply runs last
        // decides what is shown.
        RunSmokeCommand = new AsyncRelayCommand(RunSmokeAsync);
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        ExportCommand = new AsyncRelayCommand(ExportAsync);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Run Smoke Command")]
    public IAsyncRelayCommand RunSmokeCommand { get; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Refresh Command")]
    public IAsyncRelayCommand RefreshCommand { get; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Export Command")]
    public IAsyncRelayCommand ExportCommand { get; }

    /// <summary>
    /// Apply sets this to the packet summary; RunSmokeAsync and ExportAsync then overwrite it with
    /// their own text.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Status Message")]
    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    /// <summary>
    /// Text form of packet.GeneratedUtc, formatted in Apply.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Generated UTC")]
    public string GeneratedUtc
    {
        get => generatedUtc;
        private set => SetProperty(ref generatedUtc, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Overall State")]
    public LocalGgufSmokeTestEvidenceState OverallState
    {
        get => overallState;
        private set => SetProperty(ref overallState, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Summary")]
    public string Summary
    {
        get => summary;
        private set => SetProperty(ref summary, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Worker Contract")]
    public string WorkerContract
    {
        get => workerContract;
        private set => SetProperty(ref workerContract, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Runtime Gate State")]
    public LocalModelRuntimeGateState RuntimeGateState
    {
        get => runtimeGateState;
        private set => SetProperty(ref runtimeGateState, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Active Model Entry ID")]
    public string ActiveModelEntryId
    {
        get => activeModelEntryId;
        private set => SetProperty(ref activeModelEntryId, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Active Model Name")]
    public string ActiveModelName
    {
        get => activeModelName;
        private set => SetProperty(ref activeModelName, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Active Model Format")]
    public LocalModelArtifactFormat ActiveModelFormat
    {
        get => activeModelFormat;
        private set => SetProperty(ref activeModelFormat, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Active Model Artifact SHA 256")]
    public string ActiveModelArtifactSha256
    {
        get => activeModelArtifactSha256;
        private set => SetProperty(ref activeModelArtifactSha256, value);
    }

    /// <summary>
    /// A long, because an artifact file can exceed the int limit of about 2.1 billion bytes.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Active Model Artifact Byte Count")]
    public long ActiveModelArtifactByteCount
    {
        get => activeModelArtifactByteCount;
        private set => SetProperty(ref activeModelArtifactByteCount, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Runtime Evidence Receipt SHA 256")]
    public string RuntimeEvidenceReceiptSha256
    {
        get => runtimeEvidenceReceiptSha256;
        private set => SetProperty(ref runtimeEvidenceReceiptSha256, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed
    {
        get => runtimeExecutionAllowed;
        private set => SetProperty(ref runtimeExecutionAllowed, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Worker Engine Available")]
    public bool WorkerEngineAvailable
    {
        get => workerEngineAvailable;
        private set => SetProperty(ref workerEngineAvailable, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Worker Engine Root Directory")]
    public string WorkerEngineRootDirectory
    {
        get => workerEngineRootDirectory;
        private set => SetProperty(ref workerEngineRootDirectory, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Worker Engine Manifest Evidence Receipt SHA 256")]
    public string WorkerEngineManifestEvidenceReceiptSha256
    {
        get => workerEngineManifestEvidenceReceiptSha256;
        private set => SetProperty(ref workerEngineManifestEvidenceReceiptSha256, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Worker Engine Manifest SHA 256")]
    public string WorkerEngineManifestSha256
    {
        get => workerEngineManifestSha256;
        private set => SetProperty(ref workerEngineManifestSha256, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Worker Engine Executable SHA 256")]
    public string WorkerEngineExecutableSha256
    {
        get => workerEngineExecutableSha256;
        private set => SetProperty(ref workerEngineExecutableSha256, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Worker Engine File Inventory SHA 256")]
    public string WorkerEngineFileInventorySha256
    {
        get => workerEngineFileInventorySha256;
        private set => SetProperty(ref workerEngineFileInventorySha256, value);
    }

    /// <summary>
    /// Count of engine files as reported by the packet; this view model does not compute it.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Worker Engine File Count")]
    public int WorkerEngineFileCount
    {
        get => workerEngineFileCount;
        private set => SetProperty(ref workerEngineFileCount, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Worker Session Registry Path")]
    public string WorkerSessionRegistryPath
    {
        get => workerSessionRegistryPath;
        private set => SetProperty(ref workerSessionRegistryPath, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Latest Worker Session ID")]
    public string LatestWorkerSessionId
    {
        get => latestWorkerSessionId;
        private set => SetProperty(ref latestWorkerSessionId, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Latest Worker Terminal Kind")]
    public string LatestWorkerTerminalKind
    {
        get => latestWorkerTerminalKind;
        private set => SetProperty(ref latestWorkerTerminalKind, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Latest Worker State")]
    public string LatestWorkerState
    {
        get => latestWorkerState;
        private set => SetProperty(ref latestWorkerState, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Latest Worker Token Event Count")]
    public int LatestWorkerTokenEventCount
    {
        get => latestWorkerTokenEventCount;
        private set => SetProperty(ref latestWorkerTokenEventCount, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Latest Worker Streamed Content Character Count")]
    public int LatestWorkerStreamedContentCharacterCount
    {
        get => latestWorkerStreamedContentCharacterCount;
        private set => SetProperty(ref latestWorkerStreamedContentCharacterCount, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Latest Worker Terminal Event Count")]
    public int LatestWorkerTerminalEventCount
    {
        get => latestWorkerTerminalEventCount;
        private set => SetProperty(ref latestWorkerTerminalEventCount, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Latest Worker Runtime Evidence Receipt SHA 256")]
    public string LatestWorkerRuntimeEvidenceReceiptSha256
    {
        get => latestWorkerRuntimeEvidenceReceiptSha256;
        private set => SetProperty(ref latestWorkerRuntimeEvidenceReceiptSha256, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Latest Worker Manifest Evidence Receipt SHA 256")]
    public string LatestWorkerManifestEvidenceReceiptSha256
    {
        get => latestWorkerManifestEvidenceReceiptSha256;
        private set => SetProperty(ref latestWorkerManifestEvidenceReceiptSha256, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Latest Worker Manifest SHA 256")]
    public string LatestWorkerManifestSha256
    {
        get => latestWorkerManifestSha256;
        private set => SetProperty(ref latestWorkerManifestSha256, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Latest Worker Executable SHA 256")]
    public string LatestWorkerExecutableSha256
    {
        get => latestWorkerExecutableSha256;
        private set => SetProperty(ref latestWorkerExecutableSha256, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Latest Completed Worker Session ID")]
    public string LatestCompletedWorkerSessionId
    {
        get => latestCompletedWorkerSessionId;
        private set => SetProperty(ref latestCompletedWorkerSessionId, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Latest Completed Worker Token Event Count")]
    public int LatestCompletedWorkerTokenEventCount
    {
        get => latestCompletedWorkerTokenEventCount;
        private set => SetProperty(ref latestCompletedWorkerTokenEventCount, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(
        Name = "Latest Completed Worker Streamed Content Character Count")]
    public int LatestCompletedWorkerStreamedContentCharacterCount
    {
        get => latestCompletedWorkerStreamedContentCharacterCount;
        private set => SetProperty(ref latestCompletedWorkerStreamedContentCharacterCount, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Latest Cancelled Worker Session ID")]
    public string LatestCancelledWorkerSessionId
    {
        get => latestCancelledWorkerSessionId;
        private set => SetProperty(ref latestCancelledWorkerSessionId, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Latest Cancelled Worker Terminal Event Count")]
    public int LatestCancelledWorkerTerminalEventCount
    {
        get => latestCancelledWorkerTerminalEventCount;
        private set => SetProperty(ref latestCancelledWorkerTerminalEventCount, value);
    }

    /// <summary>
    /// This flag and the one after it are copied unchanged from the packet; nothing here checks or
    /// reacts to their values.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Registry Prompt Text Persisted")]
    public bool RegistryPromptTextPersisted
    {
        get => registryPromptTextPersisted;
        private set => SetProperty(ref registryPromptTextPersisted, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Registry Generated Text Persisted")]
    public bool RegistryGeneratedTextPersisted
    {
        get => registryGeneratedTextPersisted;
        private set => SetProperty(ref registryGeneratedTextPersisted, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Token Streaming Evidence Present")]
    public bool TokenStreamingEvidencePresent
    {
        get => tokenStreamingEvidencePresent;
        private set => SetProperty(ref tokenStreamingEvidencePresent, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Cancellation Evidence Present")]
    public bool CancellationEvidencePresent
    {
        get => cancellationEvidencePresent;
        private set => SetProperty(ref cancellationEvidencePresent, value);
    }

    /// <summary>
    /// Taken from the evidence service, not from the packet, each time Apply runs.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Evidence Directory")]
    public string EvidenceDirectory
    {
        get => evidenceDirectory;
        private set => SetProperty(ref evidenceDirectory, value);
    }

    /// <summary>
    /// Full path of the exported file; StatusMessage names only its file name.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Latest Export Path")]
    public string LatestExportPath
    {
        get => latestExportPath;
        private set => SetProperty(ref latestExportPath, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Latest Export SHA 256")]
    public string LatestExportSha256
    {
        get => latestExportSha256;
        private set => SetProperty(ref latestExportSha256, value);
    }

    /// <summary>
    /// Enum name of the export result's PacketState, read from the result itself rather than from
    /// the packet's OverallState.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Latest Export State")]
    public string LatestExportState
    {
        get => latestExportState;
        private set => SetProperty(ref latestExportState, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Export Target Required For")]
    public string ExportTargetRequiredFor
    {
        get => exportTargetRequiredFor;
        private set => SetProperty(ref exportTargetRequiredFor, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Export Target Search Directory")]
    public string ExportTargetSearchDirectory
    {
        get => exportTargetSearchDirectory;
        private set => SetProperty(ref exportTargetSearchDirectory, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Export Target File Pattern")]
    public string ExportTargetFilePattern
    {
        get => exportTargetFilePattern;
        private set => SetProperty(ref exportTargetFilePattern, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Export Target Discovery Script")]
    public string ExportTargetDiscoveryScript
    {
        get => exportTargetDiscoveryScript;
        private set => SetProperty(ref exportTargetDiscoveryScript, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Export Target Packaged Identity Required")]
    public bool ExportTargetPackagedIdentityRequired
    {
        get => exportTargetPackagedIdentityRequired;
        private set => SetProperty(ref exportTargetPackagedIdentityRequired, value);
    }

    /// <summary>
    /// Derived in ExportAsync rather than copied: true only when the export target reports all five
    /// of the checked features turned off.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Export Target Closed Boundary")]
    public bool ExportTargetClosedBoundary
    {
        get => exportTargetClosedBoundary;
        private set => SetProperty(ref exportTargetClosedBoundary, value);
    }

    /// <summary>
    /// The latest-run properties are written only by RunSmokeAsync and describe that run's two
    /// turns. They are kept apart from the latest-worker values that Apply copies from the packet.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Latest Run Completed Session ID")]
    public string LatestRunCompletedSessionId
    {
        get => latestRunCompletedSessionId;
        private set => SetProperty(ref latestRunCompletedSessionId, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Latest Run Cancellation Session ID")]
    public string LatestRunCancellationSessionId
    {
        get => latestRunCancellationSessionId;
        private set => SetProperty(ref latestRunCancellationSessionId, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Latest Run Completed Token Event Count")]
    public int LatestRunCompletedTokenEventCount
    {
        get => latestRunCompletedTokenEventCount;
        private set => SetProperty(ref latestRunCompletedTokenEventCount, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Latest Run Cancellation Terminal Event Count")]
    public int LatestRunCancellationTerminalEventCount
    {
        get => latestRunCancellationTerminalEventCount;
        private set => SetProperty(ref latestRunCancellationTerminalEventCount, value);
    }

    /// <summary>
    /// Enum name of the run's CurrentRunEvidence.State, as opposed to the packet's OverallState.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Latest Run Packet State")]
    public string LatestRunPacketState
    {
        get => latestRunPacketState;
        private set => SetProperty(ref latestRunPacketState, value);
    }

    /// <summary>
    /// The desktop identity properties come from the packet's nested DesktopAppRuntimeIdentity on
    /// each Apply.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Desktop Packaged Identity Proven")]
    public bool DesktopPackagedIdentityProven
    {
        get => desktopPackagedIdentityProven;
        private set => SetProperty(ref desktopPackagedIdentityProven, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Desktop Running As Packaged App")]
    public bool DesktopRunningAsPackagedApp
    {
        get => desktopRunningAsPackagedApp;
        private set => SetProperty(ref desktopRunningAsPackagedApp, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Desktop Identity Required For")]
    public string DesktopIdentityRequiredFor
    {
        get => desktopIdentityRequiredFor;
        private set => SetProperty(ref desktopIdentityRequiredFor, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Desktop Identity Evidence Source")]
    public string DesktopIdentityEvidenceSource
    {
        get => desktopIdentityEvidenceSource;
        private set => SetProperty(ref desktopIdentityEvidenceSource, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Desktop Identity Package Family Name")]
    public string DesktopIdentityPackageFamilyName
    {
        get => desktopIdentityPackageFamilyName;
        private set => SetProperty(ref desktopIdentityPackageFamilyName, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Desktop Identity Package Full Name")]
    public string DesktopIdentityPackageFullName
    {
        get => desktopIdentityPackageFullName;
        private set => SetProperty(ref desktopIdentityPackageFullName, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Desktop Identity Process Name")]
    public string DesktopIdentityProcessName
    {
        get => desktopIdentityProcessName;
        private set => SetProperty(ref desktopIdentityProcessName, value);
    }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Desktop Identity Process Path")]
    public string DesktopIdentityProcessPath
    {
        get => desktopIdentityProcessPath;
        private set => SetProperty(ref desktopIdentityProcessPath, value);
    }

    /// <summary>
    /// Runs one smoke test through the runner service. The result holds a completed turn, a
    /// cancellation turn, a current-run verdict and a packet. It records the turn details, shows
    /// the packet, and finally writes a status line chosen by the verdict.
    /// </summary>
    public async Task RunSmokeAsync()
    {
        // No exception is caught. If the runner throws, nothing below runs and every property
        // keeps its earlier value. ConfigureAwait(true) resumes on the captured context, so the
        // updates below happen where the command started.
        var result = await runnerService.RunSmokeTestAsync(clock.UtcNow()).ConfigureAwait(true);
        // The completed turn supplies its session ID and token event count. The cancellation turn
        // supplies its session ID and terminal event count.
        LatestRunCompletedSessionId = result.CompletedTurn.WorkerSessionId;
        LatestRunCancellationSessionId = result.CancellationTurn.WorkerSessionId;
        LatestRunCompletedTokenEventCount = result.CompletedTurn.TokenEventCount;
        LatestRunCancellationTerminalEventCount = result.CancellationTurn.TerminalEventCount;
        // Converting the enum with ToString gives its member name for display.
        LatestRunPacketState = result.CurrentRunEvidence.State.ToString();
        // Apply must run before the StatusMessage assignment below. Apply resets StatusMessage to
        // the packet summary and would otherwise erase the run message.
        Apply(result.Packet);

        // IsAccepted picks the text. A blocked run names both states: current-run state S and
        // packet state P give "GGUF smoke run blocked with current-run evidence state S and packet
        // state P." The enums are turned into their names by string concatenation.
        StatusMessage = result.CurrentRunEvidence.IsAccepted
            ? "GGUF smoke run completed with current-run evidence state " +
                result.CurrentRunEvidence.State + "."
            : "GGUF smoke run blocked with current-run evidence state " +
                result.CurrentRunEvidence.State + " and packet state " +
                result.Packet.OverallState + ".";
    }

    /// <summary>
    /// Builds a fresh packet through the evidence service without calling the runner and shows it.
    /// The latest-run and latest-export properties keep their old values, and StatusMessage ends as
    /// the packet summary.
    /// </summary>
    public async Task RefreshAsync()
    {
        // If building throws, Apply is never reached, so no property or collection changes.
        LocalGgufSmokeTestEvidencePacket packet = await evidenceService.BuildEvidencePacketAsync(clock.UtcNow())
            .ConfigureAwait(true);
        Apply(packet);
    }

    /// <summary>
    /// Exports the packet through the evidence service and shows the packet that was exported. It
    /// then records where the file went and the export target's settings, and finishes with a
    /// status line naming the file.
    /// </summary>
    public async Task ExportAsync()
    {
        LocalGgufSmokeTestEvidenceExportResult result = await evidenceService.ExportEvidencePacketAsync(clock.UtcNow())
            .ConfigureAwait(true);
        // Apply comes first so that the final StatusMessage assignment replaces the packet
        // summary. Apply does not touch the export fields, so setting them after it loses nothing.
        Apply(result.Packet);
        LatestExportPath = result.EvidencePath;
        LatestExportSha256 = result.EvidenceSha256;
        LatestExportState = result.PacketState.ToString();
        ExportTargetRequiredFor = result.ExportTarget.RequiredFor;
        ExportTargetSearchDirectory = result.ExportTarget.SearchDirectory;
        ExportTargetFilePattern = result.ExportTarget.FilePattern;
        ExportTargetDiscoveryScript = result.ExportTarget.DiscoveryScript;
        ExportTargetPackagedIdentityRequired = result.ExportTarget.PackagedIdentityRequired;
        // The && chain short-circuits and yields true only when all five flags are false. For
        // example, TelemetryEnabled true with the other four false gives false.
        ExportTargetClosedBoundary = !result.ExportTarget.ProviderApisAdded &&
            !result.ExportTarget.CommandExecutionEnabled && !result.ExportTarget.TelemetryEnabled &&
            !result.ExportTarget.PublicSiteInferenceEnabled && !result.ExportTarget.RuntimeModelExecutionEnabledByDefault;
        // Uses only the file name; the full path is in LatestExportPath.
        StatusMessage = "GGUF smoke evidence exported to " + result.EvidenceFileName + ".";
    }

    /// <summary>
    /// Copies every packet field into its matching property, re-reads the evidence directory, and
    /// rebuilds both collections in packet order. The last run or export details are left alone. It
    /// ends with StatusMessage equal to the summary, so callers that want other text set it
    /// afterwards.
    /// </summary>
    private void Apply(LocalGgufSmokeTestEvidencePacket packet)
    {
        // Asked again instead of reusing the constructor's value, so a changed directory shows up
        // on the next command.
        EvidenceDirectory = evidenceService.GetEvidenceDirectory();
        // The "O" round-trip pattern writes an ISO 8601 timestamp with seven fractional-second
        // digits, so the text keeps full precision.
        GeneratedUtc = packet.GeneratedUtc.ToString("O");
        OverallState = packet.OverallState;
        Summary = packet.Summary;
        WorkerContract = packet.WorkerContract;
        RuntimeGateState = packet.RuntimeGateState;
        ActiveModelEntryId = packet.ActiveModelEntryId;
        ActiveModelName = packet.ActiveModelName;
        ActiveModelFormat = packet.ActiveModelFormat;
        ActiveModelArtifactSha256 = packet.ActiveModelArtifactSha256;
        ActiveModelArtifactByteCount = packet.ActiveModelArtifactByteCount;
        RuntimeEvidenceReceiptSha256 = packet.RuntimeEvidenceReceiptSha256;
        RuntimeExecutionAllowed = packet.RuntimeExecutionAllowed;
        WorkerEngineAvailable = packet.WorkerEngineAvailable;
        WorkerEngineRootDirectory = packet.WorkerEngineRootDirectory;
        WorkerEngineManifestEvidenceReceiptSha256 = packet.WorkerEngineManifestEvidenceReceiptSha256;
        WorkerEngineManifestSha256 = packet.WorkerEngineManifestSha256;
        WorkerEngineExecutableSha256 = packet.WorkerEngineExecutableSha256;
        WorkerEngineFileInventorySha256 = packet.WorkerEngineFileInventorySha256;
        WorkerEngineFileCount = packet.WorkerEngineFileCount;
        WorkerSessionRegistryPath = packet.WorkerSessionRegistryPath;
        // These latest-worker values are read from the packet, separately from the latest-run
        // values that RunSmokeAsync sets from its own result.
        LatestWorkerSessionId = packet.LatestWorkerSessionId;
        LatestWorkerTerminalKind = packet.LatestWorkerTerminalKind;
        LatestWorkerState = packet.LatestWorkerState;
        LatestWorkerTokenEventCount = packet.LatestWorkerTokenEventCount;
        LatestWorkerStreamedContentCharacterCount = packet.LatestWorkerStreamedContentCharacterCount;
        LatestWorkerTerminalEventCount = packet.LatestWorkerTerminalEventCount;
        LatestWorkerRuntimeEvidenceReceiptSha256 = packet.LatestWorkerRuntimeEvidenceReceiptSha256;
        LatestWorkerManifestEvidenceReceiptSha256 = packet.LatestWorkerManifestEvidenceReceiptSha256;
        LatestWorkerManifestSha256 = packet.LatestWorkerManifestSha256;
        LatestWorkerExecutableSha256 = packet.LatestWorkerExecutableSha256;
        LatestCompletedWorkerSessionId = packet.LatestCompletedWorkerSessionId;
        LatestCompletedWorkerTokenEventCount = packet.LatestCompletedWorkerTokenEventCount;
        LatestCompletedWorkerStreamedContentCharacterCount = packet.LatestCompletedWorkerStreamedContentCharacterCount;
        LatestCancelledWorkerSessionId = packet.LatestCancelledWorkerSessionId;
        LatestCancelledWorkerTerminalEventCount = packet.LatestCancelledWorkerTerminalEventCount;
        RegistryPromptTextPersisted = packet.RegistryPromptTextPersisted;
        RegistryGeneratedTextPersisted = packet.RegistryGeneratedTextPersisted;
        TokenStreamingEvidencePresent = packet.TokenStreamingEvidencePresent;
        CancellationEvidencePresent = packet.CancellationEvidencePresent;
        // All eight desktop identity values are read from the same nested object on the packet.
        DesktopPackagedIdentityProven = packet.DesktopAppRuntimeIdentity.PackagedIdentityProven;
        DesktopRunningAsPackagedApp = packet.DesktopAppRuntimeIdentity.RunningAsPackagedApp;
        DesktopIdentityRequiredFor = packet.DesktopAppRuntimeIdentity.RequiredFor;
        DesktopIdentityEvidenceSource = packet.DesktopAppRuntimeIdentity.EvidenceSource;
        DesktopIdentityPackageFamilyName = packet.DesktopAppRuntimeIdentity.PackageFamilyName;
        DesktopIdentityPackageFullName = packet.DesktopAppRuntimeIdentity.PackageFullName;
        DesktopIdentityProcessName = packet.DesktopAppRuntimeIdentity.ProcessName;
        DesktopIdentityProcessPath = packet.DesktopAppRuntimeIdentity.ProcessPath;
        // Callers that need their own status text must set it after this call.
        StatusMessage = packet.Summary;

        // Clearing first makes the list hold exactly the packet's items; a packet with no items
        // leaves it empty.
        Items.Clear();
        // Items are added one at a time in packet order, each raising its own CollectionChanged
        // event after the reset from Clear.
        foreach (LocalGgufSmokeTestEvidenceItem item in packet.Items)
        {
            Items.Add(item);
        }

        // Same clear-then-refill rule as Items; with no findings in the packet, the list ends
        // empty.
        Findings.Clear();
        foreach (string finding in packet.Findings)
        {
            Findings.Add(finding);
        }
    }
}
