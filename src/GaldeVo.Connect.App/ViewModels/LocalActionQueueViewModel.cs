/*
 * Backs the local action queue screen. It holds the plan JSON and the selected action id, passes
 * them to the queue, planner-record smoke, dispatch execution, desktop preview and self-check
 * services, and copies each result into bindable properties and observable collections. Every
 * long-running method follows one pattern: BeginAgentActivity raises AgentWorking and clears the
 * activity log, each step adds a timestamped event at the top, and FinishAgentActivity or
 * BlockAgentActivity lowers AgentWorking again. Dispatch and self-check runs capture a desktop
 * preview first and give the preview the same timestamp as their evidence. RunSelfDogfoodAsync
 * stores the latest feedback, the operator verdict buttons annotate it, and
 * ExportSelfDogfoodReportAsync refuses to run until that feedback exists.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.App.Services;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

/// <summary>
/// All screen state lives in this one instance. The awaits resume on the captured context, so
/// setters and collection changes run where the awaiting method started. The services only produce
/// results; this class decides what text the operator sees for each outcome.
/// </summary>
public sealed class LocalActionQueueViewModel : ViewModelBase
{
    /// <summary>
    /// The services and the clock are injected once and never replaced. Every timestamp shown or
    /// sent to a service comes from clock, which keeps the displayed times consistent with the
    /// evidence.
    /// </summary>
    private readonly ILocalActionQueueService queueService;
    private readonly ILocalCommandPlannerRecordSmokeService plannerRecordSmokeService;
    private readonly ILocalCommandDispatchExecutionSmokeService dispatchExecutionSmokeService;
    private readonly IDesktopObservationPreviewService desktopObservationPreviewService;
    private readonly ISelfDogfoodFeedbackService selfDogfoodFeedbackService;
    private readonly IUtcClock clock;
    /// <summary>
    /// Fixed in the constructor from the process command line and readonly afterwards, so a window
    /// never changes between parent and child mode while it is open.
    /// </summary>
    private readonly bool selfDogfoodChildInstance;

    /// <summary>
    /// Null until CaptureDesktopPreviewAsync sets a captured image. ResetAgentActivity sets it back
    /// to null so an old preview is not shown beside a new plan.
    /// </summary>
    private Microsoft.UI.Xaml.Media.ImageSource? desktopObservationPreviewImageSource;
    private bool valid;
    private bool plannerRecordSmokeAccepted;
    private bool dispatchExecutionAccepted;
    private bool agentWorking;
    private bool selfDogfoodAccepted;
    /// <summary>
    /// Both process ids stay 0 until ApplySelfDogfood copies them from a feedback result.
    /// </summary>
    private int selfDogfoodParentProcessId;
    private int selfDogfoodChildProcessId;
    private int dispatchExecutionVisibleWindowCount;
    private string planJson = string.Empty;
    /// <summary>
    /// The default matches the id that LoadSample selects again, so the first screen and a Reset
    /// show the same selection.
    /// </summary>
    private string requestedActionId = "type-001";
    /// <summary>
    /// These starting texts are what the screen shows before any action runs. ResetAgentActivity
    /// restores the agent and preview texts to these same strings, so a change in one place needs
    /// the matching change in the other.
    /// </summary>
    private string validationSummary = "Paste a proposed action plan or load a sample, then choose Validate. Nothing can run until owner approval is recorded.";
    private string plannerRecordSmokeSummary = "Build planner-record smoke evidence after a command execution grant is approved for the selected action.";
    private string dispatchExecutionSummary = "Run bounded command dispatch only after the requested action has an active owner-approved command grant.";
    private string agentActivityStatus = "Idle";
    private string agentReasoningSummary = "No agent work is running. When command dispatch starts, this panel shows a plain-language summary of the checks and observations.";
    private string desktopObservationPreviewSummary = "No desktop image preview has been captured.";
    private string desktopObservationPreviewGeneratedUtc = "Not captured";
    private string desktopObservationPreviewPath = "No app-local desktop preview file has been created.";
    private string selfDogfoodStatus = "Not run";
    private string selfDogfoodSummary = "Run Self-Check to open a second GaldeVo Connect instance and collect feedback about what was clear or confusing.";
    private string selfDogfoodNextAction = "Run Self-Check to get the next recommended improvement.";
    private string selfDogfoodHandshakeStatus = "Not confirmed";
    private string selfDogfoodFeedbackPath = "No self-dogfood feedback receipt has been created.";
    private string selfDogfoodChildWindowTitle = string.Empty;
    private string selfDogfoodOverallVerdict = "Not scored";
    private string selfDogfoodReportStatus = "Not exported";
    private string selfDogfoodReportPath = "No self-check report has been exported.";
    private string selfDogfoodImageReviewPath = "No self-check images have been exported.";
    private string selfDogfoodFixDisposition = "No operator decision recorded.";
    private string selfDogfoodImageReviewVerdict = "No human image review verdict recorded.";
    private string selfDogfoodHumanReviewFeedback = "No human review feedback recorded.";
    /// <summary>
    /// Holds the most recent self-check result. ExportSelfDogfoodReportAsync requires it to have a
    /// non-blank FeedbackId, and ApplySelfDogfood compares ids against it to decide whether the
    /// report status starts over.
    /// </summary>
    private SelfDogfoodFeedback latestSelfDogfoodFeedback = new();
    /// <summary>
    /// Filled from the services in the constructor and again by LoadSample and the export methods,
    /// so the screen shows where evidence is written even before anything is exported.
    /// </summary>
    private string plannerRecordSmokeEvidenceDirectory = string.Empty;
    private string dispatchExecutionEvidenceDirectory = string.Empty;
    private string latestPlannerRecordSmokeExportPath = "No planner-record smoke evidence has been exported.";
    /// <summary>
    /// The hash stays empty until an export result supplies one. It is overwritten on every export,
    /// whether the packet was accepted or blocked.
    /// </summary>
    private string latestPlannerRecordSmokeExportSha256 = string.Empty;
    private string latestPlannerRecordSmokeExportState = "Not exported";
    private string plannerRecordSmokeExportTarget = "No planner-record smoke export target has been created.";
    private string latestDispatchExecutionExportPath = "No command dispatch execution evidence has been exported.";
    private string latestDispatchExecutionExportSha256 = string.Empty;
    private string latestDispatchExecutionExportState = "Not exported";
    private string dispatchExecutionExportTarget = "No command dispatch execution export target has been created.";
    private string generatedUtc = "Not validated";

    /// <summary>
    /// The constructor wires the services, works out child mode, creates every command and then
    /// loads the descriptor and the sample plan. The order of these steps matters: see the comments
    /// below.
    /// </summary>
    public LocalActionQueueViewModel(
        ILocalActionQueueService queueService,
        ILocalCommandPlannerRecordSmokeService plannerRecordSmokeService,
        ILocalCommandDispatchExecutionSmokeService dispatchExecutionSmokeService,
        IDesktopObservationPreviewService desktopObservationPreviewService,
        ISelfDogfoodFeedbackService selfDogfoodFeedbackService,
        IUtcClock clock)
    {
        this.queueService = queueService;
        this.plannerRecordSmokeService = plannerRecordSmokeService;
        this.dispatchExecutionSmokeService = dispatchExecutionSmokeService;
        this.desktopObservationPreviewService = desktopObservationPreviewService;
        this.selfDogfoodFeedbackService = selfDogfoodFeedbackService;
        this.clock = clock;
        // The check runs once against the full process argument list. The result feeds
        // CanRunSelfDogfood and the child-mode texts for the whole life of the window.
        selfDogfoodChildInstance = selfDogfoodFeedbackService.IsSelfDogfoodChildStartup(Environment.GetCommandLineArgs());
        plannerRecordSmokeEvidenceDirectory = plannerRecordSmokeService.GetEvidenceDirectory();
        dispatchExecutionEvidenceDirectory = dispatchExecutionSmokeService.GetEvidenceDirectory();
        // The commands are created before LoadDescriptor and LoadSample run. The AgentWorking
        // setter calls RunSelfDogfoodCommand.NotifyCanExecuteChanged, so that command must exist
        // before anything can change AgentWorking.
        ValidateCommand = new RelayCommand(Validate);
        BuildPlannerRecordSmokeCommand = new AsyncRelayCommand(BuildPlannerRecordSmokeAsync);
        ExportPlannerRecordSmokeCommand = new AsyncRelayCommand(ExportPlannerRecordSmokeAsync);
        RunDispatchExecutionCommand = new AsyncRelayCommand(RunDispatchExecutionAsync);
        ExportDispatchExecutionCommand = new AsyncRelayCommand(ExportDispatchExecutionAsync);
        // Only this command has a can-execute condition. It reads CanRunSelfDogfood, so the button
        // is disabled in a child instance and while any agent activity is running.
        RunSelfDogfoodCommand = new AsyncRelayCommand(
            RunSelfDogfoodAsync,
            () => CanRunSelfDogfood);
        ExportSelfDogfoodReportCommand = new AsyncRelayCommand(ExportSelfDogfoodReportAsync);
        MarkSelfDogfoodFixesDoneCommand = new RelayCommand(MarkSelfDogfoodFixesDone);
        CarryForwardSelfDogfoodFixesCommand = new RelayCommand(CarryForwardSelfDogfoodFixes);
        MarkSelfDogfoodImagesReviewableCommand = new RelayCommand(MarkSelfDogfoodImagesReviewable);
        MarkSelfDogfoodImagesNeedWorkCommand = new RelayCommand(MarkSelfDogfoodImagesNeedWork);
        MarkSelfDogfoodHumanReviewClearCommand = new RelayCommand(MarkSelfDogfoodHumanReviewClear);
        MarkSelfDogfoodHumanReviewNeedsChangesCommand = new RelayCommand(MarkSelfDogfoodHumanReviewNeedsChanges);
        LoadListWindowsSampleCommand = new RelayCommand(LoadListWindowsSample);
        ResetSampleCommand = new RelayCommand(LoadSample);
        // LoadSample runs after LoadDescriptor. It sets the plan text, the requested id and every
        // status back to their starting values, so the window opens in the same state a Reset
        // produces.
        LoadDescriptor();
        LoadSample();
        // Child mode is applied last because LoadSample calls ResetAgentActivity, which would
        // overwrite AgentActivityStatus and clear the child-mode activity event if it ran
        // afterwards.
        ApplySelfDogfoodChildModeIfNeeded();
    }

    /// <summary>
    /// Descriptor is an auto-property with a private setter, so it raises no change notification by
    /// itself. LoadDescriptor raises it by name after replacing it.
    /// </summary>
    [Display(Name = "Descriptor")]
    public LocalActionQueueDescriptor Descriptor { get; private set; } = new();

    /// <summary>
    /// Refilled by LoadDescriptor from the queue service. It is cleared first, so calling
    /// LoadDescriptor again does not duplicate entries.
    /// </summary>
    [Display(Name = "Allowed Actions")]
    public ObservableCollection<string> AllowedActions { get; } = new();

    [Display(Name = "Validation Messages")]
    public ObservableCollection<string> ValidationMessages { get; } = new();

    [Display(Name = "Planner Record Smoke Findings")]
    public ObservableCollection<string> PlannerRecordSmokeFindings { get; } = new();

    [Display(Name = "Command Dispatch Execution Findings")]
    public ObservableCollection<string> DispatchExecutionFindings { get; } = new();

    /// <summary>
    /// Events are inserted at index 0, so the newest message is always first. BeginAgentActivity
    /// and ResetAgentActivity empty the list; FinishAgentActivity and BlockAgentActivity keep it.
    /// </summary>
    [Display(Name = "Agent Activity Events")]
    public ObservableCollection<string> AgentActivityEvents { get; } = new();

    [Display(Name = "Desktop Observation Preview Findings")]
    public ObservableCollection<string> DesktopObservationPreviewFindings { get; } = new();

    /// <summary>
    /// Each self-dogfood collection below mirrors one list on the latest SelfDogfoodFeedback.
    /// ApplySelfDogfood clears and refills each one on every application, so they always show a
    /// single feedback result and never a mix of two.
    /// </summary>
    [Display(Name = "Self Dogfood Findings")]
    public ObservableCollection<string> SelfDogfoodFindings { get; } = new();

    [Display(Name = "Self Dogfood Recommendations")]
    public ObservableCollection<string> SelfDogfoodRecommendations { get; } = new();

    [Display(Name = "Self Dogfood Plain Language Scores")]
    public ObservableCollection<string> SelfDogfoodPlainLanguageScores { get; } = new();

    [Display(Name = "Self Dogfood Score Trend")]
    public ObservableCollection<string> SelfDogfoodScoreTrend { get; } = new();

    [Display(Name = "Self Dogfood Verdict History")]
    public ObservableCollection<string> SelfDogfoodVerdictHistory { get; } = new();

    [Display(Name = "Self Dogfood Specific Fixes")]
    public ObservableCollection<string> SelfDogfoodSpecificFixes { get; } = new();

    [Display(Name = "Self Dogfood Specific Fix Completion")]
    public ObservableCollection<string> SelfDogfoodSpecificFixCompletion { get; } = new();

    [Display(Name = "Self Dogfood Clearer And Easier")]
    public ObservableCollection<string> SelfDogfoodClearerAndEasier { get; } = new();

    [Display(Name = "Self Dogfood Good To Expand")]
    public ObservableCollection<string> SelfDogfoodGoodToExpand { get; } = new();

    [Display(Name = "Self Dogfood Confusing Or Needs Fix")]
    public ObservableCollection<string> SelfDogfoodConfusingOrNeedsFix { get; } = new();

    /// <summary>
    /// The synchronous commands wrap void methods. The async commands wrap the Task methods below,
    /// so an exception those methods rethrow surfaces through the command.
    /// </summary>
    [Display(Name = "Validate Command")]
    public IRelayCommand ValidateCommand { get; }

    [Display(Name = "Build Planner Record Smoke Command")]
    public IAsyncRelayCommand BuildPlannerRecordSmokeCommand { get; }

    [Display(Name = "Export Planner Record Smoke Command")]
    public IAsyncRelayCommand ExportPlannerRecordSmokeCommand { get; }

    [Display(Name = "Run Dispatch Execution Command")]
    public IAsyncRelayCommand RunDispatchExecutionCommand { get; }

    [Display(Name = "Export Dispatch Execution Command")]
    public IAsyncRelayCommand ExportDispatchExecutionCommand { get; }

    [Display(Name = "Run Self Dogfood Command")]
    public IAsyncRelayCommand RunSelfDogfoodCommand { get; }

    [Display(Name = "Export Self Dogfood Report Command")]
    public IAsyncRelayCommand ExportSelfDogfoodReportCommand { get; }

    [Display(Name = "Mark Self Dogfood Fixes Done Command")]
    public IRelayCommand MarkSelfDogfoodFixesDoneCommand { get; }

    [Display(Name = "Carry Forward Self Dogfood Fixes Command")]
    public IRelayCommand CarryForwardSelfDogfoodFixesCommand { get; }

    [Display(Name = "Mark Self Dogfood Images Reviewable Command")]
    public IRelayCommand MarkSelfDogfoodImagesReviewableCommand { get; }

    [Display(Name = "Mark Self Dogfood Images Need Work Command")]
    public IRelayCommand MarkSelfDogfoodImagesNeedWorkCommand { get; }

    [Display(Name = "Mark Self Dogfood Human Review Clear Command")]
    public IRelayCommand MarkSelfDogfoodHumanReviewClearCommand { get; }

    [Display(Name = "Mark Self Dogfood Human Review Needs Changes Command")]
    public IRelayCommand MarkSelfDogfoodHumanReviewNeedsChangesCommand { get; }

    [Display(Name = "Load List Windows Sample Command")]
    public IRelayCommand LoadListWindowsSampleCommand { get; }

    [Display(Name = "Reset Sample Command")]
    public IRelayCommand ResetSampleCommand { get; }

    /// <summary>
    /// This is the only editable input besides RequestedActionId. Editing it does not reset Valid
    /// or any accepted flag; those change only when Validate, a sample loader or a service result
    /// sets them.
    /// </summary>
    [Display(Name = "Plan JSON")]
    public string PlanJson
    {
        get => planJson;
        set => SetProperty(ref planJson, value);
    }

    /// <summary>
    /// Every service call sends this id together with PlanJson, so it must name an ActionId inside
    /// the current plan. The two sample loaders set matching pairs.
    /// </summary>
    [Display(Name = "Requested Action ID")]
    public string RequestedActionId
    {
        get => requestedActionId;
        set => SetProperty(ref requestedActionId, value);
    }

    /// <summary>
    /// Most status texts have private setters. Only the methods of this class write them, and each
    /// write raises a change notification when the value differs.
    /// </summary>
    [Display(Name = "Validation Summary")]
    public string ValidationSummary
    {
        get => validationSummary;
        private set => SetProperty(ref validationSummary, value);
    }

    [Display(Name = "Planner Record Smoke Summary")]
    public string PlannerRecordSmokeSummary
    {
        get => plannerRecordSmokeSummary;
        private set => SetProperty(ref plannerRecordSmokeSummary, value);
    }

    [Display(Name = "Command Dispatch Execution Summary")]
    public string DispatchExecutionSummary
    {
        get => dispatchExecutionSummary;
        private set => SetProperty(ref dispatchExecutionSummary, value);
    }

    [Display(Name = "Agent Activity Status")]
    public string AgentActivityStatus
    {
        get => agentActivityStatus;
        private set => SetProperty(ref agentActivityStatus, value);
    }

    [Display(Name = "Agent Reasoning Summary")]
    public string AgentReasoningSummary
    {
        get => agentReasoningSummary;
        private set => SetProperty(ref agentReasoningSummary, value);
    }

    [Display(Name = "Desktop Observation Preview Summary")]
    public string DesktopObservationPreviewSummary
    {
        get => desktopObservationPreviewSummary;
        private set => SetProperty(ref desktopObservationPreviewSummary, value);
    }

    [Display(Name = "Desktop Observation Preview Generated UTC")]
    public string DesktopObservationPreviewGeneratedUtc
    {
        get => desktopObservationPreviewGeneratedUtc;
        private set => SetProperty(ref desktopObservationPreviewGeneratedUtc, value);
    }

    [Display(Name = "Desktop Observation Preview Path")]
    public string DesktopObservationPreviewPath
    {
        get => desktopObservationPreviewPath;
        private set => SetProperty(ref desktopObservationPreviewPath, value);
    }

    /// <summary>
    /// The type belongs to the UI framework, so the preview service hands over an image source that
    /// can be bound directly.
    /// </summary>
    [Display(Name = "Desktop Observation Preview Image Source")]
    public Microsoft.UI.Xaml.Media.ImageSource? DesktopObservationPreviewImageSource
    {
        get => desktopObservationPreviewImageSource;
        private set => SetProperty(ref desktopObservationPreviewImageSource, value);
    }

    [Display(Name = "Self Dogfood Status")]
    public string SelfDogfoodStatus
    {
        get => selfDogfoodStatus;
        private set
        {
            // SelfDogfoodCompactResult is computed and has no backing field. Each of its three
            // inputs therefore raises its name too, but only when the setter reports a real
            // change.
            if (SetProperty(ref selfDogfoodStatus, value))
            {
                OnPropertyChanged(nameof(SelfDogfoodCompactResult));
            }
        }
    }

    [Display(Name = "Self Dogfood Summary")]
    public string SelfDogfoodSummary
    {
        get => selfDogfoodSummary;
        private set => SetProperty(ref selfDogfoodSummary, value);
    }

    [Display(Name = "Self Dogfood Next Action")]
    public string SelfDogfoodNextAction
    {
        get => selfDogfoodNextAction;
        private set => SetProperty(ref selfDogfoodNextAction, value);
    }

    [Display(Name = "Self Dogfood Handshake Status")]
    public string SelfDogfoodHandshakeStatus
    {
        get => selfDogfoodHandshakeStatus;
        private set
        {
            // Same notification as in SelfDogfoodStatus, so the Child part of the compact result
            // updates.
            if (SetProperty(ref selfDogfoodHandshakeStatus, value))
            {
                OnPropertyChanged(nameof(SelfDogfoodCompactResult));
            }
        }
    }

    [Display(Name = "Self Dogfood Feedback Path")]
    public string SelfDogfoodFeedbackPath
    {
        get => selfDogfoodFeedbackPath;
        private set => SetProperty(ref selfDogfoodFeedbackPath, value);
    }

    [Display(Name = "Self Dogfood Child Window Title")]
    public string SelfDogfoodChildWindowTitle
    {
        get => selfDogfoodChildWindowTitle;
        private set => SetProperty(ref selfDogfoodChildWindowTitle, value);
    }

    [Display(Name = "Self Dogfood Overall Verdict")]
    public string SelfDogfoodOverallVerdict
    {
        get => selfDogfoodOverallVerdict;
        private set => SetProperty(ref selfDogfoodOverallVerdict, value);
    }

    [Display(Name = "Self Dogfood Report Status")]
    public string SelfDogfoodReportStatus
    {
        get => selfDogfoodReportStatus;
        private set
        {
            // Same notification again, for the Report part of the compact result.
            if (SetProperty(ref selfDogfoodReportStatus, value))
            {
                OnPropertyChanged(nameof(SelfDogfoodCompactResult));
            }
        }
    }

    /// <summary>
    /// Joins three shortened statuses. For example, the status "Accepted", the handshake "Waiting
    /// for child confirmation" and the report status "Ready to export" give "Result: Accepted |
    /// Child: Waiting | Report: Ready".
    /// </summary>
    [Display(Name = "Self Dogfood Compact Result")]
    public string SelfDogfoodCompactResult
        => "Result: " + ShortenSelfDogfoodStatus(SelfDogfoodStatus)
            + " | Child: " + ShortenSelfDogfoodStatus(SelfDogfoodHandshakeStatus)
            + " | Report: " + ShortenSelfDogfoodStatus(SelfDogfoodReportStatus);

    [Display(Name = "Self Dogfood Report Path")]
    public string SelfDogfoodReportPath
    {
        get => selfDogfoodReportPath;
        private set => SetProperty(ref selfDogfoodReportPath, value);
    }

    [Display(Name = "Self Dogfood Image Review Path")]
    public string SelfDogfoodImageReviewPath
    {
        get => selfDogfoodImageReviewPath;
        private set => SetProperty(ref selfDogfoodImageReviewPath, value);
    }

    [Display(Name = "Self Dogfood Fix Disposition")]
    public string SelfDogfoodFixDisposition
    {
        get => selfDogfoodFixDisposition;
        private set => SetProperty(ref selfDogfoodFixDisposition, value);
    }

    [Display(Name = "Self Dogfood Image Review Verdict")]
    public string SelfDogfoodImageReviewVerdict
    {
        get => selfDogfoodImageReviewVerdict;
        private set => SetProperty(ref selfDogfoodImageReviewVerdict, value);
    }

    [Display(Name = "Self Dogfood Human Review Feedback")]
    public string SelfDogfoodHumanReviewFeedback
    {
        get => selfDogfoodHumanReviewFeedback;
        private set => SetProperty(ref selfDogfoodHumanReviewFeedback, value);
    }

    [Display(Name = "Planner Record Smoke Evidence Directory")]
    public string PlannerRecordSmokeEvidenceDirectory
    {
        get => plannerRecordSmokeEvidenceDirectory;
        private set => SetProperty(ref plannerRecordSmokeEvidenceDirectory, value);
    }

    [Display(Name = "Command Dispatch Execution Evidence Directory")]
    public string DispatchExecutionEvidenceDirectory
    {
        get => dispatchExecutionEvidenceDirectory;
        private set => SetProperty(ref dispatchExecutionEvidenceDirectory, value);
    }

    [Display(Name = "Latest Planner Record Smoke Export Path")]
    public string LatestPlannerRecordSmokeExportPath
    {
        get => latestPlannerRecordSmokeExportPath;
        private set => SetProperty(ref latestPlannerRecordSmokeExportPath, value);
    }

    [Display(Name = "Latest Planner Record Smoke Export SHA 256")]
    public string LatestPlannerRecordSmokeExportSha256
    {
        get => latestPlannerRecordSmokeExportSha256;
        private set => SetProperty(ref latestPlannerRecordSmokeExportSha256, value);
    }

    [Display(Name = "Latest Planner Record Smoke Export State")]
    public string LatestPlannerRecordSmokeExportState
    {
        get => latestPlannerRecordSmokeExportState;
        private set => SetProperty(ref latestPlannerRecordSmokeExportState, value);
    }

    [Display(Name = "Planner Record Smoke Export Target")]
    public string PlannerRecordSmokeExportTarget
    {
        get => plannerRecordSmokeExportTarget;
        private set => SetProperty(ref plannerRecordSmokeExportTarget, value);
    }

    [Display(Name = "Latest Command Dispatch Execution Export Path")]
    public string LatestDispatchExecutionExportPath
    {
        get => latestDispatchExecutionExportPath;
        private set => SetProperty(ref latestDispatchExecutionExportPath, value);
    }

    [Display(Name = "Latest Command Dispatch Execution Export SHA 256")]
    public string LatestDispatchExecutionExportSha256
    {
        get => latestDispatchExecutionExportSha256;
        private set => SetProperty(ref latestDispatchExecutionExportSha256, value);
    }

    [Display(Name = "Latest Command Dispatch Execution Export State")]
    public string LatestDispatchExecutionExportState
    {
        get => latestDispatchExecutionExportState;
        private set => SetProperty(ref latestDispatchExecutionExportState, value);
    }

    [Display(Name = "Command Dispatch Execution Export Target")]
    public string DispatchExecutionExportTarget
    {
        get => dispatchExecutionExportTarget;
        private set => SetProperty(ref dispatchExecutionExportTarget, value);
    }

    [Display(Name = "Generated UTC")]
    public string GeneratedUtc
    {
        get => generatedUtc;
        private set => SetProperty(ref generatedUtc, value);
    }

    /// <summary>
    /// Set only by Validate and cleared by the sample loaders. The build, run and export methods
    /// pass PlanJson to their services whether or not this flag is true.
    /// </summary>
    [Display(Name = "Valid")]
    public bool Valid
    {
        get => valid;
        private set => SetProperty(ref valid, value);
    }

    [Display(Name = "Planner Record Smoke Accepted")]
    public bool PlannerRecordSmokeAccepted
    {
        get => plannerRecordSmokeAccepted;
        private set => SetProperty(ref plannerRecordSmokeAccepted, value);
    }

    [Display(Name = "Command Dispatch Execution Accepted")]
    public bool DispatchExecutionAccepted
    {
        get => dispatchExecutionAccepted;
        private set => SetProperty(ref dispatchExecutionAccepted, value);
    }

    [Display(Name = "Agent Working")]
    public bool AgentWorking
    {
        get => agentWorking;
        private set
        {
            // Changing this flag changes CanRunSelfDogfood. The command is told explicitly because
            // it does not re-query its condition on its own.
            if (SetProperty(ref agentWorking, value))
            {
                OnPropertyChanged(nameof(CanRunSelfDogfood));
                RunSelfDogfoodCommand.NotifyCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Read-only view of the readonly field, so bindings can hide or disable parent-only controls.
    /// </summary>
    [Display(Name = "Self Dogfood Child Instance")]
    public bool SelfDogfoodChildInstance => selfDogfoodChildInstance;

    /// <summary>
    /// Both conditions must hold. A child copy can never launch another child, and a parent cannot
    /// start Self-Check while a build, export, dispatch or earlier self-check is still marked
    /// working.
    /// </summary>
    [Display(Name = "Can Run Self Dogfood")]
    public bool CanRunSelfDogfood => !SelfDogfoodChildInstance && !AgentWorking;

    [Display(Name = "Self Dogfood Accepted")]
    public bool SelfDogfoodAccepted
    {
        get => selfDogfoodAccepted;
        private set => SetProperty(ref selfDogfoodAccepted, value);
    }

    /// <summary>
    /// Copied from feedback so the operator can match the parent and child processes. The value is
    /// 0 before any self-check result is applied.
    /// </summary>
    [Display(Name = "Self Dogfood Parent Process ID")]
    public int SelfDogfoodParentProcessId
    {
        get => selfDogfoodParentProcessId;
        private set => SetProperty(ref selfDogfoodParentProcessId, value);
    }

    [Display(Name = "Self Dogfood Child Process ID")]
    public int SelfDogfoodChildProcessId
    {
        get => selfDogfoodChildProcessId;
        private set => SetProperty(ref selfDogfoodChildProcessId, value);
    }

    /// <summary>
    /// Only a count is kept from the list-windows lane. It is reset to 0 by both sample loaders and
    /// overwritten by every dispatch result, accepted or blocked.
    /// </summary>
    [Display(Name = "Command Dispatch Visible Window Count")]
    public int DispatchExecutionVisibleWindowCount
    {
        get => dispatchExecutionVisibleWindowCount;
        private set => SetProperty(ref dispatchExecutionVisibleWindowCount, value);
    }

    /// <summary>
    /// Fetches the descriptor for the current clock time, then refreshes the allowed-action list,
    /// which is cleared first so it holds only the service's current entries.
    /// </summary>
    public void LoadDescriptor()
    {
        Descriptor = queueService.GetDescriptor(clock.UtcNow());
        AllowedActions.Clear();
        foreach (var action in queueService.GetAllowedActions())
        {
            AllowedActions.Add(action);
        }

        // Needed because Descriptor's setter does not raise notifications itself.
        OnPropertyChanged(nameof(Descriptor));
    }

    /// <summary>
    /// Returns the screen to its starting sample state. It clears validation, planner and dispatch
    /// results and all agent activity and preview state. Self-dogfood results and export paths are
    /// left as they were.
    /// </summary>
    public void LoadSample()
    {
        // The sample plan is built for the current time, so each reset can produce plan text with
        // a new timestamp.
        PlanJson = queueService.GetSamplePlanJson(clock.UtcNow());
        // This id is set together with the plan so the requested action matches an action in the
        // sample.
        RequestedActionId = "type-001";
        ValidationSummary = "Sample queue plan loaded. Review and validate before owner approval can prepare command planning.";
        PlannerRecordSmokeSummary = "Sample queue plan loaded. Build planner-record smoke evidence after approval grants the requested action.";
        DispatchExecutionSummary = "Load a bounded command-dispatch sample before running execution evidence.";
        PlannerRecordSmokeEvidenceDirectory = plannerRecordSmokeService.GetEvidenceDirectory();
        DispatchExecutionEvidenceDirectory = dispatchExecutionSmokeService.GetEvidenceDirectory();
        GeneratedUtc = "Not validated";
        // The three flags are cleared because they describe the previous plan, not the one just
        // loaded.
        Valid = false;
        PlannerRecordSmokeAccepted = false;
        DispatchExecutionAccepted = false;
        DispatchExecutionVisibleWindowCount = 0;
        // ResetAgentActivity also clears the desktop preview, so no image from an earlier run
        // remains next to the fresh plan.
        ResetAgentActivity();
        ValidationMessages.Clear();
        PlannerRecordSmokeFindings.Clear();
        DispatchExecutionFindings.Clear();
    }

    /// <summary>
    /// Validates PlanJson synchronously and rebuilds the message list. Errors always come before
    /// warnings, and each message is marked "ERROR: " or "WARN: ".
    /// </summary>
    public void Validate()
    {
        var now = clock.UtcNow();
        var result = queueService.ValidatePlan(PlanJson, now);
        Valid = result.Valid;
        // The "O" format is the round-trip ISO 8601 form, so the screen shows the exact instant
        // and offset the service stamped on the result.
        GeneratedUtc = result.GeneratedUtc.ToString("O");
        // A blocked plan reports its error count. For example, two errors give "Queue plan is
        // blocked with 2 error(s)." Warnings do not count here and do not make a plan invalid.
        ValidationSummary = result.Valid
            ? "Queue plan is valid for dry-run evidence. Command dispatch remains gated by owner approval and active grant consumption."
            : $"Queue plan is blocked with {result.Errors.Count} error(s).";

        ValidationMessages.Clear();
        foreach (var error in result.Errors)
        {
            ValidationMessages.Add("ERROR: " + error);
        }

        foreach (var warning in result.Warnings)
        {
            ValidationMessages.Add("WARN: " + warning);
        }
    }

    /// <summary>
    /// Same reset as LoadSample, but it selects "list-windows-001". That id must equal the
    /// ActionId inside CreateListWindowsPlanJson so the requested action is found in the plan.
    /// </summary>
    public void LoadListWindowsSample()
    {
        // One timestamp is used for the plan's CreatedUtc.
        var now = clock.UtcNow();
        RequestedActionId = "list-windows-001";
        // The plan text is built locally instead of by the queue service, and its single action
        // carries the id set on the line above.
        PlanJson = CreateListWindowsPlanJson(now);
        ValidationSummary = "List-windows queue plan loaded. Validate and approve the matching command grant before execution evidence.";
        PlannerRecordSmokeSummary = "List-windows queue plan loaded. Build planner-record smoke evidence before execution evidence.";
        DispatchExecutionSummary = "List-windows queue plan loaded. Execution evidence will persist only the visible-window count.";
        GeneratedUtc = "Not validated";
        Valid = false;
        PlannerRecordSmokeAccepted = false;
        DispatchExecutionAccepted = false;
        DispatchExecutionVisibleWindowCount = 0;
        ResetAgentActivity();
        ValidationMessages.Clear();
        PlannerRecordSmokeFindings.Clear();
        DispatchExecutionFindings.Clear();
    }

    /// <summary>
    /// Builds planner-record evidence for the current plan and selected id and shows its findings.
    /// Nothing is written to disk; ExportPlannerRecordSmokeAsync performs the export.
    /// </summary>
    public async Task BuildPlannerRecordSmokeAsync()
    {
        // The time is taken once before any await, so the evidence and the activity log refer to
        // the same start instant.
        var now = clock.UtcNow();
        // Clears the activity log, marks the agent working and disables Self-Check until Finish or
        // Block runs.
        BeginAgentActivity(
            "Building planner-record smoke evidence",
            "I am checking the queue plan, owner grant binding, planning boundary, and selected command step before any desktop execution lane can run.");
        try
        {
            AddAgentActivity("Reading the requested action and validating the local queue plan.");
            AddAgentActivity("Checking command gate and approved grant binding.");
            // ConfigureAwait(true) resumes on the captured context, which the property setters and
            // collection updates that follow depend on.
            var evidence = await plannerRecordSmokeService
                .BuildAsync(PlanJson, RequestedActionId, now)
                .ConfigureAwait(true);

            // A blocked result is still applied, so its findings are shown. Only the three
            // filtered exception types skip this step.
            ApplyPlannerRecordSmoke(evidence);
            FinishAgentActivity(
                evidence.IsAccepted
                    ? "Planner-record smoke evidence accepted. Command dispatch is still gated until execution evidence is requested."
                    : "Planner-record smoke evidence blocked. Review the findings below.");
        }
        catch (Exception exception) when (exception is InvalidOperationException or ArgumentException or JsonException)
        {
            // Only InvalidOperationException, ArgumentException and JsonException reach this
            // handler. It records the exception type name, not its message, and rethrows so the
            // command still sees the failure. Other exception types pass through without this
            // entry.
            BlockAgentActivity("Planner-record smoke failed before evidence could be applied: " + exception.GetType().Name + ".");
            throw;
        }
    }

    /// <summary>
    /// Has the service rebuild and write the planner-record packet, then shows the packet, the
    /// written path, the SHA-256 of the file and the export target.
    /// </summary>
    public async Task ExportPlannerRecordSmokeAsync()
    {
        var now = clock.UtcNow();
        BeginAgentActivity(
            "Exporting planner-record smoke evidence",
            "I am rebuilding the planning evidence, then writing an app-local packet that release discovery can verify.");
        try
        {
            AddAgentActivity("Rechecking plan, gate, grant, and planner record before export.");
            var exportResult = await plannerRecordSmokeService
                .ExportAsync(PlanJson, RequestedActionId, now)
                .ConfigureAwait(true);

            // The packet is applied first, so the summary set by ApplyPlannerRecordSmoke is
            // replaced by the export-specific summary further down.
            ApplyPlannerRecordSmoke(exportResult.Packet);
            LatestPlannerRecordSmokeExportPath = exportResult.EvidencePath;
            LatestPlannerRecordSmokeExportSha256 = exportResult.EvidenceSha256;
            // A blocked packet is still exported. The state text only reports which verdict was
            // written.
            LatestPlannerRecordSmokeExportState = exportResult.PacketAccepted ? "Accepted" : "Blocked";
            // Three target fields are joined with " | ", giving a line of the form "RequiredFor |
            // FilePattern | DiscoveryScript".
            PlannerRecordSmokeExportTarget =
                exportResult.ExportTarget.RequiredFor + " | "
                + exportResult.ExportTarget.FilePattern + " | "
                + exportResult.ExportTarget.DiscoveryScript;
            // The directory is read again after writing, so the screen shows the location the
            // service reports after the export.
            PlannerRecordSmokeEvidenceDirectory = plannerRecordSmokeService.GetEvidenceDirectory();
            PlannerRecordSmokeSummary = exportResult.PacketAccepted
                ? "Planner-record smoke evidence exported. Dispatch remains gated for later local review."
                : $"Planner-record smoke export wrote blocked evidence with {exportResult.Packet.Findings.Count} finding(s).";
            AddAgentActivity("Planner-record evidence packet written to app-local storage.");
            FinishAgentActivity(
                exportResult.PacketAccepted
                    ? "Planner-record export accepted."
                    : "Planner-record export completed with blocked evidence.");
        }
        catch (Exception exception) when (exception is InvalidOperationException or ArgumentException or JsonException)
        {
            BlockAgentActivity("Planner-record export failed before a packet could be completed: " + exception.GetType().Name + ".");
            throw;
        }
    }

    /// <summary>
    /// Captures a desktop preview, then has the dispatch service run the list-windows lane and
    /// applies its evidence. Nothing is exported here.
    /// </summary>
    public async Task RunDispatchExecutionAsync()
    {
        var now = clock.UtcNow();
        BeginAgentActivity(
            "Running bounded desktop observation",
            "I am checking the command gate, capturing a redacted desktop image preview for you, then running only the list-windows observation lane.");
        try
        {
            AddAgentActivity("Checking selected action, plan hash, active grant, and dispatch eligibility.");
            // The preview comes first and uses the same timestamp as the evidence. A preview the
            // service did not accept does not stop the run; only an exception does.
            await CaptureDesktopPreviewAsync(now).ConfigureAwait(true);
            AddAgentActivity("Running the list-windows lane. Evidence will store a visible-window count, not titles or process paths.");
            // The service receives the plan and the id, not the preview. The preview is for the
            // operator only.
            var evidence = await dispatchExecutionSmokeService
                .BuildAsync(PlanJson, RequestedActionId, now)
                .ConfigureAwait(true);

            // Copies the acceptance flag, the visible-window count and the findings, and replaces
            // the dispatch summary.
            ApplyDispatchExecution(evidence);
            FinishAgentActivity(
                evidence.IsAccepted
                    ? $"Desktop observation accepted with {evidence.VisibleWindowCount} visible window(s)."
                    : "Desktop observation blocked. Review the findings below.");
        }
        catch (Exception exception) when (exception is InvalidOperationException or ArgumentException or JsonException)
        {
            BlockAgentActivity("Command dispatch execution failed before evidence could be applied: " + exception.GetType().Name + ".");
            throw;
        }
    }

    /// <summary>
    /// Same order as RunDispatchExecutionAsync: preview, then the service's export, which reruns
    /// the lane and writes the packet. The path, hash, state and target are then shown.
    /// </summary>
    public async Task ExportDispatchExecutionAsync()
    {
        var now = clock.UtcNow();
        BeginAgentActivity(
            "Exporting bounded desktop observation",
            "I am capturing an operator-visible desktop preview, rerunning the gated list-windows lane, and exporting display-safe command evidence.");
        try
        {
            AddAgentActivity("Preparing redacted visual preview before export.");
            // Every export captures a fresh preview even if one was taken moments earlier, so the
            // preview time matches this export.
            await CaptureDesktopPreviewAsync(now).ConfigureAwait(true);
            AddAgentActivity("Rechecking dispatch eligibility before writing the execution packet.");
            // This call does not reuse earlier dispatch evidence. The lane runs again with the
            // current PlanJson and RequestedActionId.
            var exportResult = await dispatchExecutionSmokeService
                .ExportAsync(PlanJson, RequestedActionId, now)
                .ConfigureAwait(true);

            ApplyDispatchExecution(exportResult.Packet);
            LatestDispatchExecutionExportPath = exportResult.EvidencePath;
            LatestDispatchExecutionExportSha256 = exportResult.EvidenceSha256;
            LatestDispatchExecutionExportState = exportResult.PacketAccepted ? "Accepted" : "Blocked";
            // This target ends with the evidence file name, whereas the planner-record target ends
            // with its discovery script.
            DispatchExecutionExportTarget =
                exportResult.ExportTarget.RequiredFor + " | "
                + exportResult.ExportTarget.FilePattern + " | "
                + exportResult.ExportTarget.EvidenceFileName;
            DispatchExecutionEvidenceDirectory = dispatchExecutionSmokeService.GetEvidenceDirectory();
            DispatchExecutionSummary = exportResult.PacketAccepted
                ? "Command dispatch execution evidence exported for the list-windows lane."
                : $"Command dispatch execution export wrote blocked evidence with {exportResult.Packet.Findings.Count} finding(s).";
            AddAgentActivity("Command dispatch evidence packet written to app-local storage.");
            FinishAgentActivity(
                exportResult.PacketAccepted
                    ? $"Desktop observation export accepted with {exportResult.Packet.VisibleWindowCount} visible window(s)."
                    : "Desktop observation export completed with blocked evidence.");
        }
        catch (Exception exception) when (exception is InvalidOperationException or ArgumentException or JsonException)
        {
            BlockAgentActivity("Command dispatch export failed before a packet could be completed: " + exception.GetType().Name + ".");
            throw;
        }
    }

    /// <summary>
    /// Launches a second instance through the feedback service, applies its feedback, records the
    /// parent-displayed state back through the service and applies the result. In a child instance
    /// it only sets the child-mode texts and returns.
    /// </summary>
    public async Task RunSelfDogfoodAsync()
    {
        // Repeats the texts from ApplySelfDogfoodChildModeIfNeeded, so a call that bypasses
        // CanRunSelfDogfood still leaves the child screen consistent. It adds a log entry without
        // Begin, so the earlier log is kept.
        if (SelfDogfoodChildInstance)
        {
            SelfDogfoodStatus = "Child check only";
            SelfDogfoodSummary = "This copy was opened by Self-Check to report back to the parent window.";
            SelfDogfoodNextAction = "Return to the parent GaldeVo window to read the self-check result.";
            SelfDogfoodOverallVerdict = "Child-only - self-check launch is disabled in this reporting copy.";
            AddAgentActivity("Self-Check launch blocked because this instance is already the child reporting copy.");
            return;
        }

        // Everything below applies only to a parent. The report state and the three operator
        // decisions are reset, so they cannot carry over to the new run.
        var now = clock.UtcNow();
        // Replaces the previous run's feedback. Neither the export guard nor ApplySelfDogfood's id
        // comparison then works against the old run.
        latestSelfDogfoodFeedback = new SelfDogfoodFeedback();
        SelfDogfoodReportStatus = "Not exported";
        SelfDogfoodReportPath = "Run Export Report after Self-Check finishes.";
        SelfDogfoodImageReviewPath = "Run Export Report after Self-Check finishes.";
        SelfDogfoodFixDisposition = "No operator decision recorded.";
        SelfDogfoodImageReviewVerdict = "No human image review verdict recorded.";
        SelfDogfoodHumanReviewFeedback = "No human review feedback recorded.";
        BeginAgentActivity(
            "Running GaldeVo self-dogfood",
            "I am launching another GaldeVo Connect instance from this instance, waiting for the child to report startup feedback, and summarizing what happened.");
        try
        {
            AddAgentActivity("Capturing the current desktop visual preview before launching the child instance.");
            await CaptureDesktopPreviewAsync(now).ConfigureAwait(true);
            AddAgentActivity("Starting a second GaldeVo Connect process with a self-dogfood feedback token.");
            // The service starts the child process and waits for it. Its feedback carries the
            // process ids, the child window title and the scored lists.
            var feedback = await selfDogfoodFeedbackService
                .RunAsync(now)
                .ConfigureAwait(true);

            // The first application sets SelfDogfoodStatus, SelfDogfoodSummary and
            // SelfDogfoodNextAction. The next call sends exactly those values, so this order must
            // be kept.
            ApplySelfDogfood(feedback);
            AddAgentActivity("Writing the parent-visible self-check state for the child to confirm.");
            // Sends the texts the parent now displays, so the child can confirm what the parent
            // shows. The returned feedback can update the handshake status.
            var parentDisplayFeedback = await selfDogfoodFeedbackService
                .RecordParentDisplayFeedbackAsync(feedback, SelfDogfoodStatus, SelfDogfoodSummary, SelfDogfoodNextAction)
                .ConfigureAwait(true);

            // When the returned feedback keeps the same FeedbackId, the report status is not reset
            // a second time. Every other field is overwritten with the newer values.
            ApplySelfDogfood(parentDisplayFeedback);
            // The final message uses the acceptance of the first feedback, not of the
            // parent-display result.
            FinishAgentActivity(
                feedback.IsAccepted
                    ? "Self-dogfood accepted. The child instance is running and the parent-display handshake was attempted."
                    : "Self-dogfood blocked. Review the feedback findings below.");
        }
        catch (Exception exception) when (exception is InvalidOperationException or ArgumentException or JsonException)
        {
            BlockAgentActivity("Self-dogfood failed before feedback could be applied: " + exception.GetType().Name + ".");
            throw;
        }
    }

    /// <summary>
    /// Writes one report from the latest feedback, the displayed self-check texts, the preview path
    /// and the three operator decisions, then looks for a matching image folder.
    /// </summary>
    public async Task ExportSelfDogfoodReportAsync()
    {
        // Without feedback that has a non-blank id there is nothing to report. The method sets
        // guidance texts and returns without starting agent activity, so AgentWorking does not
        // change.
        if (string.IsNullOrWhiteSpace(latestSelfDogfoodFeedback.FeedbackId))
        {
            SelfDogfoodReportStatus = "Run Self-Check first";
            SelfDogfoodReportPath = "No report exported. Run Self-Check before exporting.";
            AddAgentActivity("Self-dogfood report export needs a completed Self-Check first.");
            return;
        }

        var now = clock.UtcNow();
        BeginAgentActivity(
            "Exporting self-dogfood report",
            "I am saving the latest self-check feedback, parent-child confirmation, desktop preview path, and recommended next work into one display-safe local report.");
        try
        {
            // The current display values are passed, not values from the feedback, so the
            // operator's latest verdict buttons are included in the report.
            string filePath = await selfDogfoodFeedbackService
                .ExportReportAsync(
                    latestSelfDogfoodFeedback,
                    SelfDogfoodStatus,
                    SelfDogfoodSummary,
                    SelfDogfoodNextAction,
                    DesktopObservationPreviewPath,
                    SelfDogfoodFixDisposition,
                    SelfDogfoodImageReviewVerdict,
                    SelfDogfoodHumanReviewFeedback,
                    now)
                .ConfigureAwait(true);

            SelfDogfoodReportPath = filePath;
            // The folder is expected next to the report, under ImageReview and then the feedback
            // id. A report at Reports\report.json with id abc is checked at
            // Reports\ImageReview\abc. A null directory name becomes an empty string, which makes
            // the path relative.
            string imageReviewDirectory = Path.Combine(
                Path.GetDirectoryName(filePath) ?? string.Empty,
                "ImageReview",
                latestSelfDogfoodFeedback.FeedbackId);
            // Directory.Exists only checks. The folder is created, or not, by the service, and
            // this line only reports which case happened.
            SelfDogfoodImageReviewPath = Directory.Exists(imageReviewDirectory)
                ? imageReviewDirectory
                : "No image review folder was created for this self-check.";
            SelfDogfoodReportStatus = "Accepted";
            AddAgentActivity("Self-dogfood report exported to app-local storage.");
            FinishAgentActivity("Self-dogfood report export accepted.");
        }
        catch (Exception exception) when (exception is InvalidOperationException or ArgumentException or JsonException)
        {
            // On a filtered failure, all three report fields are set to failure texts before the
            // block message, so no earlier path stays on screen.
            SelfDogfoodReportStatus = "Blocked";
            SelfDogfoodReportPath = "No report exported.";
            SelfDogfoodImageReviewPath = "No image review folder was created.";
            BlockAgentActivity("Self-dogfood report export failed before a report could be completed: " + exception.GetType().Name + ".");
            // Rethrown after the screen is updated, so the command also observes the failure.
            throw;
        }
    }

    /// <summary>
    /// The six operator decision methods below only overwrite one display text and log it. Their
    /// current values are what the next ExportSelfDogfoodReportAsync writes into the report.
    /// </summary>
    public void MarkSelfDogfoodFixesDone()
    {
        SelfDogfoodFixDisposition = "Done - operator marked the current specific fixes as completed.";
        AddAgentActivity("Operator marked current self-dogfood specific fixes as done.");
    }

    public void CarryForwardSelfDogfoodFixes()
    {
        SelfDogfoodFixDisposition = "Carry forward - operator kept the current specific fixes for a later self-check.";
        AddAgentActivity("Operator carried current self-dogfood specific fixes forward.");
    }

    public void MarkSelfDogfoodImagesReviewable()
    {
        SelfDogfoodImageReviewVerdict = "Reviewable - operator accepted the saved image folder for human evaluation.";
        AddAgentActivity("Operator marked the self-dogfood image folder reviewable.");
    }

    public void MarkSelfDogfoodImagesNeedWork()
    {
        SelfDogfoodImageReviewVerdict = "Needs work - operator found the saved image folder insufficient for review.";
        AddAgentActivity("Operator marked the self-dogfood image folder as needing work.");
    }

    public void MarkSelfDogfoodHumanReviewClear()
    {
        SelfDogfoodHumanReviewFeedback = "Looks clear - human review found no new confusion in the bundle.";
        AddAgentActivity("Operator recorded clear human review feedback for the self-dogfood bundle.");
    }

    public void MarkSelfDogfoodHumanReviewNeedsChanges()
    {
        SelfDogfoodHumanReviewFeedback = "Needs changes - human review found a bundle issue that should become a specific fix.";
        AddAgentActivity("Operator recorded human review feedback that needs changes.");
    }

    /// <summary>
    /// Shared by the build and export paths. It sets the accepted flag, the timestamp, the summary
    /// and the findings list from one evidence object.
    /// </summary>
    private void ApplyPlannerRecordSmoke(LocalCommandPlannerRecordSmokeEvidence evidence)
    {
        PlannerRecordSmokeAccepted = evidence.IsAccepted;
        // GeneratedUtc is shared with Validate and the dispatch results, so it always shows
        // whichever of them ran most recently.
        GeneratedUtc = evidence.GeneratedUtc.ToString("O");
        PlannerRecordSmokeSummary = evidence.IsAccepted
            ? "Planner-record smoke accepted. Dispatch remains gated for later local review."
            : $"Planner-record smoke blocked with {evidence.Findings.Count} finding(s).";

        // Cleared before refilling, so findings from an earlier run never mix with the new ones.
        // Empty findings leave an empty list.
        PlannerRecordSmokeFindings.Clear();
        foreach (var finding in evidence.Findings)
        {
            PlannerRecordSmokeFindings.Add(finding);
        }
    }

    /// <summary>
    /// Dispatch counterpart of ApplyPlannerRecordSmoke, also used by both the run and export paths.
    /// The accepted summary names the execution lane and the window count.
    /// </summary>
    private void ApplyDispatchExecution(LocalCommandDispatchExecutionEvidence evidence)
    {
        DispatchExecutionAccepted = evidence.IsAccepted;
        // The count is copied even from blocked evidence.
        DispatchExecutionVisibleWindowCount = evidence.VisibleWindowCount;
        GeneratedUtc = evidence.GeneratedUtc.ToString("O");
        DispatchExecutionSummary = evidence.IsAccepted
            ? $"Command dispatch execution accepted through {evidence.ExecutionLane}; visible windows observed: {evidence.VisibleWindowCount}."
            : $"Command dispatch execution blocked with {evidence.Findings.Count} finding(s).";

        DispatchExecutionFindings.Clear();
        foreach (var finding in evidence.Findings)
        {
            DispatchExecutionFindings.Add(finding);
        }
    }

    /// <summary>
    /// Copies one feedback result into every self-dogfood property and list. It is called twice per
    /// run, and the id check decides whether the report must be exported again.
    /// </summary>
    private void ApplySelfDogfood(SelfDogfoodFeedback feedback)
    {
        // An ordinal comparison, so ids that differ only in case count as different feedback.
        var feedbackChanged = !string.Equals(
            latestSelfDogfoodFeedback.FeedbackId,
            feedback.FeedbackId,
            StringComparison.Ordinal);
        // Stored before anything else, so the export guard and the next comparison both see this
        // feedback.
        latestSelfDogfoodFeedback = feedback;

        // New feedback makes any earlier report stale. The report state returns to ready-to-export
        // and the two path texts tell the operator to export again.
        if (feedbackChanged)
        {
            SelfDogfoodReportStatus = "Ready to export";
            SelfDogfoodReportPath = "Run Export Report to save one app-local self-check report.";
            SelfDogfoodImageReviewPath = "Run Export Report to save review images in one app-local folder.";
        }

        // Status comes only from IsAccepted. The original Accepted or Blocked value is what
        // ShortenSelfDogfoodStatus passes through unchanged.
        SelfDogfoodAccepted = feedback.IsAccepted;
        SelfDogfoodStatus = feedback.IsAccepted ? "Accepted" : "Blocked";
        SelfDogfoodSummary = feedback.Summary;
        // Blank or whitespace fields from the service are replaced by fixed texts here and on the
        // next lines, so the screen never shows an empty next action, feedback path or verdict.
        SelfDogfoodNextAction = string.IsNullOrWhiteSpace(feedback.NextAction)
            ? "Review the recommendations below and run the next feedback loop."
            : feedback.NextAction;
        // These two exact texts are what ShortenSelfDogfoodStatus maps to Confirmed and Waiting.
        // Renaming one means changing that switch too.
        SelfDogfoodHandshakeStatus = feedback.ParentDisplayConfirmed
            ? "Parent display confirmed by child"
            : "Waiting for child confirmation";
        SelfDogfoodFeedbackPath = string.IsNullOrWhiteSpace(feedback.ChildFeedbackPath)
            ? "No self-dogfood feedback receipt has been created."
            : feedback.ChildFeedbackPath;
        // Copied as given. Unlike the neighbouring fields it has no fallback for blank values.
        SelfDogfoodChildWindowTitle = feedback.ChildWindowTitle;
        SelfDogfoodOverallVerdict = string.IsNullOrWhiteSpace(feedback.OverallVerdict)
            ? "Not scored"
            : feedback.OverallVerdict;
        SelfDogfoodParentProcessId = feedback.ParentProcessId;
        SelfDogfoodChildProcessId = feedback.ChildProcessId;

        // Each of the ten lists below is cleared and refilled in the same way, so an empty list in
        // the feedback empties the matching screen list.
        SelfDogfoodFindings.Clear();
        foreach (var finding in feedback.Findings)
        {
            SelfDogfoodFindings.Add(finding);
        }

        SelfDogfoodRecommendations.Clear();
        foreach (var recommendation in feedback.Recommendations)
        {
            SelfDogfoodRecommendations.Add(recommendation);
        }

        SelfDogfoodPlainLanguageScores.Clear();
        foreach (var score in feedback.PlainLanguageScores)
        {
            SelfDogfoodPlainLanguageScores.Add(score);
        }

        SelfDogfoodScoreTrend.Clear();
        foreach (var trend in feedback.ScoreTrend)
        {
            SelfDogfoodScoreTrend.Add(trend);
        }

        SelfDogfoodVerdictHistory.Clear();
        foreach (var verdict in feedback.VerdictHistory)
        {
            SelfDogfoodVerdictHistory.Add(verdict);
        }

        SelfDogfoodSpecificFixes.Clear();
        foreach (var fix in feedback.SpecificFixes)
        {
            SelfDogfoodSpecificFixes.Add(fix);
        }

        SelfDogfoodSpecificFixCompletion.Clear();
        foreach (var completion in feedback.SpecificFixCompletion)
        {
            SelfDogfoodSpecificFixCompletion.Add(completion);
        }

        SelfDogfoodClearerAndEasier.Clear();
        foreach (var item in feedback.ClearerAndEasier)
        {
            SelfDogfoodClearerAndEasier.Add(item);
        }

        SelfDogfoodGoodToExpand.Clear();
        foreach (var item in feedback.GoodToExpand)
        {
            SelfDogfoodGoodToExpand.Add(item);
        }

        SelfDogfoodConfusingOrNeedsFix.Clear();
        foreach (var item in feedback.ConfusingOrNeedsFix)
        {
            SelfDogfoodConfusingOrNeedsFix.Add(item);
        }
    }

    /// <summary>
    /// Asks the preview service for an image for the given time and copies its image source,
    /// summary, time, path and findings. It is used by the dispatch run, the dispatch export and
    /// Self-Check.
    /// </summary>
    private async Task CaptureDesktopPreviewAsync(DateTimeOffset generatedUtc)
    {
        AddAgentActivity("Capturing a redacted desktop image preview for the live operator panel.");
        var preview = await desktopObservationPreviewService
            .CapturePreviewAsync(generatedUtc)
            .ConfigureAwait(true);

        // Set before the text fields. An unaccepted preview may still carry an image source, and
        // whatever the service returns is shown.
        DesktopObservationPreviewImageSource = preview.ImageSource;
        DesktopObservationPreviewSummary = preview.Summary;
        DesktopObservationPreviewGeneratedUtc = preview.GeneratedUtc.ToString("O");
        // A blank path becomes a fixed message that differs slightly in wording from the initial
        // text, so the operator can tell a capture attempt from no attempt.
        DesktopObservationPreviewPath = string.IsNullOrWhiteSpace(preview.ImagePath)
            ? "No app-local desktop preview file was created."
            : preview.ImagePath;
        DesktopObservationPreviewFindings.Clear();
        foreach (var finding in preview.Findings)
        {
            DesktopObservationPreviewFindings.Add(finding);
        }

        // Only the log message depends on IsAccepted. The caller continues either way.
        AddAgentActivity(
            preview.IsAccepted
                ? "Desktop visual preview captured and redacted for display."
                : "Desktop image preview was unavailable; continuing with display-safe evidence if allowed.");
    }

    /// <summary>
    /// Opening step of each long-running method. Setting AgentWorking first disables Self-Check
    /// before anything is awaited, and the log is cleared so it shows only this activity.
    /// </summary>
    private void BeginAgentActivity(string status, string reasoningSummary)
    {
        AgentWorking = true;
        AgentActivityStatus = status;
        AgentReasoningSummary = reasoningSummary;
        AgentActivityEvents.Clear();
        AddAgentActivity(status + ".");
    }

    /// <summary>
    /// The status and the reasoning panel both take the final summary, and AgentWorking is lowered,
    /// which re-enables Self-Check.
    /// </summary>
    private void FinishAgentActivity(string summary)
    {
        AgentWorking = false;
        AgentActivityStatus = summary;
        AgentReasoningSummary = summary;
        AddAgentActivity(summary);
    }

    /// <summary>
    /// Has the same effect as FinishAgentActivity. It is the path the exception handlers use before
    /// rethrowing.
    /// </summary>
    private void BlockAgentActivity(string summary)
    {
        AgentWorking = false;
        AgentActivityStatus = summary;
        AgentReasoningSummary = summary;
        AddAgentActivity(summary);
    }

    /// <summary>
    /// Returns the agent panel and the desktop preview to their starting state. It is used by the
    /// sample loaders, not after a run, so results stay visible until a new plan is loaded.
    /// </summary>
    private void ResetAgentActivity()
    {
        AgentWorking = false;
        AgentActivityStatus = "Idle";
        AgentReasoningSummary = "No agent work is running. When command dispatch starts, this panel shows a plain-language summary of the checks and observations.";
        DesktopObservationPreviewSummary = "No desktop image preview has been captured.";
        DesktopObservationPreviewGeneratedUtc = "Not captured";
        DesktopObservationPreviewPath = "No app-local desktop preview file has been created.";
        // Clearing the image with the texts keeps an old capture from staying next to "No desktop
        // image preview has been captured."
        DesktopObservationPreviewImageSource = null;
        AgentActivityEvents.Clear();
        DesktopObservationPreviewFindings.Clear();
    }

    /// <summary>
    /// Does nothing in a parent. In a child it fills the self-check and agent panels with texts
    /// that send the operator back to the parent, and logs that launching is disabled.
    /// </summary>
    private void ApplySelfDogfoodChildModeIfNeeded()
    {
        if (!SelfDogfoodChildInstance)
        {
            return;
        }

        // The report texts here differ from those in RunSelfDogfoodAsync. "Parent export only"
        // maps to "Parent only" in the compact result.
        SelfDogfoodStatus = "Child check only";
        SelfDogfoodSummary = "This copy was opened by Self-Check to report back to the parent window.";
        SelfDogfoodNextAction = "Return to the parent GaldeVo window to read the self-check result.";
        SelfDogfoodOverallVerdict = "Child-only - self-check launch is disabled in this reporting copy.";
        SelfDogfoodReportStatus = "Parent export only";
        SelfDogfoodReportPath = "Export the report from the parent GaldeVo window after Self-Check finishes.";
        SelfDogfoodImageReviewPath = "Review images are saved by the parent GaldeVo window.";
        AgentActivityStatus = "Self-Check child reporting copy";
        AgentReasoningSummary = "This window reports startup feedback to the parent and cannot launch another self-check child.";
        AddAgentActivity("Self-Check child mode active; launching another child is disabled.");
    }

    /// <summary>
    /// Every log line goes through here. Blank or whitespace messages are dropped and the rest are
    /// trimmed.
    /// </summary>
    private void AddAgentActivity(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return;
        }

        // Only the UTC time of day is shown, with a literal Z appended. An event at 14:03:07 UTC
        // becomes "14:03:07Z - message", with no date.
        var timestamp = clock.UtcNow().ToString("HH:mm:ss'Z'");
        // Insert at index 0 keeps the newest event on top without reversing the list.
        AgentActivityEvents.Insert(0, timestamp + " - " + message.Trim());
    }

    /// <summary>
    /// Maps the long status texts used elsewhere in this class to short labels for the compact
    /// result. A blank value shows as Waiting.
    /// </summary>
    private static string ShortenSelfDogfoodStatus(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return "Waiting";
        }

        // The input is trimmed before matching and matched exactly, with case mattering. Any other
        // text, such as Accepted, Blocked or Not exported, is returned trimmed and unchanged.
        return value.Trim() switch
        {
            "Parent display confirmed by child" => "Confirmed",
            "Waiting for child confirmation" => "Waiting",
            "Ready to export" => "Ready",
            "Run Self-Check first" => "Not run",
            "Parent export only" => "Parent only",
            _ => value.Trim(),
        };
    }

    private static string CreateListWindowsPlanJson(DateTimeOffset generatedUtc)
    {
        // An anonymous object. With no naming policy set, System.Text.Json writes the property
        // names exactly as declared here.
        var plan = new
        {
            PlanVersion = "1.1",
            WorkspaceLabel = "personal-local-workspace",
            QueueMode = "manual-file-inbox",
            ReviewedByOperator = true,
            CreatedUtc = generatedUtc.ToString("O"),
            Actions = new object[]
            {
                new
                {
                    // Must stay equal to the id set in LoadListWindowsSample, or the requested
                    // action would not be found in this plan.
                    ActionId = "list-windows-001",
                    ActionType = "list_windows",
                    Reason = "Observe the display-safe visible-window count for owner-local dispatch evidence.",
                    Parameters = new { },
                },
            },
            NonClaims = new[]
            {
                "This local plan is not Microsoft approval.",
                "This local plan is not runtime safety certification.",
            },
        };

        // Actions is typed object[], and System.Text.Json writes each element by its runtime type,
        // so the action's properties appear. The empty Parameters object is written as {}.
        // Indented output keeps the plan readable in the edit box.
        return JsonSerializer.Serialize(plan, new JsonSerializerOptions
        {
            WriteIndented = true,
        });
    }
}
