/*
 * Holds the bindable state for a local UI/UX dogfood workflow: a prompt queue, model run progress
 * and counters, fix items, coverage checks, and the paths and SHA-256 values of exported
 * artifacts. Ten injected services are stored once in the constructor, and every command is an
 * AsyncRelayCommand around an async handler. Four of those commands also take a can-execute
 * predicate. Most string properties raise change notification through SetProperty, and every
 * string starts as a placeholder sentence or empty. Setting the search text rebuilds the filtered
 * queue.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed partial class UxSmokeTestViewModel : ViewModelBase
{
    /// <summary>
    /// Seeds the promptBundleNextAction field, so this is the next-step hint shown before any
    /// bundle has been generated.
    /// </summary>
    private const string InitialPromptBundleNextAction = "Generate the rerunnable 1000-prompt AI queue, then prepare local chat or run the full local model prompt queue.";
    /// <summary>
    /// Also the starting value of fullModelPromptRunLimit, so a new view model targets up to 1000
    /// prompts until the limit is changed.
    /// </summary>
    private const int FullModelPromptRunLimitMaximum = 1000;
    private const int FullModelCheckpointPromptInterval = 10;
    /// <summary>
    /// Starting value of fullModelPromptTimeoutSeconds; a new instance therefore waits up to 60
    /// seconds per prompt until the setting is changed.
    /// </summary>
    private const int DefaultFullModelDogfoodPromptTimeoutSeconds = 60;
    private const int DogfoodChatGatePreflightParallelism = 16;

    /// <summary>
    /// Service dependencies are assigned once in the constructor and never reassigned, so each
    /// stays the instance that was injected.
    /// </summary>
    private readonly IUiShellCatalogService shellCatalogService;
    private readonly ILocalUiDogfoodPromptBundleService promptBundleService;
    private readonly ILocalUiDogfoodGoalCoverageService goalCoverageService;
    private readonly ILocalChatSessionService chatSessionService;
    private readonly ILocalModelProviderSdk providerSdk;
    private readonly ILocalModelIntakeService modelIntakeService;
    private readonly ISolveliaMemoryPackageService memoryPackageService;
    private readonly IDesktopAppInstanceContext appInstanceContext;
    private readonly IDesktopAppRuntimeIdentityEvidenceService desktopIdentityEvidenceService;
    private readonly IUtcClock clock;
    /// <summary>
    /// Nullable and given no initializer, so it holds no cancellation source until one is assigned.
    /// </summary>
    private CancellationTokenSource? activeFullModelDogfoodCancellation;
    private LocalUiDogfoodPromptQueueItem? selectedPrompt;
    /// <summary>
    /// Both bundle snapshots start as empty instances rather than null, so reading them before any
    /// generation or run does not need a null check.
    /// </summary>
    private LocalUiDogfoodPromptBundleSnapshot latestPromptBundle = new();
    private LocalUiDogfoodPromptBundleRunResult latestPromptBundleRunResult = new();
    /// <summary>
    /// The run flags start false, so a new instance reports no run in progress and no cancel
    /// pending.
    /// </summary>
    private bool isFullModelDogfoodRunning;
    private bool fullModelDogfoodCancellationRequested;
    /// <summary>
    /// Display fields start as readable placeholder sentences rather than empty text, so a bound
    /// view shows guidance before any data loads.
    /// </summary>
    private string generatedUtc = "Not loaded";
    private string summary = "Run Refresh to load the shell route matrix.";
    private string promptBundleStatus = "Prompt bundle not generated.";
    private string promptBundleNextAction = InitialPromptBundleNextAction;
    private string previewBoundarySummary = "Preview reports are not full local model dogfood evidence. Use the full 1000-prompt model run or a validated model-run import for Codex handoff.";
    /// <summary>
    /// The sample feedback contains a literal {date} token. The string has no $ prefix, so the
    /// braces are kept as written and are not interpolated here.
    /// </summary>
    private string ownerFeedbackText = "change settings to dark mode; add clarity and issues to report-{date}.txt";
    private string ownerFeedbackIntakeSummary = "Paste owner feedback or screenshot notes to create a rerunnable dogfood prompt seed.";
    private string ownerFeedbackRouteKey = "Not classified";
    private string ownerFeedbackReportFileName = "No owner-feedback report yet.";
    private string ownerFeedbackPromptText = "No owner-feedback prompt has been generated yet.";
    private string promptBundleId = "Not generated";
    private string promptBundleReportFileName = "No report file selected.";
    private string promptBundleExportPath = "No prompt bundle exported.";
    /// <summary>
    /// Hash fields start as empty strings, while their matching path fields start as placeholder
    /// sentences.
    /// </summary>
    private string promptBundleExportSha256 = string.Empty;
    private string promptBundleRunId = "Not run";
    private string promptBundleRunReportPath = "No prompt run report yet.";
    private string promptBundleRunReportSha256 = string.Empty;
    private string promptBundleRunResultJsonPath = "No prompt run result JSON yet.";
    private string promptBundleRunResultJsonSha256 = string.Empty;
    private string promptBundleRunKind = "No dogfood run yet.";
    private string promptBundleFixHandoffPath = "No dogfood fix handoff yet.";
    private string promptBundleFixHandoffSha256 = string.Empty;
    private string promptBundleCodexIntakePacketPath = "No Codex intake packet yet.";
    private string promptBundleCodexIntakePacketSha256 = string.Empty;
    private string promptBundleCodexHandoffChecklist = "Run or import dogfood results to create a Codex handoff checklist.";
    private string promptBundleImportReportPath = "Run or paste returned report path.";
    private string promptBundleRunSummary = "Prompt bundle has not been run.";
    private string promptFixQueueSummary = "Run the full bundle to create fix items.";
    private string promptBundleFixIntakeSummary = "Run or import dogfood results to create a fix intake summary.";
    private string promptBundleResultIntakeSummary = "Run or import dogfood results to check returned-result intake.";
    private string promptBundleCodexReadinessStatus = "Codex readiness has not been checked.";
    private string promptBundleCodexReadinessDetail = "Run or import dogfood results before handing artifacts back to Codex.";
    private string promptBundleProviderRuntimeRepairDiagnosis = "Provider/runtime diagnosis has not run.";
    private string promptBundleModelScoringCalibrationStatus = "Model scoring calibration has not run.";
    private string promptBundleDogfoodModelSuitabilityStatus = "Dogfood model suitability probe has not run.";
    private string promptBundleCodexRepairPrompt = "Run or import dogfood results to create a Codex repair prompt.";
    private string promptBundleCodexIntakePacket = "Run or import dogfood results to create a Codex intake packet.";
    private string promptQueueSearchText = string.Empty;
    private string promptQueueSearchSummary = "Generate prompts to search the queue.";
    private string promptBundleReadinessSummary = "Generate the 1000-prompt queue to run full-suite readiness checks.";
    private string promptBundleCoverageSummary = "Generate the 1000-prompt queue to review route and experience coverage.";
    private string goalCoverageSummary = "Generate the dogfood bundle to review UI/UX goal coverage evidence.";
    private string installedAppUiDogfoodEvidenceSummary = "Packaged installed-app UI dogfood evidence has not been checked yet.";

    /// <summary>
    /// State for preparing one selected prompt through the local chat gate; the outcome and both
    /// hashes stay at these defaults until a prompt is prepared.
    /// </summary>
    private string selectedPromptTurnStatus = "Select a prompt, then prepare it through the local chat gate.";
    private string selectedPromptTurnOutcome = "Not prepared";
    private string selectedPromptTurnPromptSha256 = string.Empty;
    private string selectedPromptTurnSchemaSha256 = string.Empty;
    private string promptBundleChatGateSummary = "Full bundle has not been prepared through the local chat gate.";
    private string promptBundleFullModelRunStatus = "Full model dogfood run has not started.";
    private string promptBundleCheckpointStatus = "No full-model dogfood checkpoint has been written.";
    private string promptBundleCheckpointPath = "No full-model dogfood checkpoint yet.";
    private string promptBundleCheckpointSha256 = string.Empty;
    /// <summary>
    /// Mode text that contrasts the fixed 1000-prompt full suite with a run bounded by the prompt
    /// limit.
    /// </summary>
    private string fullModelPromptRunModeSummary = "Full suite mode: Run Full 1000 Prompt Suite sets the target to all 1000 prompts. Run prompt limit with model uses the prompt limit for bounded local-model checks.";
    /// <summary>
    /// The current prompt id and route start empty, while the status starts as a sentence saying no
    /// prompt is active.
    /// </summary>
    private string fullModelCurrentPromptStatus = "No full-model dogfood prompt is active.";
    private string fullModelCurrentPromptId = string.Empty;
    private string fullModelCurrentRoute = string.Empty;

    /// <summary>
    /// Pass, fail and fix counters start at zero, like all the other int fields except the start
    /// position, the run limit and the timeout.
    /// </summary>
    private int promptCount;
    private int functionalityPassedCount;
    private int clarityPassedCount;
    private int easyToFindPassedCount;
    private int easyToUnderstandPassedCount;
    private int easyToDoPassedCount;
    private int failedPromptCount;
    private int promptFixItemCount;
    private int functionalityFixItemCount;
    private int clarityFixItemCount;
    private int easyToFindFixItemCount;
    private int easyToUnderstandFixItemCount;
    private int easyToDoFixItemCount;
    private int chatGatePreparedPromptCount;
    private int chatGateReadyPromptCount;
    private int chatGateApprovalRequiredPromptCount;
    private int chatGateBlockedPromptCount;
    /// <summary>
    /// Starts at 1 rather than 0, unlike the other run counters.
    /// </summary>
    private int fullModelPromptStartPosition = 1;
    private int fullModelPromptRunLimit = FullModelPromptRunLimitMaximum;
    private int fullModelPromptTimeoutSeconds = DefaultFullModelDogfoodPromptTimeoutSeconds;
    private int fullModelPromptRunTargetCount;
    private int fullModelPromptRunRemainingCount;
    /// <summary>
    /// Kept as a double so the progress can hold fractional percentages, for example 1 of 3 prompts
    /// giving about 33.3.
    /// </summary>
    private double fullModelPromptRunProgressPercent;
    private int fullModelStartedPromptCount;
    private int fullModelStreamingReadyPromptCount;
    private int fullModelCompletedPromptCount;
    private int fullModelStructuredValidPromptCount;
    private int fullModelFailedPromptCount;

    /// <summary>
    /// Each collection is get-only and created once, so a bound view keeps one instance. Updates
    /// must change its contents in place, because a replaced instance could not be assigned.
    /// </summary>
    [Display(Name = "Routes")]
    public ObservableCollection<UiShellRoute> Routes { get; } = [];

    [Display(Name = "Prompt Queue")]
    public ObservableCollection<LocalUiDogfoodPromptQueueItem> PromptQueue { get; } = [];

    /// <summary>
    /// Rebuilt by RefreshFilteredPromptQueue whenever PromptQueueSearchText changes value.
    /// </summary>
    [Display(Name = "Filtered Prompt Queue")]
    public ObservableCollection<LocalUiDogfoodPromptQueueItem> FilteredPromptQueue { get; } = [];

    [Display(Name = "Prompt Run Results")]
    public ObservableCollection<LocalUiDogfoodPromptRunItemResult> PromptRunResults { get; } = [];

    [Display(Name = "Prompt Fix Queue")]
    public ObservableCollection<LocalUiDogfoodFixQueueItem> PromptFixQueue { get; } = [];

    [Display(Name = "Result Intake Checks")]
    public ObservableCollection<LocalUiDogfoodPromptReadinessItem> ResultIntakeChecks { get; } = [];

    [Display(Name = "Route Scorecards")]
    public ObservableCollection<LocalUiDogfoodRunRouteScorecardItem> RouteScorecards { get; } = [];

    [Display(Name = "Lane Scorecards")]
    public ObservableCollection<LocalUiDogfoodRunLaneScorecardItem> LaneScorecards { get; } = [];

    /// <summary>
    /// Plain string lists for per-turn findings, chat gate lines and full-model result lines.
    /// </summary>
    [Display(Name = "Selected Prompt Turn Findings")]
    public ObservableCollection<string> SelectedPromptTurnFindings { get; } = [];

    [Display(Name = "Prompt Chat Gate Results")]
    public ObservableCollection<string> PromptChatGateResults { get; } = [];

    [Display(Name = "Prompt Full Model Results")]
    public ObservableCollection<string> PromptFullModelResults { get; } = [];

    [Display(Name = "Prompt Readiness Checks")]
    public ObservableCollection<LocalUiDogfoodPromptReadinessItem> PromptReadinessChecks { get; } = [];

    [Display(Name = "Prompt Route Coverage")]
    public ObservableCollection<LocalUiDogfoodPromptCoverageItem> PromptRouteCoverage { get; } = [];

    [Display(Name = "Prompt Experience Coverage")]
    public ObservableCollection<LocalUiDogfoodPromptCoverageItem> PromptExperienceCoverage { get; } = [];

    [Display(Name = "Goal Coverage Items")]
    public ObservableCollection<LocalUiDogfoodGoalCoverageItem> GoalCoverageItems { get; } = [];

    /// <summary>
    /// The constructor needs every dependency up front. It stores them, builds all commands, and
    /// then runs the goal coverage refresh synchronously.
    /// </summary>
    public UxSmokeTestViewModel(
        IUiShellCatalogService shellCatalogService,
        ILocalUiDogfoodPromptBundleService promptBundleService,
        ILocalUiDogfoodGoalCoverageService goalCoverageService,
        ILocalChatSessionService chatSessionService,
        ILocalModelProviderSdk providerSdk,
        ILocalModelIntakeService modelIntakeService,
        ISolveliaMemoryPackageService memoryPackageService,
        IDesktopAppInstanceContext appInstanceContext,
        IDesktopAppRuntimeIdentityEvidenceService desktopIdentityEvidenceService,
        IUtcClock clock)
    {
        this.shellCatalogService = shellCatalogService;
        this.promptBundleService = promptBundleService;
        this.goalCoverageService = goalCoverageService;
        this.chatSessionService = chatSessionService;
        this.providerSdk = providerSdk;
        this.modelIntakeService = modelIntakeService;
        this.memoryPackageService = memoryPackageService;
        this.appInstanceContext = appInstanceContext;
        this.desktopIdentityEvidenceService = desktopIdentityEvidenceService;
        this.clock = clock;
        // Each command wraps its handler, so execution goes through AsyncRelayCommand and the
        // handler's task is awaited rather than fired and forgotten.
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        GenerateFullPromptBundleCommand = new AsyncRelayCommand(GenerateFullPromptBundleAsync);
        BuildOwnerFeedbackPromptBundleCommand = new AsyncRelayCommand(BuildOwnerFeedbackPromptBundleAsync);
        GenerateFailedPromptRerunBundleCommand = new AsyncRelayCommand(GenerateFailedPromptRerunBundleAsync);
        ExportPromptBundleCommand = new AsyncRelayCommand(ExportPromptBundleAsync);
        RunPromptBundleCommand = new AsyncRelayCommand(RunPromptBundleAsync);
        ImportReturnedPromptReportCommand = new AsyncRelayCommand(ImportReturnedPromptReportAsync);
        PrepareSelectedPromptTurnCommand = new AsyncRelayCommand(PrepareSelectedPromptTurnAsync);
        PrepareFullPromptBundleChatGateCommand = new AsyncRelayCommand(PrepareFullPromptBundleChatGateAsync);
        // With a predicate, the toolkit checks it when CanExecute is queried. A state change only
        // re-enables or disables the button once NotifyCanExecuteChanged is raised for that
        // command.
        RunFullDogfoodSuiteCommand = new AsyncRelayCommand(RunFullDogfoodSuiteAsync, () => CanRunFullDogfoodSuite);
        RunPromptBundleThroughFullModelCommand = new AsyncRelayCommand(RunPromptBundleThroughFullModelAsync, () => CanRunPromptBundleThroughFullModel);
        // Resume is gated on CanRunFullModelDogfood, not on the predicate used by the full-model
        // bundle run above.
        ResumePromptBundleFromCheckpointCommand = new AsyncRelayCommand(ResumePromptBundleFromCheckpointAsync, () => CanRunFullModelDogfood);
        // Cancel has its own predicate, so it can be enabled while the run commands are disabled.
        CancelFullModelDogfoodCommand = new AsyncRelayCommand(CancelFullModelDogfoodAsync, () => CanCancelFullModelDogfood);
        // Called last, after every service field and command is assigned, so the refresh can
        // already use any of them.
        RefreshGoalCoverageChecklist();
    }

    /// <summary>
    /// Command properties are get-only and set once in the constructor, so bindings never see a
    /// replaced command.
    /// </summary>
    [Display(Name = "Refresh Command")]
    public IAsyncRelayCommand RefreshCommand { get; }
    [Display(Name = "Generate Full Prompt Bundle Command")]
    public IAsyncRelayCommand GenerateFullPromptBundleCommand { get; }
    [Display(Name = "Build Owner Feedback Prompt Bundle Command")]
    public IAsyncRelayCommand BuildOwnerFeedbackPromptBundleCommand { get; }
    [Display(Name = "Generate Failed Prompt Rerun Bundle Command")]
    public IAsyncRelayCommand GenerateFailedPromptRerunBundleCommand { get; }
    [Display(Name = "Export Prompt Bundle Command")]
    public IAsyncRelayCommand ExportPromptBundleCommand { get; }
    [Display(Name = "Run Prompt Bundle Command")]
    public IAsyncRelayCommand RunPromptBundleCommand { get; }
    [Display(Name = "Import Returned Prompt Report Command")]
    public IAsyncRelayCommand ImportReturnedPromptReportCommand { get; }
    [Display(Name = "Prepare Selected Prompt Turn Command")]
    public IAsyncRelayCommand PrepareSelectedPromptTurnCommand { get; }
    [Display(Name = "Prepare Full Prompt Bundle Chat Gate Command")]
    public IAsyncRelayCommand PrepareFullPromptBundleChatGateCommand { get; }
    [Display(Name = "Run Full Dogfood Suite Command")]
    public IAsyncRelayCommand RunFullDogfoodSuiteCommand { get; }
    [Display(Name = "Run Prompt Bundle Through Full Model Command")]
    public IAsyncRelayCommand RunPromptBundleThroughFullModelCommand { get; }
    [Display(Name = "Resume Prompt Bundle From Checkpoint Command")]
    public IAsyncRelayCommand ResumePromptBundleFromCheckpointCommand { get; }
    [Display(Name = "Cancel Full Model Dogfood Command")]
    public IAsyncRelayCommand CancelFullModelDogfoodCommand { get; }
    /// <summary>
    /// A plain auto-property, unlike the SetProperty-backed properties around it, so assigning it
    /// raises no PropertyChanged on its own.
    /// </summary>
    [Display(Name = "Installed App Ui Dogfood Evidence Passed")]
    public bool InstalledAppUiDogfoodEvidencePassed { get; private set; }
    /// <summary>
    /// Private setter: only this class updates the evidence summary, and SetProperty notifies the
    /// view only when the value differs.
    /// </summary>
    [Display(Name = "Installed App Ui Dogfood Evidence Summary")]
    public string InstalledAppUiDogfoodEvidenceSummary { get => installedAppUiDogfoodEvidenceSummary; private set => SetProperty(ref installedAppUiDogfoodEvidenceSummary, value); }

    /// <summary>
    /// The public setter lets the view bind the search box two-way.
    /// </summary>
    [Display(Name = "Prompt Queue Search Text")]
    public string PromptQueueSearchText
    {
        get => promptQueueSearchText;
        set
        {
            // SetProperty returns false when the new text equals the current text. Typing "chat"
            // and then setting "chat" again refilters once, not twice.
            if (SetProperty(ref promptQueueSearchText, value))
            {
                RefreshFilteredPromptQueue();
            }
        }
    }
    /// <summary>
    /// Like the other read-only status properties, it is updated privately and raises change
    /// notification through SetProperty.
    /// </summary>
    [Display(Name = "Prompt Queue Search Summary")]
    public string PromptQueueSearchSummary { get => promptQueueSearchSummary; private set => SetProperty(ref promptQueueSearchSummary, value); }
    /// <summary>
    /// Readiness and coverage summaries start with text asking the user to generate the 1000-prompt
    /// queue, since they have no data before that.
    /// </summary>
    [Display(Name = "Prompt Bundle Readiness Summary")]
    public string PromptBundleReadinessSummary { get => promptBundleReadinessSummary; private set => SetProperty(ref promptBundleReadinessSummary, value); }
    [Display(Name = "Prompt Bundle Coverage Summary")]
    public string PromptBundleCoverageSummary { get => promptBundleCoverageSummary; private set => SetProperty(ref promptBundleCoverageSummary, value); }
    /// <summary>
    /// Goal coverage summary, with a private setter so only this class updates it.
    /// </summary>
    [Display(Name = "Goal Coverage Summary")]
    public string GoalCoverageSummary { get => goalCoverageSummary; private set => SetProperty(ref goalCoverageSummary, value); }

    /// <summary>
    /// A public setter lets the view push the user's selection in. It is nullable because nothing
    /// is selected at first.
    /// </summary>
    [Display(Name = "Selected Prompt")]
    public LocalUiDogfoodPromptQueueItem? SelectedPrompt { get => selectedPrompt; set => SetProperty(ref selectedPrompt, value); }
    [Display(Name = "Generated Utc")]
    public string GeneratedUtc { get => generatedUtc; private set => SetProperty(ref generatedUtc, value); }
    [Display(Name = "Summary")]
    public string Summary { get => summary; private set => SetProperty(ref summary, value); }
    [Display(Name = "Prompt Bundle Status")]
    public string PromptBundleStatus { get => promptBundleStatus; private set => SetProperty(ref promptBundleStatus, value); }
    [Display(Name = "Prompt Bundle Next Action")]
    public string PromptBundleNextAction { get => promptBundleNextAction; private set => SetProperty(ref promptBundleNextAction, value); }
    [Display(Name = "Preview Boundary Summary")]
    public string PreviewBoundarySummary { get => previewBoundarySummary; private set => SetProperty(ref previewBoundarySummary, value); }
    /// <summary>
    /// Editable from the view, unlike the derived owner-feedback outputs below, which have private
    /// setters.
    /// </summary>
    [Display(Name = "Owner Feedback Text")]
    public string OwnerFeedbackText { get => ownerFeedbackText; set => SetProperty(ref ownerFeedbackText, value); }
    /// <summary>
    /// The intake summary, route key, report file name and prompt text all start as placeholders
    /// until feedback is processed.
    /// </summary>
    [Display(Name = "Owner Feedback Intake Summary")]
    public string OwnerFeedbackIntakeSummary { get => ownerFeedbackIntakeSummary; private set => SetProperty(ref ownerFeedbackIntakeSummary, value); }
    [Display(Name = "Owner Feedback Route Key")]
    public string OwnerFeedbackRouteKey { get => ownerFeedbackRouteKey; private set => SetProperty(ref ownerFeedbackRouteKey, value); }
    [Display(Name = "Owner Feedback Report File Name")]
    public string OwnerFeedbackReportFileName { get => ownerFeedbackReportFileName; private set => SetProperty(ref ownerFeedbackReportFileName, value); }
    [Display(Name = "Owner Feedback Prompt Text")]
    public string OwnerFeedbackPromptText { get => ownerFeedbackPromptText; private set => SetProperty(ref ownerFeedbackPromptText, value); }
    /// <summary>
    /// The bundle identity and artifact properties below are read-only from outside, and each path
    /// has a hash property beside it.
    /// </summary>
    [Display(Name = "Prompt Bundle Id")]
    public string PromptBundleId { get => promptBundleId; private set => SetProperty(ref promptBundleId, value); }
    [Display(Name = "Prompt Bundle Report File Name")]
    public string PromptBundleReportFileName { get => promptBundleReportFileName; private set => SetProperty(ref promptBundleReportFileName, value); }
    [Display(Name = "Prompt Bundle Export Path")]
    public string PromptBundleExportPath { get => promptBundleExportPath; private set => SetProperty(ref promptBundleExportPath, value); }
    [Display(Name = "Prompt Bundle Export Sha256")]
    public string PromptBundleExportSha256 { get => promptBundleExportSha256; private set => SetProperty(ref promptBundleExportSha256, value); }
    /// <summary>
    /// The run id starts as "Not run" until a run result replaces it.
    /// </summary>
    [Display(Name = "Prompt Bundle Run Id")]
    public string PromptBundleRunId { get => promptBundleRunId; private set => SetProperty(ref promptBundleRunId, value); }
    [Display(Name = "Prompt Bundle Run Report Path")]
    public string PromptBundleRunReportPath { get => promptBundleRunReportPath; private set => SetProperty(ref promptBundleRunReportPath, value); }
    [Display(Name = "Prompt Bundle Run Report Sha256")]
    public string PromptBundleRunReportSha256 { get => promptBundleRunReportSha256; private set => SetProperty(ref promptBundleRunReportSha256, value); }
    [Display(Name = "Prompt Bundle Run Result Json Path")]
    public string PromptBundleRunResultJsonPath { get => promptBundleRunResultJsonPath; private set => SetProperty(ref promptBundleRunResultJsonPath, value); }
    [Display(Name = "Prompt Bundle Run Result Json Sha256")]
    public string PromptBundleRunResultJsonSha256 { get => promptBundleRunResultJsonSha256; private set => SetProperty(ref promptBundleRunResultJsonSha256, value); }
    /// <summary>
    /// The run kind starts as a sentence saying no dogfood run has happened yet.
    /// </summary>
    [Display(Name = "Prompt Bundle Run Kind")]
    public string PromptBundleRunKind { get => promptBundleRunKind; private set => SetProperty(ref promptBundleRunKind, value); }
    /// <summary>
    /// The fix handoff path and its hash start as a placeholder sentence and an empty string.
    /// </summary>
    [Display(Name = "Prompt Bundle Fix Handoff Path")]
    public string PromptBundleFixHandoffPath { get => promptBundleFixHandoffPath; private set => SetProperty(ref promptBundleFixHandoffPath, value); }
    [Display(Name = "Prompt Bundle Fix Handoff Sha256")]
    public string PromptBundleFixHandoffSha256 { get => promptBundleFixHandoffSha256; private set => SetProperty(ref promptBundleFixHandoffSha256, value); }
    /// <summary>
    /// The Codex intake packet path starts as a placeholder sentence, and its hash field starts
    /// empty.
    /// </summary>
    [Display(Name = "Prompt Bundle Codex Intake Packet Path")]
    public string PromptBundleCodexIntakePacketPath { get => promptBundleCodexIntakePacketPath; private set => SetProperty(ref promptBundleCodexIntakePacketPath, value); }
}
