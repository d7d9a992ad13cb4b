/*
 * Backs a desktop chat page by turning user input and settings into local model turns, then
 * copying each service result into bindable properties and collections. A turn takes a fixed path.
 * PrepareTurnAsync reloads worker-package evidence, memory-profile readiness and the model
 * registry, builds a provider request from the current settings and starts the turn through the
 * provider SDK. When the start result reports streaming readiness, it consumes the worker event
 * stream until a terminal event, cancellation or failure. The flags TurnInProgress,
 * WorkerStreamActive, ChatInputEnabled and SolveliaProfileReadyForWorker jointly gate the Enter,
 * setup and cancel commands, and computed labels depend on them, so their changes must reach
 * NotifyChatActionStateChanged. Several Apply helpers clear and refill the same Findings
 * collection, so whichever runs last decides what it shows.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class ChatViewModel : ViewModelBase
{
    /// <summary>
    /// Contract id handed to the engine-availability service whenever GGUF worker package evidence
    /// is refreshed; RefreshWorkerPackageEvidence is its only user.
    /// </summary>
    private const string GgufWorkerContract = "galdevo.runtime.gguf.chat-instruct.v1";
    private readonly ILocalChatSessionService chatSessionService;
    private readonly ILocalModelIntakeService modelIntakeService;
    private readonly ILocalModelWorkerHostManager workerHostManager;
    private readonly ILocalModelProviderSdk providerSdk;
    private readonly ILocalModelWorkerEngineAvailability workerEngineAvailability;
    private readonly ISolveliaMemoryPackageService memoryPackageService;
    private readonly IDesktopAppInstanceContext appInstanceContext;
    private readonly IUtcClock clock;
    /// <summary>
    /// Cancellation source of the stream currently being consumed; null before any stream and after
    /// the owning stream finishes. CancelWorkerStreamAsync treats null as nothing to cancel.
    /// </summary>
    private CancellationTokenSource? activeWorkerStreamCancellation;
    /// <summary>
    /// Terminal event of the latest stream, kept so RefreshWorkerSessionEvidenceAsync can rebuild
    /// the terminal display once the session registry is reloaded; ApplyWorkerStart clears it for
    /// each new session.
    /// </summary>
    private LocalModelWorkerStreamEvent? latestWorkerTerminalEvent;
    /// <summary>
    /// Last turn result applied by ApplyTurnResult; ApplyWorkerStart combines it with the worker
    /// start result to rebuild the local API status.
    /// </summary>
    private LocalChatTurnResult? preparedTurnResult;
    /// <summary>
    /// Value of WorkerEventCount when the terminal event arrived, so a later rebuild of the
    /// terminal display uses that same count rather than a newer one.
    /// </summary>
    private int latestWorkerTerminalDisplayEventCount;
    private bool structuredOutputRequired;
    private LocalModelLocalApiBinding requestedLocalApiBinding = LocalModelLocalApiBinding.Disabled;
    private LocalModelRuntimeOffloadPreference runtimeOffloadPreference = LocalModelRuntimeOffloadPreference.Auto;
    private bool localApiEnabled;
    private LocalModelLocalApiBinding localApiBinding = LocalModelLocalApiBinding.Disabled;
    private bool includeLongTermWikiMemory;
    private bool includeRegisteredLocalFileContext;
    private bool solveliaProfileReadyForWorker;
    private bool localChatProfileSetupInProgress;
    private bool chatInputEnabled;
    /// <summary>
    /// Set when PrepareTurnAsync enters its busy phase and cleared on every exit path after that;
    /// FollowUpStatusText shows it in local time while busy.
    /// </summary>
    private DateTimeOffset? activeTurnStartedAtUtc;
    private bool runtimeOffloadGpuEligible;
    private bool runtimeOffloadBlocksReadiness;
    private long runtimeOffloadRequiredGpuMemoryBytes;
    private long runtimeOffloadLocalGpuMemoryBytes;
    private int verifiedModelCount;
    private LocalModelRegistryEntry? selectedModelEntry;
    private int episodicLedgerRecordCount;
    private int semanticMemoryEntryCount;
    private int memoryArchiveRecordCount;
    private int memoryCompactionRecordCount;
    private int assemblySourceCount;
    private int assemblyIncludedSourceCount;
    private int assemblyCompactedSourceCount;
    private bool requiredPersonaIncluded;
    private bool streamingEnabled;
    private bool cancellationEnabled;
    private bool structuredOutputValidationEnabled;
    private bool structuredValidationValid;
    private bool workerSessionPromptTextPersisted;
    private bool workerSessionGeneratedTextPersisted;
    private int workerEventCount;
    private int workerTokenEventCount;
    private int workerStreamedCharacterCount;
    private bool workerStreamActive;
    private bool workerCancellationRequested;
    private bool turnInProgress;
    private bool ggufWorkerEngineAvailable;
    private int ggufWorkerFileCount;
    /// <summary>
    /// Never holds null: the PromptText setter stores an empty string instead, so blank checks only
    /// need IsNullOrWhiteSpace.
    /// </summary>
    private string promptText = string.Empty;
    /// <summary>
    /// Default schema and sample output let ValidateStructuredOutputAsync run before the user edits
    /// anything; the sample object carries the one property the schema lists as required.
    /// </summary>
    private string structuredOutputSchemaJson = "{ \"type\": \"object\", \"required\": [\"summary\"] }";
    private string structuredOutputJson = "{ \"summary\": \"GaldeVo keeps model work on the desktop.\" }";
    private string runtimePreferredBackendId = string.Empty;
    private string runtimePreferredDeviceId = string.Empty;
    private string localApiStatusSummary = LocalChatLocalApiStatusProjection.DisabledByDefault.StatusSummary;
    /// <summary>
    /// Sampling and context defaults copied unchanged into every provider request by
    /// BuildProviderRequest; this class applies no range checks, so values typed into bound
    /// controls reach the provider as they are.
    /// </summary>
    private double temperature = 0.7;
    private double topP = 0.9;
    private int topK = 40;
    private int maximumOutputTokens = 64;
    private double repeatPenalty = 1.1;
    private int contextWindowTokens = 4096;
    /// <summary>
    /// Raw budget handed to LocalChatInteractiveExecutionPolicy.CreateContextSelection; the budget
    /// returned by that policy, not this field, is what the request carries.
    /// </summary>
    private int promptAssemblyBudgetCharacters = 1024;
    /// <summary>
    /// Initial idle text; it is replaced as soon as any status-changing setter or command runs.
    /// </summary>
    private string statusMessage = "Type a message here. Enter will run locally after a verified model and chat memory are ready.";
    private string modelSelectionStatus = "Load verified local models before preparing a turn.";
    private string activeModelEntryId = string.Empty;
    private string activeModelName = string.Empty;
    private string activeModelSummary = "No verified local model is selected.";
    private string solveliaProfileStatus = "SOLVELIA memory profile readiness has not been checked.";
    private string chatAvailabilityStatus = "Chat box is ready for typing. Choose a verified local model before Enter runs.";
    /// <summary>
    /// Offload text starts from the Unavailable mode name until ApplyRuntimeOffloadPlan copies a
    /// plan from a turn result.
    /// </summary>
    private string runtimeOffloadMode = LocalModelRuntimeOffloadMode.Unavailable.ToString();
    private string runtimeOffloadSummary = "Runtime compatibility has not been evaluated.";
    private string runtimeOffloadHardwareProfileSource = string.Empty;
    private string runtimeOffloadPreferredBackendId = string.Empty;
    private string runtimeOffloadPreferredDeviceId = string.Empty;
    private string outcome = LocalChatTurnOutcome.Blocked.ToString();
    private string workerContract = string.Empty;
    private string promptSha256 = string.Empty;
    private string contextSummary = string.Empty;
    private string preparedSamplingContextReceipt = "No prepared local worker sampling or context receipt has been recorded.";
    private string assemblySummary = "Prompt assembly has not run.";
    private string episodicLedgerPath = string.Empty;
    private string episodicLedgerSummary = "Episodic ledger has not recorded a turn.";
    private string semanticMemoryIndexPath = string.Empty;
    private string semanticMemorySummary = "Semantic memory index has not recorded source metadata.";
    private string memoryArchivePath = string.Empty;
    private string memoryArchiveSummary = "Memory archive has not recorded a turn.";
    private string memoryCompactionPath = string.Empty;
    private string memoryCompactionSummary = "Memory compaction journal has not recorded source metadata.";
    private string structuredValidationSummary = "Structured output has not been validated.";
    private string structuredValidationOutputSha256 = string.Empty;
    private string structuredValidationSchemaSha256 = string.Empty;
    /// <summary>
    /// Starts as the name of the session-state enum's default value; ApplyWorkerStart and
    /// ApplyWorkerTerminalDisplay replace it.
    /// </summary>
    private string workerSessionState = default(LocalModelWorkerSessionState).ToString();
    private string workerSessionId = string.Empty;
    private string workerSessionRuntimeEvidenceReceiptSha256 = string.Empty;
    private string workerSessionRuntimeOffloadPreference = LocalModelRuntimeOffloadPreference.Auto.ToString();
    private string workerSessionRuntimeOffloadMode = LocalModelRuntimeOffloadMode.Unavailable.ToString();
    private string workerSessionPreferredBackendId = string.Empty;
    private string workerSessionPreferredDeviceId = string.Empty;
    private string workerSessionManifestEvidenceReceiptSha256 = string.Empty;
    private string workerSessionEngineManifestSha256 = string.Empty;
    private string workerSessionEngineExecutableSha256 = string.Empty;
    private string workerSessionRegistryPath = string.Empty;
    /// <summary>
    /// "None" marks that no terminal event has been applied; ApplyWorkerStart writes it back for
    /// each new session.
    /// </summary>
    private string workerSessionTerminalKind = "None";
    private string workerSmokeEvidenceSummary = "No local worker smoke evidence recorded.";
    private string generatedTextPreview = string.Empty;
    private string workerStreamProgressSummary = "No local worker stream is active.";
    private string ggufWorkerPackageEvidenceSummary = "GGUF worker package evidence has not been loaded.";
    private string ggufWorkerEngineRootDirectory = string.Empty;
    private string ggufWorkerManifestEvidenceReceiptSha256 = string.Empty;
    private string ggufWorkerEngineManifestSha256 = string.Empty;
    private string ggufWorkerEngineExecutableSha256 = string.Empty;
    private string ggufWorkerFileInventorySha256 = string.Empty;

    /// <summary>
    /// Shared by profile setup, turn results and provider turn starts; each writer clears it first,
    /// so it shows only the latest writer's list. The Display names give label text through data
    /// annotations.
    /// </summary>
    [Display(Name = "Findings")]
    public ObservableCollection<string> Findings { get; } = [];

    /// <summary>
    /// Per-session log: seeded with the worker start findings, then one "Kind: Content" line per
    /// streamed event, e.g. "Token: Hello".
    /// </summary>
    [Display(Name = "Worker Events")]
    public ObservableCollection<string> WorkerEvents { get; } = [];

    /// <summary>
    /// Findings of the terminal event, replaced each time the terminal display is rebuilt.
    /// </summary>
    [Display(Name = "Worker Terminal Findings")]
    public ObservableCollection<string> WorkerTerminalFindings { get; } = [];

    [Display(Name = "GGUF Worker Package Findings")]
    public ObservableCollection<string> GgufWorkerPackageFindings { get; } = [];

    [Display(Name = "Structured Validation Errors")]
    public ObservableCollection<string> StructuredValidationErrors { get; } = [];

    /// <summary>
    /// Holds only the verified entries chosen by the model selection projection, rebuilt on every
    /// registry load and model switch.
    /// </summary>
    [Display(Name = "Model Entries")]
    public ObservableCollection<LocalModelRegistryEntry> ModelEntries { get; } = [];

    /// <summary>
    /// Three bindings offered for the local API; choosing anything but Disabled also marks the
    /// request as user-approved for the local API in BuildProviderRequest.
    /// </summary>
    [Display(Name = "Local API Binding Choices")]
    public ObservableCollection<LocalModelLocalApiBinding> LocalApiBindingChoices { get; } =
    [
        LocalModelLocalApiBinding.Disabled,
        LocalModelLocalApiBinding.Loopback127001,
        LocalModelLocalApiBinding.NamedPipe,
    ];

    /// <summary>
    /// Four offload preferences; the chosen one is sent with each request, and the plan returned
    /// with the turn reports its mode separately.
    /// </summary>
    [Display(Name = "Runtime Offload Preference Choices")]
    public ObservableCollection<LocalModelRuntimeOffloadPreference> RuntimeOffloadPreferenceChoices { get; } =
    [
        LocalModelRuntimeOffloadPreference.Auto,
        LocalModelRuntimeOffloadPreference.CpuOnly,
        LocalModelRuntimeOffloadPreference.GpuPreferred,
        LocalModelRuntimeOffloadPreference.GpuRequired,
    ];

    /// <summary>
    /// Stores the services, reads each storage path once so the page can show them before any turn,
    /// wires the commands and loads GGUF package evidence synchronously. The model registry and
    /// memory-profile readiness are not loaded here; they wait for RefreshModelsAsync or a turn.
    /// Only the setup, prepare-turn and stream-cancel commands get CanExecute predicates, which is
    /// why NotifyChatActionStateChanged refreshes exactly those three.
    /// </summary>
    public ChatViewModel(
        ILocalChatSessionService chatSessionService,
        ILocalModelIntakeService modelIntakeService,
        ILocalModelWorkerHostManager workerHostManager,
        ILocalModelProviderSdk providerSdk,
        ILocalModelWorkerEngineAvailability workerEngineAvailability,
        ISolveliaMemoryPackageService memoryPackageService,
        IDesktopAppInstanceContext appInstanceContext,
        IUtcClock clock)
    {
        this.chatSessionService = chatSessionService;
        this.modelIntakeService = modelIntakeService;
        this.workerHostManager = workerHostManager;
        this.providerSdk = providerSdk;
        this.workerEngineAvailability = workerEngineAvailability;
        this.memoryPackageService = memoryPackageService;
        this.appInstanceContext = appInstanceContext;
        this.clock = clock;
        // Captured now; ApplyTurnResult asks the service again only for a path that is still
        // blank.
        episodicLedgerPath = chatSessionService.GetEpisodicLedgerPath();
        semanticMemoryIndexPath = chatSessionService.GetSemanticMemoryIndexPath();
        memoryArchivePath = chatSessionService.GetMemoryArchivePath();
        memoryCompactionPath = chatSessionService.GetMemoryCompactionPath();
        workerSessionRegistryPath = workerHostManager.GetSessionRegistryPath();
        RefreshModelsCommand = new AsyncRelayCommand(RefreshModelsAsync);
        // Setup is offered only while no profile is ready and nothing else runs;
        // LocalChatProfileSetupEnabled holds the rule.
        SetUpLocalChatProfileCommand = new AsyncRelayCommand(SetUpLocalChatProfileAsync, () => LocalChatProfileSetupEnabled);
        SwitchModelCommand = new AsyncRelayCommand(SwitchModelAsync);
        // CanPrepareTurn serves both as the Enter command's CanExecute and as
        // ChatSubmissionEnabled, so the button and the label always agree.
        PrepareTurnCommand = new AsyncRelayCommand(PrepareTurnAsync, CanPrepareTurn);
        CancelPreparedTurnCommand = new AsyncRelayCommand(CancelPreparedTurnAsync);
        CancelWorkerStreamCommand = new AsyncRelayCommand(CancelWorkerStreamAsync, () => WorkerStreamActive);
        ValidateStructuredOutputCommand = new AsyncRelayCommand(ValidateStructuredOutputAsync);
        // Runs synchronously, so the GGUF evidence properties already hold service values when the
        // view first binds.
        RefreshWorkerPackageEvidence();
    }

    [Display(Name = "Refresh Models Command")]
    public IAsyncRelayCommand RefreshModelsCommand { get; }

    [Display(Name = "Set Up Local Chat Profile Command")]
    public IAsyncRelayCommand SetUpLocalChatProfileCommand { get; }

    [Display(Name = "Switch Model Command")]
    public IAsyncRelayCommand SwitchModelCommand { get; }

    [Display(Name = "Prepare Turn Command")]
    public IAsyncRelayCommand PrepareTurnCommand { get; }

    [Display(Name = "Cancel Prepared Turn Command")]
    public IAsyncRelayCommand CancelPreparedTurnCommand { get; }

    [Display(Name = "Cancel Worker Stream Command")]
    public IAsyncRelayCommand CancelWorkerStreamCommand { get; }

    [Display(Name = "Validate Structured Output Command")]
    public IAsyncRelayCommand ValidateStructuredOutputCommand { get; }

    /// <summary>
    /// A change also raises SelectedModelSummary, which is computed from the selection and has no
    /// field of its own.
    /// </summary>
    [Display(Name = "Selected Model Entry")]
    public LocalModelRegistryEntry? SelectedModelEntry
    {
        get => selectedModelEntry;
        set
        {
            if (SetProperty(ref selectedModelEntry, value))
            {
                OnPropertyChanged(nameof(SelectedModelSummary));
            }
        }
    }

    [Display(Name = "Selected Model Summary")]
    public string SelectedModelSummary => LocalChatModelSelectionDisplayProjection.CreateSelectedModelSummary(SelectedModelEntry);

    /// <summary>
    /// Each change re-evaluates the idle status and the command state, so typing the first
    /// character can enable Enter once a model and memory profile are ready.
    /// </summary>
    [Display(Name = "Prompt Text")]
    public string PromptText
    {
        get => promptText;
        set
        {
            if (SetProperty(ref promptText, value ?? string.Empty))
            {
                RefreshIdleChatActionStatus();
                NotifyChatActionStateChanged();
            }
        }
    }

    [Display(Name = "Structured Output Required")]
    public bool StructuredOutputRequired
    {
        get => structuredOutputRequired;
        set => SetProperty(ref structuredOutputRequired, value);
    }

    [Display(Name = "Structured Output Schema JSON")]
    public string StructuredOutputSchemaJson
    {
        get => structuredOutputSchemaJson;
        set => SetProperty(ref structuredOutputSchemaJson, value);
    }

    [Display(Name = "Structured Output JSON")]
    public string StructuredOutputJson
    {
        get => structuredOutputJson;
        set => SetProperty(ref structuredOutputJson, value);
    }

    [Display(Name = "Requested Local API Binding")]
    public LocalModelLocalApiBinding RequestedLocalApiBinding
    {
        get => requestedLocalApiBinding;
        set => SetProperty(ref requestedLocalApiBinding, value);
    }

    [Display(Name = "Runtime Offload Preference")]
    public LocalModelRuntimeOffloadPreference RuntimeOffloadPreference
    {
        get => runtimeOffloadPreference;
        set => SetProperty(ref runtimeOffloadPreference, value);
    }

    /// <summary>
    /// Backend and device ids are trimmed, so "  dev1 " is stored and sent as "dev1"; null becomes
    /// empty.
    /// </summary>
    [Display(Name = "Runtime Preferred Backend ID")]
    public string RuntimePreferredBackendId
    {
        get => runtimePreferredBackendId;
        set => SetProperty(ref runtimePreferredBackendId, (value ?? string.Empty).Trim());
    }

    [Display(Name = "Runtime Preferred Device ID")]
    public string RuntimePreferredDeviceId
    {
        get => runtimePreferredDeviceId;
        set => SetProperty(ref runtimePreferredDeviceId, (value ?? string.Empty).Trim());
    }

    /// <summary>
    /// The local API properties are set only by ApplyLocalApiStatus and by
    /// CloseLocalApiAfterWorkerStreamEnd, which forces them back to disabled when a stream ends.
    /// </summary>
    [Display(Name = "Local API Enabled")]
    public bool LocalApiEnabled
    {
        get => localApiEnabled;
        private set => SetProperty(ref localApiEnabled, value);
    }

    [Display(Name = "Local API Binding")]
    public LocalModelLocalApiBinding LocalApiBinding
    {
        get => localApiBinding;
        private set => SetProperty(ref localApiBinding, value);
    }

    [Display(Name = "Local API Status Summary")]
    public string LocalApiStatusSummary
    {
        get => localApiStatusSummary;
        private set => SetProperty(ref localApiStatusSummary, value);
    }

    [Display(Name = "Temperature")]
    public double Temperature
    {
        get => temperature;
        set => SetProperty(ref temperature, value);
    }

    [Display(Name = "Top P")]
    public double TopP
    {
        get => topP;
        set => SetProperty(ref topP, value);
    }

    [Display(Name = "Top K")]
    public int TopK
    {
        get => topK;
        set => SetProperty(ref topK, value);
    }

    [Display(Name = "Maximum Output Tokens")]
    public int MaximumOutputTokens
    {
        get => maximumOutputTokens;
        set => SetProperty(ref maximumOutputTokens, value);
    }

    [Display(Name = "Repeat Penalty")]
    public double RepeatPenalty
    {
        get => repeatPenalty;
        set => SetProperty(ref repeatPenalty, value);
    }

    [Display(Name = "Context Window Tokens")]
    public int ContextWindowTokens
    {
        get => contextWindowTokens;
        set => SetProperty(ref contextWindowTokens, value);
    }

    /// <summary>
    /// Shown under the label Memory Context Characters; it reaches the request through the
    /// context-selection policy as the prompt assembly budget.
    /// </summary>
    [Display(Name = "Memory Context Characters")]
    public int PromptAssemblyBudgetCharacters
    {
        get => promptAssemblyBudgetCharacters;
        set => SetProperty(ref promptAssemblyBudgetCharacters, value);
    }

    [Display(Name = "Include Long Term Wiki Memory")]
    public bool IncludeLongTermWikiMemory
    {
        get => includeLongTermWikiMemory;
        set => SetProperty(ref includeLongTermWikiMemory, value);
    }

    [Display(Name = "Include Registered Local File Context")]
    public bool IncludeRegisteredLocalFileContext
    {
        get => includeRegisteredLocalFileContext;
        set => SetProperty(ref includeRegisteredLocalFileContext, value);
    }

    /// <summary>
    /// Written only inside this class. Each change also raises ChatActionStatus, a read-only alias
    /// of this text.
    /// </summary>
    [Display(Name = "Status Message")]
    public string StatusMessage
    {
        get => statusMessage;
        private set
        {
            if (SetProperty(ref statusMessage, value))
            {
                OnPropertyChanged(nameof(ChatActionStatus));
            }
        }
    }

    [Display(Name = "Chat Action Status")]
    public string ChatActionStatus => StatusMessage;

    /// <summary>
    /// Joins three computed texts for assistive technology; idle and ready it reads "Enter. Ready -
    /// follow-up allowed. Follow-up allowed: Enter runs the verified local model locally."
    /// </summary>
    [Display(Name = "Enter Button Automation Name")]
    public string EnterButtonAutomationName => $"{EnterButtonText}. {ChatActionStateText}. {FollowUpStatusText}";

    /// <summary>
    /// Busy flags are checked before ChatSubmissionEnabled: while a turn or stream runs it reads
    /// "Thinking - local model is working", otherwise it reports whether Enter may run.
    /// </summary>
    [Display(Name = "Chat Action State Text")]
    public string ChatActionStateText
        => TurnInProgress || WorkerStreamActive
            ? "Thinking - local model is working"
            : ChatSubmissionEnabled
                ? "Ready - follow-up allowed"
                : "Enter disabled";

    [Display(Name = "Follow Up Allowed")]
    public bool FollowUpAllowed => ChatSubmissionEnabled;

    /// <summary>
    /// While busy, the start time is shown in local time with the current culture; under an English
    /// (US) culture a start at 15:04:05 local reads "Started 3:04:05 PM." When idle but not ready,
    /// it gives the same reason text as BuildEnterDisabledStatus.
    /// </summary>
    [Display(Name = "Follow Up Status Text")]
    public string FollowUpStatusText
        => TurnInProgress || WorkerStreamActive
            ? activeTurnStartedAtUtc is { } startedAt
                ? $"Follow-up disabled while the local model is thinking. Started {startedAt.ToLocalTime().ToString("h:mm:ss tt", CultureInfo.CurrentCulture)}."
                : "Follow-up disabled while the local model is thinking."
            : ChatSubmissionEnabled
                ? "Follow-up allowed: Enter runs the verified local model locally."
                : BuildEnterDisabledStatus();

    [Display(Name = "Model Selection Status")]
    public string ModelSelectionStatus
    {
        get => modelSelectionStatus;
        private set => SetProperty(ref modelSelectionStatus, value);
    }

    [Display(Name = "Active Model Entry ID")]
    public string ActiveModelEntryId
    {
        get => activeModelEntryId;
        private set => SetProperty(ref activeModelEntryId, value);
    }

    [Display(Name = "Active Model Name")]
    public string ActiveModelName
    {
        get => activeModelName;
        private set => SetProperty(ref activeModelName, value);
    }

    [Display(Name = "Active Model Summary")]
    public string ActiveModelSummary
    {
        get => activeModelSummary;
        private set => SetProperty(ref activeModelSummary, value);
    }

    /// <summary>
    /// Derived in ApplyModelRegistry from whether an active model entry id exists, not from the
    /// current selection. A change refreshes the idle status and the command state.
    /// </summary>
    [Display(Name = "Chat Input Enabled")]
    public bool ChatInputEnabled
    {
        get => chatInputEnabled;
        private set
        {
            if (SetProperty(ref chatInputEnabled, value))
            {
                RefreshIdleChatActionStatus();
                NotifyChatActionStateChanged();
            }
        }
    }

    /// <summary>
    /// Never stored; bindings see a new value only when NotifyChatActionStateChanged raises this
    /// name.
    /// </summary>
    [Display(Name = "Chat Submission Enabled")]
    public bool ChatSubmissionEnabled => CanPrepareTurn();

    /// <summary>
    /// Written by RefreshSolveliaProfileReadinessAsync and by the setup failure path; a change also
    /// updates the setup button's enabled state and text.
    /// </summary>
    [Display(Name = "SOLVELIA Profile Ready For Worker")]
    public bool SolveliaProfileReadyForWorker
    {
        get => solveliaProfileReadyForWorker;
        private set
        {
            if (SetProperty(ref solveliaProfileReadyForWorker, value))
            {
                OnPropertyChanged(nameof(LocalChatProfileSetupEnabled));
                OnPropertyChanged(nameof(LocalChatProfileSetupButtonText));
                NotifyChatActionStateChanged();
            }
        }
    }

    [Display(Name = "SOLVELIA Profile Status")]
    public string SolveliaProfileStatus
    {
        get => solveliaProfileStatus;
        private set => SetProperty(ref solveliaProfileStatus, value);
    }

    [Display(Name = "Local Chat Profile Setup In Progress")]
    public bool LocalChatProfileSetupInProgress
    {
        get => localChatProfileSetupInProgress;
        private set
        {
            if (SetProperty(ref localChatProfileSetupInProgress, value))
            {
                OnPropertyChanged(nameof(LocalChatProfileSetupEnabled));
                OnPropertyChanged(nameof(LocalChatProfileSetupButtonText));
                NotifyChatActionStateChanged();
            }
        }
    }

    /// <summary>
    /// Setup command's CanExecute: false once a profile is ready, while setup runs, or during a
    /// turn or stream.
    /// </summary>
    [Display(Name = "Local Chat Profile Setup Enabled")]
    public bool LocalChatProfileSetupEnabled
        => !SolveliaProfileReadyForWorker && !LocalChatProfileSetupInProgress && !TurnInProgress && !WorkerStreamActive;

    /// <summary>
    /// In-progress is checked first, so during setup the button reads "Setting up..." whatever the
    /// readiness flag holds.
    /// </summary>
    [Display(Name = "Local Chat Profile Setup Button Text")]
    public string LocalChatProfileSetupButtonText
        => LocalChatProfileSetupInProgress
            ? "Setting up..."
            : SolveliaProfileReadyForWorker
                ? "Memory ready"
                : "Set up chat memory";

    [Display(Name = "Enter Button Text")]
    public string EnterButtonText
        => TurnInProgress || WorkerStreamActive
            ? "Thinking..."
            : "Enter";

    [Display(Name = "Chat Availability Status")]
    public string ChatAvailabilityStatus
    {
        get => chatAvailabilityStatus;
        private set => SetProperty(ref chatAvailabilityStatus, value);
    }

    /// <summary>
    /// The runtime offload properties below are written together by ApplyRuntimeOffloadPlan from
    /// the plan inside a turn result's runtime readiness.
    /// </summary>
    [Display(Name = "Runtime Offload Mode")]
    public string RuntimeOffloadMode
    {
        get => runtimeOffloadMode;
        private set => SetProperty(ref runtimeOffloadMode, value);
    }

    [Display(Name = "Runtime Offload Summary")]
    public string RuntimeOffloadSummary
    {
        get => runtimeOffloadSummary;
        private set => SetProperty(ref runtimeOffloadSummary, value);
    }

    [Display(Name = "Runtime Offload GPU Eligible")]
    public bool RuntimeOffloadGpuEligible
    {
        get => runtimeOffloadGpuEligible;
        private set => SetProperty(ref runtimeOffloadGpuEligible, value);
    }

    [Display(Name = "Runtime Offload Blocks Readiness")]
    public bool RuntimeOffloadBlocksReadiness
    {
        get => runtimeOffloadBlocksReadiness;
        private set => SetProperty(ref runtimeOffloadBlocksReadiness, value);
    }

    [Display(Name = "Runtime Offload Required GPU Memory Bytes")]
    public long RuntimeOffloadRequiredGpuMemoryBytes
    {
        get => runtimeOffloadRequiredGpuMemoryBytes;
        private set => SetProperty(ref runtimeOffloadRequiredGpuMemoryBytes, value);
    }

    [Display(Name = "Runtime Offload Local GPU Memory Bytes")]
    public long RuntimeOffloadLocalGpuMemoryBytes
    {
        get => runtimeOffloadLocalGpuMemoryBytes;
        private set => SetProperty(ref runtimeOffloadLocalGpuMemoryBytes, value);
    }

    [Display(Name = "Runtime Offload Hardware Profile Source")]
    public string RuntimeOffloadHardwareProfileSource
    {
        get => runtimeOffloadHardwareProfileSource;
        private set => SetProperty(ref runtimeOffloadHardwareProfileSource, value);
    }

    [Display(Name = "Runtime Offload Preferred Backend ID")]
    public string RuntimeOffloadPreferredBackendId
    {
        get => runtimeOffloadPreferredBackendId;
        private set => SetProperty(ref runtimeOffloadPreferredBackendId, value);
    }

    [Display(Name = "Runtime Offload Preferred Device ID")]
    public string RuntimeOffloadPreferredDeviceId
    {
        get => runtimeOffloadPreferredDeviceId;
        private set => SetProperty(ref runtimeOffloadPreferredDeviceId, value);
    }

    /// <summary>
    /// Number of verified entries as reported by the model selection projection.
    /// </summary>
    [Display(Name = "Verified Model Count")]
    public int VerifiedModelCount
    {
        get => verifiedModelCount;
        private set => SetProperty(ref verifiedModelCount, value);
    }

    /// <summary>
    /// Name of the outcome enum value of the last applied turn result; it starts as Blocked.
    /// </summary>
    [Display(Name = "Outcome")]
    public string Outcome
    {
        get => outcome;
        private set => SetProperty(ref outcome, value);
    }

    [Display(Name = "Worker Contract")]
    public string WorkerContract
    {
        get => workerContract;
        private set => SetProperty(ref workerContract, value);
    }

    [Display(Name = "Prompt SHA 256")]
    public string PromptSha256
    {
        get => promptSha256;
        private set => SetProperty(ref promptSha256, value);
    }

    [Display(Name = "Context Summary")]
    public string ContextSummary
    {
        get => contextSummary;
        private set => SetProperty(ref contextSummary, value);
    }

    [Display(Name = "Prepared Sampling Context Receipt")]
    public string PreparedSamplingContextReceipt
    {
        get => preparedSamplingContextReceipt;
        private set => SetProperty(ref preparedSamplingContextReceipt, value);
    }

    [Display(Name = "Prompt Assembly Summary")]
    public string AssemblySummary
    {
        get => assemblySummary;
        private set => SetProperty(ref assemblySummary, value);
    }

    /// <summary>
    /// The paths, summaries and counts of the four memory stores are refreshed from each turn
    /// result; a count of zero turns the matching summary into a "not active for this turn"
    /// message.
    /// </summary>
    [Display(Name = "Episodic Ledger Path")]
    public string EpisodicLedgerPath
    {
        get => episodicLedgerPath;
        private set => SetProperty(ref episodicLedgerPath, value);
    }

    [Display(Name = "Episodic Ledger Summary")]
    public string EpisodicLedgerSummary
    {
        get => episodicLedgerSummary;
        private set => SetProperty(ref episodicLedgerSummary, value);
    }

    [Display(Name = "Episodic Ledger Record Count")]
    public int EpisodicLedgerRecordCount
    {
        get => episodicLedgerRecordCount;
        private set => SetProperty(ref episodicLedgerRecordCount, value);
    }

    [Display(Name = "Semantic Memory Index Path")]
    public string SemanticMemoryIndexPath
    {
        get => semanticMemoryIndexPath;
        private set => SetProperty(ref semanticMemoryIndexPath, value);
    }

    [Display(Name = "Semantic Memory Summary")]
    public string SemanticMemorySummary
    {
        get => semanticMemorySummary;
        private set => SetProperty(ref semanticMemorySummary, value);
    }

    [Display(Name = "Semantic Memory Entry Count")]
    public int SemanticMemoryEntryCount
    {
        get => semanticMemoryEntryCount;
        private set => SetProperty(ref semanticMemoryEntryCount, value);
    }

    [Display(Name = "Memory Archive Path")]
    public string MemoryArchivePath
    {
        get => memoryArchivePath;
        private set => SetProperty(ref memoryArchivePath, value);
    }

    [Display(Name = "Memory Archive Summary")]
    public string MemoryArchiveSummary
    {
        get => memoryArchiveSummary;
        private set => SetProperty(ref memoryArchiveSummary, value);
    }

    [Display(Name = "Memory Archive Record Count")]
    public int MemoryArchiveRecordCount
    {
        get => memoryArchiveRecordCount;
        private set => SetProperty(ref memoryArchiveRecordCount, value);
    }

    [Display(Name = "Memory Compaction Path")]
    public string MemoryCompactionPath
    {
        get => memoryCompactionPath;
        private set => SetProperty(ref memoryCompactionPath, value);
    }

    [Display(Name = "Memory Compaction Summary")]
    public string MemoryCompactionSummary
    {
        get => memoryCompactionSummary;
        private set => SetProperty(ref memoryCompactionSummary, value);
    }

    [Display(Name = "Memory Compaction Record Count")]
    public int MemoryCompactionRecordCount
    {
        get => memoryCompactionRecordCount;
        private set => SetProperty(ref memoryCompactionRecordCount, value);
    }

    [Display(Name = "Assembly Source Count")]
    public int AssemblySourceCount
    {
        get => assemblySourceCount;
        private set => SetProperty(ref assemblySourceCount, value);
    }

    [Display(Name = "Assembly Included Source Count")]
    public int AssemblyIncludedSourceCount
    {
        get => assemblyIncludedSourceCount;
        private set => SetProperty(ref assemblyIncludedSourceCount, value);
    }

    [Display(Name = "Assembly Compacted Source Count")]
    public int AssemblyCompactedSourceCount
    {
        get => assemblyCompactedSourceCount;
        private set => SetProperty(ref assemblyCompactedSourceCount, value);
    }

    [Display(Name = "Required Persona Included")]
    public bool RequiredPersonaIncluded
    {
        get => requiredPersonaIncluded;
        private set => SetProperty(ref requiredPersonaIncluded, value);
    }

    [Display(Name = "Streaming Enabled")]
    public bool StreamingEnabled
    {
        get => streamingEnabled;
        private set => SetProperty(ref streamingEnabled, value);
    }

    [Display(Name = "Cancellation Enabled")]
    public bool CancellationEnabled
    {
        get => cancellationEnabled;
        private set => SetProperty(ref cancellationEnabled, value);
    }

    [Display(Name = "Structured Output Validation Enabled")]
    public bool StructuredOutputValidationEnabled
    {
        get => structuredOutputValidationEnabled;
        private set => SetProperty(ref structuredOutputValidationEnabled, value);
    }

    /// <summary>
    /// Set only by ValidateStructuredOutputAsync; these fields describe the last validation run,
    /// not the last turn.
    /// </summary>
    [Display(Name = "Structured Validation Valid")]
    public bool StructuredValidationValid
    {
        get => structuredValidationValid;
        private set => SetProperty(ref structuredValidationValid, value);
    }

    [Display(Name = "Structured Validation Summary")]
    public string StructuredValidationSummary
    {
        get => structuredValidationSummary;
        private set => SetProperty(ref structuredValidationSummary, value);
    }

    [Display(Name = "Structured Validation Output SHA 256")]
    public string StructuredValidationOutputSha256
    {
        get => structuredValidationOutputSha256;
        private set => SetProperty(ref structuredValidationOutputSha256, value);
    }

    [Display(Name = "Structured Validation Schema SHA 256")]
    public string StructuredValidationSchemaSha256
    {
        get => structuredValidationSchemaSha256;
        private set => SetProperty(ref structuredValidationSchemaSha256, value);
    }

    /// <summary>
    /// Worker session fields are filled by ApplyWorkerStart when a session starts, then by
    /// ApplyWorkerTerminalDisplay and RefreshWorkerSessionEvidenceAsync after a terminal event.
    /// </summary>
    [Display(Name = "Worker Session State")]
    public string WorkerSessionState
    {
        get => workerSessionState;
        private set => SetProperty(ref workerSessionState, value);
    }

    [Display(Name = "Worker Session ID")]
    public string WorkerSessionId
    {
        get => workerSessionId;
        private set => SetProperty(ref workerSessionId, value);
    }

    [Display(Name = "Worker Session Runtime Evidence Receipt SHA 256")]
    public string WorkerSessionRuntimeEvidenceReceiptSha256
    {
        get => workerSessionRuntimeEvidenceReceiptSha256;
        private set => SetProperty(ref workerSessionRuntimeEvidenceReceiptSha256, value);
    }

    [Display(Name = "Worker Session Runtime Offload Preference")]
    public string WorkerSessionRuntimeOffloadPreference
    {
        get => workerSessionRuntimeOffloadPreference;
        private set => SetProperty(ref workerSessionRuntimeOffloadPreference, value);
    }

    [Display(Name = "Worker Session Runtime Offload Mode")]
    public string WorkerSessionRuntimeOffloadMode
    {
        get => workerSessionRuntimeOffloadMode;
        private set => SetProperty(ref workerSessionRuntimeOffloadMode, value);
    }

    [Display(Name = "Worker Session Preferred Backend ID")]
    public string WorkerSessionPreferredBackendId
    {
        get => workerSessionPreferredBackendId;
        private set => SetProperty(ref workerSessionPreferredBackendId, value);
    }

    [Display(Name = "Worker Session Preferred Device ID")]
    public string WorkerSessionPreferredDeviceId
    {
        get => workerSessionPreferredDeviceId;
        private set => SetProperty(ref workerSessionPreferredDeviceId, value);
    }

    [Display(Name = "Worker Session Manifest Evidence Receipt SHA 256")]
    public string WorkerSessionManifestEvidenceReceiptSha256
    {
        get => workerSessionManifestEvidenceReceiptSha256;
        private set => SetProperty(ref workerSessionManifestEvidenceReceiptSha256, value);
    }

    [Display(Name = "Worker Session Engine Manifest SHA 256")]
    public string WorkerSessionEngineManifestSha256
    {
        get => workerSessionEngineManifestSha256;
        private set => SetProperty(ref workerSessionEngineManifestSha256, value);
    }

    [Display(Name = "Worker Session Engine Executable SHA 256")]
    public string WorkerSessionEngineExecutableSha256
    {
        get => workerSessionEngineExecutableSha256;
        private set => SetProperty(ref workerSessionEngineExecutableSha256, value);
    }

    [Display(Name = "Worker Session Registry Path")]
    public string WorkerSessionRegistryPath
    {
        get => workerSessionRegistryPath;
        private set => SetProperty(ref workerSessionRegistryPath, value);
    }

    [Display(Name = "Worker Session Terminal Kind")]
    public string WorkerSessionTerminalKind
    {
        get => workerSessionTerminalKind;
        private set => SetProperty(ref workerSessionTerminalKind, value);
    }

    [Display(Name = "Worker Smoke Evidence Summary")]
    public string WorkerSmokeEvidenceSummary
    {
        get => workerSmokeEvidenceSummary;
        private set => SetProperty(ref workerSmokeEvidenceSummary, value);
    }

    [Display(Name = "Worker Session Prompt Text Persisted")]
    public bool WorkerSessionPromptTextPersisted
    {
        get => workerSessionPromptTextPersisted;
        private set => SetProperty(ref workerSessionPromptTextPersisted, value);
    }

    [Display(Name = "Worker Session Generated Text Persisted")]
    public bool WorkerSessionGeneratedTextPersisted
    {
        get => workerSessionGeneratedTextPersisted;
        private set => SetProperty(ref workerSessionGeneratedTextPersisted, value);
    }

    /// <summary>
    /// Grows by each token event's content during a stream and is emptied only when a new worker
    /// session starts.
    /// </summary>
    [Display(Name = "Generated Text Preview")]
    public string GeneratedTextPreview
    {
        get => generatedTextPreview;
        private set => SetProperty(ref generatedTextPreview, value);
    }

    /// <summary>
    /// Stream counters are zeroed by ApplyWorkerStart and again at the start of
    /// StreamProviderTurnAsync.
    /// </summary>
    [Display(Name = "Worker Event Count")]
    public int WorkerEventCount
    {
        get => workerEventCount;
        private set => SetProperty(ref workerEventCount, value);
    }

    [Display(Name = "Worker Token Event Count")]
    public int WorkerTokenEventCount
    {
        get => workerTokenEventCount;
        private set => SetProperty(ref workerTokenEventCount, value);
    }

    [Display(Name = "Worker Streamed Character Count")]
    public int WorkerStreamedCharacterCount
    {
        get => workerStreamedCharacterCount;
        private set => SetProperty(ref workerStreamedCharacterCount, value);
    }

    [Display(Name = "Worker Stream Progress Summary")]
    public string WorkerStreamProgressSummary
    {
        get => workerStreamProgressSummary;
        private set => SetProperty(ref workerStreamProgressSummary, value);
    }

    /// <summary>
    /// Raising the command and label notifications on each change keeps Enter and Cancel Stream in
    /// step with the stream's lifetime.
    /// </summary>
    [Display(Name = "Worker Stream Active")]
    public bool WorkerStreamActive
    {
        get => workerStreamActive;
        private set
        {
            if (SetProperty(ref workerStreamActive, value))
            {
                NotifyChatActionStateChanged();
            }
        }
    }

    /// <summary>
    /// True from the moment PrepareTurnAsync passes its guards until it exits. It blocks Enter and
    /// setup, and it keeps RefreshIdleChatActionStatus from overwriting progress text.
    /// </summary>
    [Display(Name = "Turn In Progress")]
    public bool TurnInProgress
    {
        get => turnInProgress;
        private set
        {
            if (SetProperty(ref turnInProgress, value))
            {
                NotifyChatActionStateChanged();
            }
        }
    }

    /// <summary>
    /// Set just before the stream token is cancelled; PrepareTurnAsync reads it to decide how to
    /// describe the end of the turn.
    /// </summary>
    [Display(Name = "Worker Cancellation Requested")]
    public bool WorkerCancellationRequested
    {
        get => workerCancellationRequested;
        private set => SetProperty(ref workerCancellationRequested, value);
    }

    /// <summary>
    /// The GGUF package properties mirror the engine-availability status for GgufWorkerContract and
    /// are reloaded by RefreshWorkerPackageEvidence.
    /// </summary>
    [Display(Name = "GGUF Worker Package Evidence Summary")]
    public string GgufWorkerPackageEvidenceSummary
    {
        get => ggufWorkerPackageEvidenceSummary;
        private set => SetProperty(ref ggufWorkerPackageEvidenceSummary, value);
    }

    [Display(Name = "GGUF Worker Engine Available")]
    public bool GgufWorkerEngineAvailable
    {
        get => ggufWorkerEngineAvailable;
        private set => SetProperty(ref ggufWorkerEngineAvailable, value);
    }

    [Display(Name = "GGUF Worker Engine Root Directory")]
    public string GgufWorkerEngineRootDirectory
    {
        get => ggufWorkerEngineRootDirectory;
        private set => SetProperty(ref ggufWorkerEngineRootDirectory, value);
    }

    [Display(Name = "GGUF Worker Manifest Evidence Receipt SHA 256")]
    public string GgufWorkerManifestEvidenceReceiptSha256
    {
        get => ggufWorkerManifestEvidenceReceiptSha256;
        private set => SetProperty(ref ggufWorkerManifestEvidenceReceiptSha256, value);
    }

    [Display(Name = "GGUF Worker Engine Manifest SHA 256")]
    public string GgufWorkerEngineManifestSha256
    {
        get => ggufWorkerEngineManifestSha256;
        private set => SetProperty(ref ggufWorkerEngineManifestSha256, value);
    }

    [Display(Name = "GGUF Worker Engine Executable SHA 256")]
    public string GgufWorkerEngineExecutableSha256
    {
        get => ggufWorkerEngineExecutableSha256;
        private set => SetProperty(ref ggufWorkerEngineExecutableSha256, value);
    }

    [Display(Name = "GGUF Worker File Inventory SHA 256")]
    public string GgufWorkerFileInventorySha256
    {
        get => ggufWorkerFileInventorySha256;
        private set => SetProperty(ref ggufWorkerFileInventorySha256, value);
    }

    [Display(Name = "GGUF Worker File Count")]
    public int GgufWorkerFileCount
    {
        get => ggufWorkerFileCount;
        private set => SetProperty(ref ggufWorkerFileCount, value);
    }

    /// <summary>
    /// Runs one chat turn end to end. The guards come first: an active stream or a failing
    /// CanPrepareTurn leaves without marking the turn busy. It then marks the turn busy, reloads
    /// readiness and models, rechecks that an active model exists, starts the provider turn and
    /// streams it when the start reports streaming readiness. Every exit after TurnInProgress is
    /// set returns it to false and clears the start time, either in an early-exit branch or in the
    /// finally block.
    /// </summary>
    public async Task PrepareTurnAsync()
    {
        // Reloaded first, so the GGUF status shown is current even when the guards below stop the
        // turn.
        RefreshWorkerPackageEvidence();
        // Checked before CanPrepareTurn so the user gets the specific stream-active message
        // instead of the generic disabled reason.
        if (WorkerStreamActive)
        {
            StatusMessage = "Worker stream is already active. Cancel the active stream before preparing another turn.";
            return;
        }

        if (!CanPrepareTurn())
        {
            // Reports the first unmet condition, then re-raises the command and label state so the
            // view reflects that Enter is not allowed.
            StatusMessage = BuildEnterDisabledStatus();
            NotifyChatActionStateChanged();
            return;
        }

        // Setting TurnInProgress disables Enter and setup through its setter before any await, so
        // a second press cannot start another turn while this one prepares.
        TurnInProgress = true;
        // Taken from the injected clock; FollowUpStatusText shows it in local time.
        activeTurnStartedAtUtc = clock.UtcNow();
        StatusMessage = "Thinking... preparing the local model turn.";
        NotifyChatActionStateChanged();
        // Task.Yield resumes later on the captured context, which lets the UI thread process the
        // busy-state notifications and repaint before the slower refresh begins.
        await Task.Yield();
        try
        {
            // ConfigureAwait(true) keeps continuations on the UI context, which the property and
            // collection updates that follow need. While TurnInProgress is true, the
            // ChatInputEnabled setter reached through this refresh leaves the Thinking message in
            // place.
            await RefreshModelsAsync(false).ConfigureAwait(true);
        }
        catch (Exception exception)
        {
            // A failed refresh ends the turn here, so no provider call is made; only the
            // exception's type name is shown.
            StatusMessage = $"Local model turn failed before a response ({exception.GetType().Name}). Follow-up is available after the issue is fixed.";
            activeTurnStartedAtUtc = null;
            TurnInProgress = false;
            NotifyChatActionStateChanged();
            return;
        }
        // The refresh can remove the active model, so the active-model part of CanPrepareTurn is
        // checked again on fresh data.
        if (!ChatInputEnabled)
        {
            // The prompt stays in PromptText either way; the wording only depends on whether any
            // text was typed.
            StatusMessage = string.IsNullOrWhiteSpace(PromptText)
                ? "Type a message, then choose a verified local model before Enter runs."
                : "Your message is saved here. Choose a verified local model before Enter runs.";
            TurnInProgress = false;
            activeTurnStartedAtUtc = null;
            return;
        }

        try
        {
            // Same pattern as above: set the text, notify, then yield so the new status appears
            // before the provider call.
            StatusMessage = "Thinking... starting the verified local worker.";
            NotifyChatActionStateChanged();
            await Task.Yield();
            // false marks a normal request; CancelPreparedTurnAsync sends the same request shape
            // with true.
            var providerRequest = BuildProviderRequest(false);
            // One request object serves both the start and the stream, so both see the same
            // settings even if the user edits controls in between.
            var startedTurn = await providerSdk.StartTurnAsync(providerRequest, clock.UtcNow()).ConfigureAwait(true);
            // Applies the turn result, local API status, findings and, when present, the worker
            // session start, which also resets the stream counters and event log.
            ApplyProviderTurnStart(startedTurn);
            if (startedTurn.StreamingReady)
            {
                // The stream call owns WorkerStreamActive and the cancellation source for its
                // duration; afterwards the status is summarised from the stored terminal event and
                // the cancellation flag.
                await StreamProviderTurnAsync(startedTurn, providerRequest).ConfigureAwait(true);
                StatusMessage = LocalChatWorkerLiveStatusProjection.CreatePostStreamStatus(
                    latestWorkerTerminalEvent,
                    WorkerCancellationRequested);
                return;
            }

            // Not streaming is not an exception path: the start outcome picks the text, e.g.
            // WorkerStartBlocked gives the verified-evidence message.
            StatusMessage = BuildProviderTurnNotStreamingStatus(startedTurn);
            return;
        }
        catch (Exception exception)
        {
            // The cancellation flag picks the wording, so an exception raised after the user
            // pressed Cancel Stream is reported as a cancellation rather than a failure.
            StatusMessage = WorkerCancellationRequested
                ? "Generation cancelled. Follow-up is available when the local model is ready."
                : $"Local model turn failed before a response ({exception.GetType().Name}). Follow-up is available after the issue is fixed.";
            return;
        }
        finally
        {
            // Runs for the streaming, non-streaming and exception exits of the second try alike.
            activeTurnStartedAtUtc = null;
            TurnInProgress = false;
            NotifyChatActionStateChanged();
        }
    }

    /// <summary>
    /// Refreshes readiness and the registry, then sends the provider a request flagged
    /// CancellationRequestedByUser and applies its start result through the normal path, so the
    /// page shows whatever cancelled state the provider returns. It does not touch an active
    /// stream; CancelWorkerStreamAsync handles that.
    /// </summary>
    public async Task CancelPreparedTurnAsync()
    {
        await RefreshModelsAsync(false).ConfigureAwait(true);
        var request = BuildProviderRequest(true);
        var cancelledTurn = await providerSdk.StartTurnAsync(request, clock.UtcNow()).ConfigureAwait(true);
        ApplyProviderTurnStart(cancelledTurn);
    }

    /// <summary>
    /// Synchronous work wrapped as a completed task to fit the async command. It needs both a live
    /// cancellation source and an active stream; otherwise it only reports that nothing is running.
    /// </summary>
    public Task CancelWorkerStreamAsync()
    {
        if (activeWorkerStreamCancellation is null || !WorkerStreamActive)
        {
            StatusMessage = "No active worker stream is running.";
            return Task.CompletedTask;
        }

        // The flag is set before Cancel so any code reacting to the cancellation already sees the
        // request recorded.
        WorkerCancellationRequested = true;
        activeWorkerStreamCancellation.Cancel();
        // Counts are written with invariant culture, e.g. "after 12 token event(s), 57 streamed
        // character(s)."
        WorkerStreamProgressSummary = $"Worker stream cancellation requested after {WorkerTokenEventCount.ToString(CultureInfo.InvariantCulture)} token event(s), {WorkerStreamedCharacterCount.ToString(CultureInfo.InvariantCulture)} streamed character(s).";
        StatusMessage = WorkerStreamProgressSummary;
        NotifyChatActionStateChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// The public command path passes true, so a user refresh also rewrites ModelSelectionStatus;
    /// internal callers pass false and leave it alone.
    /// </summary>
    public Task RefreshModelsAsync() => RefreshModelsAsync(true);

    /// <summary>
    /// Loads the built-in chat profile for this app instance, then takes readiness only from a full
    /// refresh. It returns at once when setup is running or a profile is already ready, after
    /// refreshing the idle status.
    /// </summary>
    public async Task SetUpLocalChatProfileAsync()
    {
        if (LocalChatProfileSetupInProgress || SolveliaProfileReadyForWorker)
        {
            RefreshIdleChatActionStatus();
            return;
        }

        // Setting this flag disables the setup command through its setter before the first await,
        // so repeated clicks cannot start two setups.
        LocalChatProfileSetupInProgress = true;
        StatusMessage = "Setting up local chat memory...";

        try
        {
            // The current app instance id is passed in, so the loaded profile is tied to the same
            // instance that RefreshSolveliaProfileReadinessAsync later looks for.
            var result = await memoryPackageService.EnsureBuiltInLocalChatProfileLoadedAsync(
                clock.UtcNow(),
                appInstanceContext.CurrentAppInstanceId).ConfigureAwait(true);

            // Setup findings replace whatever the last turn left in Findings.
            Findings.Clear();
            foreach (var finding in result.Findings)
            {
                Findings.Add(finding);
            }

            // Readiness comes from reloading the registry, not from the setup result.
            // SolveliaProfileReadyForWorker is therefore set by the same rules as any other refresh.
            await RefreshModelsAsync(false).ConfigureAwait(true);
            // On success the status is the normal Enter reason, computed after the refresh so it
            // reflects the new readiness; otherwise the service's own message is shown.
            StatusMessage = result.Outcome == SolveliaMemoryPackageOutcome.Success
                ? BuildEnterDisabledStatus()
                : result.Message;
        }
        catch (Exception exception)
        {
            // An exception leaves readiness false even if the refresh inside this call had already
            // set it true before a later step threw.
            SolveliaProfileReadyForWorker = false;
            SolveliaProfileStatus = $"Local chat memory setup failed before profile readiness could be proven: {exception.GetType().Name}.";
            StatusMessage = SolveliaProfileStatus;
        }
        finally
        {
            // Clears the busy flag and refreshes all labels and commands whether setup succeeded,
            // reported a failure or threw.
            LocalChatProfileSetupInProgress = false;
            NotifyChatActionStateChanged();
        }
    }

    /// <summary>
    /// Activates the selected model. A readiness projection first decides whether the selection may
    /// become active; if not, only the selection status text changes and no service call is made.
    /// After activation the returned registry is applied with the activated entry as the preferred
    /// selection.
    /// </summary>
    public async Task SwitchModelAsync()
    {
        var readiness = LocalChatModelSwitchReadinessProjection.Create(SelectedModelEntry);
        if (!readiness.CanSwitchActiveModel)
        {
            ModelSelectionStatus = readiness.StatusText;
            return;
        }

        // The entry id, current time and a fixed reason text are passed to the intake service.
        var result = await modelIntakeService.ActivateAsync(
            readiness.EntryId,
            clock.UtcNow(),
            "Desktop Chat page model switch.").ConfigureAwait(true);
        // Passing the activated id keeps that entry preferred when the list is rebuilt;
        // ApplyModelRegistry also recomputes ChatInputEnabled from the new active entry.
        ApplyModelRegistry(result.Registry, readiness.EntryId);
        ModelSelectionStatus = LocalChatModelSwitchCompletionStatusProjection.Create(result).StatusText;
    }

    /// <summary>
    /// Sends the two editable JSON texts to the chat session service and copies the verdict, both
    /// hashes and the error list to the page. It works on those properties only, independent of any
    /// turn or generated text.
    /// </summary>
    public async Task ValidateStructuredOutputAsync()
    {
        var result = await chatSessionService.ValidateStructuredOutputAsync(
            new LocalStructuredOutputValidationRequest
            {
                OutputJson = StructuredOutputJson,
                SchemaJson = StructuredOutputSchemaJson
            },
            clock.UtcNow()).ConfigureAwait(true);

        StructuredValidationValid = result.Valid;
        // E.g. three errors give "Structured output blocked with 3 error(s)."
        StructuredValidationSummary = result.Valid
            ? "Structured output passed local validation."
            : $"Structured output blocked with {result.Errors.Count} error(s).";
        StructuredValidationOutputSha256 = result.OutputSha256;
        StructuredValidationSchemaSha256 = result.SchemaSha256;
        // The error list is replaced on every run, so a passing run leaves it empty unless the
        // service returns errors with a valid result.
        StructuredValidationErrors.Clear();
        foreach (var error in result.Errors)
        {
            StructuredValidationErrors.Add(error);
        }
    }

    /// <summary>
    /// Snapshots the current settings into a provider request. Runtime and worker start approvals
    /// are always true for requests from this page. Local API approval follows the chosen binding:
    /// Loopback127001 or NamedPipe gives true, Disabled gives false. Context flags and budget come
    /// from the execution policy rather than straight from the properties, and inclusion of loaded
    /// profile memory is decided only by that policy.
    /// </summary>
    private LocalModelProviderTurnRequest BuildProviderRequest(bool cancellationRequested)
    {
        const bool userApprovedRuntimeStart = true;
        const bool userApprovedWorkerStart = true;
        // Read once, so the approval flag and the binding sent cannot disagree within one request.
        var localApiBinding = RequestedLocalApiBinding;
        var contextSelection = LocalChatInteractiveExecutionPolicy.CreateContextSelection(
            PromptAssemblyBudgetCharacters,
            IncludeLongTermWikiMemory,
            IncludeRegisteredLocalFileContext);

        return new LocalModelProviderTurnRequest
        {
            PromptText = PromptText,
            Sampling = new LocalChatSamplingOptions
            {
                Temperature = Temperature,
                TopP = TopP,
                TopK = TopK,
                MaximumOutputTokens = MaximumOutputTokens,
                RepeatPenalty = RepeatPenalty
            },
            ContextWindowTokens = ContextWindowTokens,
            RequestedModelEntryId = SelectedModelEntry?.EntryId ?? string.Empty,
            StructuredOutputRequired = StructuredOutputRequired,
            StructuredOutputSchemaJson = StructuredOutputSchemaJson,
            UserApprovedRuntimeStart = userApprovedRuntimeStart,
            UserApprovedWorkerStart = userApprovedWorkerStart,
            UserApprovedLocalApi = localApiBinding != LocalModelLocalApiBinding.Disabled,
            RequestedLocalApiBinding = localApiBinding,
            RuntimeOffloadPreference = RuntimeOffloadPreference,
            RuntimePreferredBackendId = RuntimePreferredBackendId,
            RuntimePreferredDeviceId = RuntimePreferredDeviceId,
            IncludeLoadedSolveliaProfileMemory = contextSelection.IncludeLoadedSolveliaProfileMemory,
            IncludeLongTermWikiMemory = contextSelection.IncludeLongTermWikiMemory,
            IncludeRegisteredLocalFileContext = contextSelection.IncludeRegisteredLocalFileContext,
            PromptAssemblyBudgetCharacters = contextSelection.PromptAssemblyBudgetCharacters,
            CancellationRequestedByUser = cancellationRequested,
        };
    }

    /// <summary>
    /// Applies a provider start result through a route projection. Order matters: ApplyTurnResult
    /// writes its own status and findings first, and this method then overwrites both with the
    /// projection's, so the provider's view wins. Worker session details are applied last, and only
    /// when the start produced a session.
    /// </summary>
    private void ApplyProviderTurnStart(LocalModelProviderTurnStartResult startedTurn)
    {
        var projection = LocalChatProviderStreamRouteProjection.Create(startedTurn);
        ApplyTurnResult(projection.ChatTurn);
        ApplyLocalApiStatus(projection.LocalApiStatus);
        StatusMessage = projection.StatusMessage;
        Findings.Clear();
        foreach (var finding in projection.Findings)
        {
            Findings.Add(finding);
        }

        if (projection.WorkerSession is not null)
        {
            ApplyWorkerStart(projection.WorkerSession);
        }
    }

    /// <summary>
    /// Copies one turn result onto the page: outcome, contract, prompt hash, capability flags,
    /// local API status, active model, offload plan, context and assembly numbers, memory store
    /// counts, findings and a status. It also stores the result so a later worker start can be
    /// combined with it.
    /// </summary>
    private void ApplyTurnResult(LocalChatTurnResult result)
    {
        preparedTurnResult = result;
        Outcome = result.Outcome.ToString();
        // The contract comes from the worker envelope when one exists, otherwise from runtime
        // readiness.
        WorkerContract = result.WorkerTurnEnvelope?.WorkerContract ?? result.RuntimeReadiness.WorkerContract;
        // Fallback chain: envelope hash, then assembled prompt hash, then empty when neither
        // exists.
        PromptSha256 = result.WorkerTurnEnvelope?.PromptSha256 ?? result.PromptAssembly?.AssembledPromptSha256 ?? string.Empty;
        StreamingEnabled = result.StreamingEnabled;
        CancellationEnabled = result.CancellationEnabled;
        StructuredOutputValidationEnabled = result.StructuredOutputValidationEnabled;
        ApplyLocalApiStatus(LocalChatLocalApiStatusProjection.Create(result));
        // These active model fields and the ones set in ApplyModelRegistry overwrite each other;
        // whichever ran last is shown.
        ActiveModelEntryId = result.RuntimeReadiness.ActiveEntryId;
        ActiveModelName = result.RuntimeReadiness.ModelName;
        ActiveModelSummary = LocalChatModelSelectionDisplayProjection.CreateActiveModelSummary(result.RuntimeReadiness);
        ApplyRuntimeOffloadPlan(result.RuntimeReadiness.RuntimeOffloadPlan);
        var tracking = result.WorkerTurnEnvelope?.ContextTracking;
        // E.g. tracking values 300, 64 and 3732 print "Estimated 300 prompt tokens, 64 reserved
        // output tokens, 3732 remaining."; without an envelope the summary is empty.
        ContextSummary = tracking is null
            ? string.Empty
            : $"Estimated {tracking.EstimatedPromptTokens} prompt tokens, {tracking.ReservedOutputTokens} reserved output tokens, {tracking.RemainingContextTokens} remaining.";
        PreparedSamplingContextReceipt = FormatPreparedSamplingContextReceipt(result.WorkerTurnEnvelope);
        var assembly = result.PromptAssembly;
        AssemblySourceCount = assembly?.SourceCount ?? 0;
        AssemblyIncludedSourceCount = assembly?.IncludedSourceCount ?? 0;
        AssemblyCompactedSourceCount = assembly?.CompactedSourceCount ?? 0;
        RequiredPersonaIncluded = assembly?.RequiredPersonaIncluded ?? false;
        // E.g. 5 sources with 3 included, 1 compacted and the persona present print "Assembly
        // included 3 of 5 source(s), compacted 1, persona included: True."
        AssemblySummary = assembly is null
            ? "Prompt assembly did not run."
            : $"Assembly included {assembly.IncludedSourceCount} of {assembly.SourceCount} source(s), compacted {assembly.CompactedSourceCount}, persona included: {assembly.RequiredPersonaIncluded}.";
        EpisodicLedgerRecordCount = result.EpisodicLedgerRecordCount;
        // A path is asked for again only while it is blank; otherwise the value captured in the
        // constructor stays.
        EpisodicLedgerPath = string.IsNullOrWhiteSpace(EpisodicLedgerPath)
            ? chatSessionService.GetEpisodicLedgerPath()
            : EpisodicLedgerPath;
        EpisodicLedgerSummary = result.EpisodicLedgerRecordCount > 0
            ? $"Episodic ledger contains {result.EpisodicLedgerRecordCount} redacted turn record(s)."
            : "Episodic ledger storage is not active for this turn.";
        SemanticMemoryEntryCount = result.SemanticMemoryEntryCount;
        SemanticMemoryIndexPath = string.IsNullOrWhiteSpace(SemanticMemoryIndexPath)
            ? chatSessionService.GetSemanticMemoryIndexPath()
            : SemanticMemoryIndexPath;
        SemanticMemorySummary = result.SemanticMemoryEntryCount > 0
            ? $"Semantic memory index contains {result.SemanticMemoryEntryCount} source metadata record(s)."
            : "Semantic memory index storage is not active for this turn.";
        MemoryArchiveRecordCount = result.MemoryArchiveRecordCount;
        MemoryArchivePath = string.IsNullOrWhiteSpace(MemoryArchivePath)
            ? chatSessionService.GetMemoryArchivePath()
            : MemoryArchivePath;
        MemoryArchiveSummary = result.MemoryArchiveRecordCount > 0
            ? $"Memory archive contains {result.MemoryArchiveRecordCount} redacted turn record(s)."
            : "Memory archive storage is not active for this turn.";
        MemoryCompactionRecordCount = result.MemoryCompactionRecordCount;
        MemoryCompactionPath = string.IsNullOrWhiteSpace(MemoryCompactionPath)
            ? chatSessionService.GetMemoryCompactionPath()
            : MemoryCompactionPath;
        MemoryCompactionSummary = result.MemoryCompactionRecordCount > 0
            ? $"Memory compaction journal contains {result.MemoryCompactionRecordCount} source metadata record(s)."
            : "Memory compaction storage is not active for this turn.";
        Findings.Clear();
        foreach (var finding in result.Findings)
        {
            Findings.Add(finding);
        }

        // Any outcome other than the three named ones, Blocked included, gives "Turn is blocked.";
        // when called from ApplyProviderTurnStart this text is replaced right after.
        StatusMessage = result.Outcome switch
        {
            LocalChatTurnOutcome.ReadyForWorker => "Turn is ready for verified local worker handoff.",
            LocalChatTurnOutcome.ReadyForRuntime => "Turn reached a legacy runtime gate state; local chat now starts from verified readiness.",
            LocalChatTurnOutcome.Cancelled => "Turn was cancelled before worker handoff.",
            _ => "Turn is blocked."
        };
    }

    /// <summary>
    /// Builds a nine-line receipt of the sampling and context numbers as recorded in the worker
    /// envelope, not as held in the page's properties. Invariant culture keeps 0.7 as "0.7" under
    /// cultures that use a decimal comma.
    /// </summary>
    private static string FormatPreparedSamplingContextReceipt(LocalChatWorkerTurnEnvelope? envelope)
    {
        if (envelope is null)
        {
            return "No prepared local worker envelope is available.";
        }

        var sampling = envelope.Sampling;
        var tracking = envelope.ContextTracking;
        return string.Join(
            Environment.NewLine,
            $"Temperature: {sampling.Temperature.ToString(CultureInfo.InvariantCulture)}",
            $"Top P: {sampling.TopP.ToString(CultureInfo.InvariantCulture)}",
            $"Top K: {sampling.TopK.ToString(CultureInfo.InvariantCulture)}",
            $"Maximum output tokens: {sampling.MaximumOutputTokens.ToString(CultureInfo.InvariantCulture)}",
            $"Repeat penalty: {sampling.RepeatPenalty.ToString(CultureInfo.InvariantCulture)}",
            $"Context window tokens: {tracking.ContextWindowTokens.ToString(CultureInfo.InvariantCulture)}",
            $"Estimated prompt tokens: {tracking.EstimatedPromptTokens.ToString(CultureInfo.InvariantCulture)}",
            $"Reserved output tokens: {tracking.ReservedOutputTokens.ToString(CultureInfo.InvariantCulture)}",
            $"Remaining context tokens: {tracking.RemainingContextTokens.ToString(CultureInfo.InvariantCulture)}");
    }

    /// <summary>
    /// Order matters. Readiness must be known before ApplyModelRegistry, because the availability
    /// text built there includes SolveliaProfileStatus.
    /// </summary>
    private async Task RefreshModelsAsync(bool updateStatus)
    {
        // GGUF evidence is refreshed first and synchronously, ahead of the two awaited loads.
        RefreshWorkerPackageEvidence();
        await RefreshSolveliaProfileReadinessAsync().ConfigureAwait(true);
        var registry = await modelIntakeService.LoadRegistryAsync().ConfigureAwait(true);
        ApplyModelRegistry(registry, SelectedModelEntry?.EntryId);
        if (updateStatus)
        {
            ModelSelectionStatus = LocalChatModelSelectionDisplayProjection.Create(
                registry,
                SelectedModelEntry?.EntryId).LoadStatusText;
        }
    }

    /// <summary>
    /// Reads the memory package registry and looks for the current load session of this app
    /// instance. There are three outcomes: no matching session, a session pointing at a profile
    /// that is not imported, or ready. Any exception counts as not ready, with the exception's type
    /// name in the status.
    /// </summary>
    private async Task RefreshSolveliaProfileReadinessAsync()
    {
        try
        {
            var registry = await memoryPackageService.LoadRegistryAsync().ConfigureAwait(true);
            // Both the current id and each session's id pass through the same normalisation and
            // are then compared ignoring case.
            var normalizedAppInstanceId = appInstanceContext.NormalizeAppInstanceId(appInstanceContext.CurrentAppInstanceId);
            // Among matching current sessions the latest LoadedUtc wins; on a tie, the load
            // session id in ascending case-insensitive order decides, e.g. "a-2" before "B-1".
            var currentSession = registry.LoadSessions
                .Where(session => session.IsCurrentForAppInstance &&
                    string.Equals(appInstanceContext.NormalizeAppInstanceId(session.AppInstanceId), normalizedAppInstanceId, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(session => session.LoadedUtc)
                .ThenBy(session => session.LoadSessionId, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault();

            if (currentSession is null)
            {
                SolveliaProfileReadyForWorker = false;
                // Separates the case of no imported profiles at all from profiles that exist but
                // are not loaded for this instance.
                SolveliaProfileStatus = registry.Profiles.Count == 0
                    ? $"No SOLVELIA memory profile is imported. Import and load a profile for app instance {normalizedAppInstanceId} before Enter runs."
                    : $"No SOLVELIA memory profile is loaded for app instance {normalizedAppInstanceId}. Load a profile before Enter runs.";
                return;
            }

            // The profile must match the session's profile id, ignoring case, and still have
            // Imported status.
            var profile = registry.Profiles.FirstOrDefault(item =>
                string.Equals(item.ProfileId, currentSession.ProfileId, StringComparison.OrdinalIgnoreCase) &&
                item.Status == SolveliaMemoryProfileStatus.Imported);
            if (profile is null)
            {
                SolveliaProfileReadyForWorker = false;
                SolveliaProfileStatus = "The current SOLVELIA load session points to a profile that is not imported. Load an imported profile before Enter runs.";
                return;
            }

            SolveliaProfileReadyForWorker = true;
            SolveliaProfileStatus = $"SOLVELIA profile {profile.DisplayName} is loaded for app instance {normalizedAppInstanceId}; memory cannot grant runtime, tools, network, provider API, command, telemetry, or export authority.";
        }
        catch (Exception exception)
        {
            SolveliaProfileReadyForWorker = false;
            SolveliaProfileStatus = $"SOLVELIA memory profile readiness could not be checked. Repair Memory profile readiness before Enter runs: {exception.GetType().Name}.";
        }
    }

    /// <summary>
    /// Rebuilds the model list from a registry through the selection projection, then replaces the
    /// selection and active model fields. ChatInputEnabled follows the active entry id, so a model
    /// that is selected but not active keeps Enter disabled. The availability text embeds
    /// SolveliaProfileStatus as it stands when this runs.
    /// </summary>
    private void ApplyModelRegistry(LocalModelRegistryDocument registry, string? preferredEntryId)
    {
        var projection = LocalChatModelSelectionDisplayProjection.Create(registry, preferredEntryId);
        ModelEntries.Clear();
        foreach (var entry in projection.VerifiedModelEntries)
        {
            ModelEntries.Add(entry);
        }

        VerifiedModelCount = projection.VerifiedModelCount;
        // The selection comes from the projection, which received preferredEntryId; a null result
        // clears the selection.
        SelectedModelEntry = projection.SelectedModelEntry;
        ActiveModelEntryId = projection.ActiveModelEntryId;
        ActiveModelName = projection.ActiveModelName;
        ActiveModelSummary = projection.ActiveModelSummary;
        // Setting this triggers the idle status refresh and command notifications through its
        // setter.
        ChatInputEnabled = !string.IsNullOrWhiteSpace(projection.ActiveModelEntryId);
        ChatAvailabilityStatus = ChatInputEnabled
            ? $"Chat has {projection.ActiveModelSummary}. {SolveliaProfileStatus}"
            : "Chat box is ready for typing. Choose a verified local model before Enter runs.";
    }

    /// <summary>
    /// Consumes the provider's stream for a started turn. It creates a fresh cancellation source,
    /// marks the stream active and zeroes the counters, then handles each event in order: every
    /// event is logged, token events extend the preview, progress events reword the summary, and a
    /// terminal event is recorded and followed by a reload of session evidence. The finally block
    /// clears the active flag, closes the local API display and releases the cancellation source
    /// whether the stream ended, was cancelled or threw.
    /// </summary>
    private async Task StreamProviderTurnAsync(
        LocalModelProviderTurnStartResult startedTurn,
        LocalModelProviderTurnRequest providerRequest)
    {
        var streamCancellation = ResetWorkerStreamCancellation();
        WorkerStreamActive = true;
        WorkerCancellationRequested = false;
        WorkerEventCount = 0;
        WorkerTokenEventCount = 0;
        WorkerStreamedCharacterCount = 0;
        UpdateWorkerStreamWaitingForFirstToken();
        try
        {
            // ConfigureAwait(true) on the enumeration keeps each loop body on the UI context, so
            // the observable collections and properties can be updated directly.
            await foreach (var item in providerSdk.StreamTurnAsync(
                    startedTurn,
                    providerRequest,
                    clock.UtcNow(),
                    streamCancellation.Token)
                .ConfigureAwait(true))
            {
                // Counting and logging happen before the kind checks, so events of every kind
                // appear in the count and the log.
                WorkerEventCount++;
                WorkerEvents.Add($"{item.Kind}: {item.Content}");
                if (item.Kind == LocalModelWorkerStreamEventKind.Token)
                {
                    WorkerTokenEventCount++;
                    // The character count is the preview's total length; e.g. tokens "Hel" then
                    // "lo" give 2 token events and 5 streamed characters.
                    GeneratedTextPreview += item.Content;
                    WorkerStreamedCharacterCount = GeneratedTextPreview.Length;
                    UpdateWorkerStreamTokenProgress();
                }
                else if (item.Kind == LocalModelWorkerStreamEventKind.Progress)
                {
                    // Progress events leave the token and character counts unchanged; they only
                    // reword the summary with the current totals.
                    WorkerStreamProgressSummary = LocalChatWorkerLiveStatusProjection.CreateProgressSummary(
                        item,
                        WorkerTokenEventCount,
                        WorkerStreamedCharacterCount);
                    StatusMessage = WorkerStreamProgressSummary;
                }

                // Checked for every kind, so a token or progress event flagged terminal is both
                // counted and treated as the end.
                if (item.Terminal)
                {
                    ApplyWorkerTerminalEvent(item);
                    // Awaited inside the loop, so the next event is not requested until the
                    // session registry has been read.
                    await RefreshWorkerSessionEvidenceAsync().ConfigureAwait(true);
                }
            }
        }
        finally
        {
            // Clearing WorkerStreamActive re-enables Enter and disables Cancel Stream through its
            // setter.
            WorkerStreamActive = false;
            CloseLocalApiAfterWorkerStreamEnd();
            // Disposes the source this call created; the field is cleared only if it still refers
            // to that source.
            DisposeWorkerStreamCancellation(streamCancellation);
        }
    }

    /// <summary>
    /// Resets all per-session state for a newly started worker: session id, hashes and offload
    /// values from the start result, terminal evidence, counters, event log and preview. The start
    /// findings become the first lines of WorkerEvents. The smoke summary treats only Ready or
    /// Streaming as started.
    /// </summary>
    private void ApplyWorkerStart(LocalModelWorkerSessionStartResult result)
    {
        if (preparedTurnResult is not null)
        {
            // When a turn result has been applied, local API status is rebuilt from both it and
            // the worker start; otherwise the turn-only status stays.
            ApplyLocalApiStatus(LocalChatLocalApiStatusProjection.Create(preparedTurnResult, result));
        }
        WorkerSessionState = result.State.ToString();
        WorkerSessionId = result.SessionId;
        WorkerSessionRuntimeEvidenceReceiptSha256 = result.RuntimeEvidenceReceiptSha256;
        WorkerSessionRuntimeOffloadPreference = result.RuntimeOffloadPlan.Preference.ToString();
        WorkerSessionRuntimeOffloadMode = result.RuntimeOffloadPlan.Mode.ToString();
        WorkerSessionPreferredBackendId = result.RuntimeOffloadPlan.PreferredBackendId;
        WorkerSessionPreferredDeviceId = result.RuntimeOffloadPlan.PreferredDeviceId;
        WorkerSessionManifestEvidenceReceiptSha256 = result.WorkerEngineManifestEvidenceReceiptSha256;
        WorkerSessionEngineManifestSha256 = result.WorkerEngineManifestSha256;
        WorkerSessionEngineExecutableSha256 = result.WorkerEngineExecutableSha256;
        WorkerSessionRegistryPath = workerHostManager.GetSessionRegistryPath();
        WorkerSessionTerminalKind = "None";
        WorkerSmokeEvidenceSummary = result.State is LocalModelWorkerSessionState.Ready or LocalModelWorkerSessionState.Streaming
            ? "Worker session started; terminal evidence pending."
            : "Worker session did not reach streaming.";
        WorkerSessionPromptTextPersisted = false;
        WorkerSessionGeneratedTextPersisted = false;
        WorkerEventCount = 0;
        WorkerTokenEventCount = 0;
        WorkerStreamedCharacterCount = 0;
        WorkerStreamProgressSummary = "No local worker stream is active.";
        WorkerStreamActive = false;
        WorkerCancellationRequested = false;
        latestWorkerTerminalEvent = null;
        latestWorkerTerminalDisplayEventCount = 0;
        WorkerEvents.Clear();
        WorkerTerminalFindings.Clear();
        GeneratedTextPreview = string.Empty;
        foreach (var finding in result.Findings)
        {
            WorkerEvents.Add(finding);
        }
    }

    /// <summary>
    /// Records the terminal event and the event count at that moment, shows a first terminal
    /// display built from the event alone and closes the local API display.
    /// RefreshWorkerSessionEvidenceAsync then replaces that display with one that also uses the
    /// session registry.
    /// </summary>
    private void ApplyWorkerTerminalEvent(LocalModelWorkerStreamEvent item)
    {
        latestWorkerTerminalEvent = item;
        latestWorkerTerminalDisplayEventCount = WorkerEventCount;
        WorkerStreamProgressSummary = LocalChatWorkerLiveStatusProjection.CreateTerminalSummary(
            item,
            WorkerTokenEventCount,
            WorkerStreamedCharacterCount);
        ApplyWorkerTerminalDisplay(LocalChatWorkerTerminalDisplayProjection.Create(item, WorkerEventCount));
        CloseLocalApiAfterWorkerStreamEnd();
    }

    /// <summary>
    /// Reloads the worker session registry and copies this session's offload values. It does
    /// nothing without a session id, and without a terminal event it stops after the offload
    /// values, because the terminal display needs that event.
    /// </summary>
    private async Task RefreshWorkerSessionEvidenceAsync()
    {
        if (string.IsNullOrWhiteSpace(WorkerSessionId))
        {
            return;
        }

        WorkerSessionRegistryPath = workerHostManager.GetSessionRegistryPath();
        var registry = await workerHostManager.LoadSessionRegistryAsync().ConfigureAwait(true);
        // The projection is built for this page's session id only, so other sessions in the
        // registry do not affect these fields.
        var sessionProjection = LocalModelWorkerSessionRegistryProjection.CreateForSession(registry, WorkerSessionId);
        WorkerSessionRuntimeOffloadPreference = sessionProjection.LatestSession.RuntimeOffloadPreference;
        WorkerSessionRuntimeOffloadMode = sessionProjection.LatestSession.RuntimeOffloadMode;
        WorkerSessionPreferredBackendId = sessionProjection.LatestSession.RuntimePreferredBackendId;
        WorkerSessionPreferredDeviceId = sessionProjection.LatestSession.RuntimePreferredDeviceId;
        if (latestWorkerTerminalEvent is null)
        {
            return;
        }

        var projection = LocalChatWorkerTerminalDisplayProjection.Create(
            latestWorkerTerminalEvent,
            latestWorkerTerminalDisplayEventCount,
            sessionProjection);
        ApplyWorkerTerminalDisplay(projection);
    }

    /// <summary>
    /// Copies a terminal display projection onto the page and replaces the terminal findings; both
    /// the event-only display and the registry-backed display go through here.
    /// </summary>
    private void ApplyWorkerTerminalDisplay(LocalChatWorkerTerminalDisplayProjection projection)
    {
        WorkerSessionState = projection.WorkerSessionState;
        WorkerSessionTerminalKind = projection.WorkerSessionTerminalKind;
        WorkerSmokeEvidenceSummary = projection.WorkerSmokeEvidenceSummary;
        WorkerSessionPromptTextPersisted = projection.WorkerSessionPromptTextPersisted;
        WorkerSessionGeneratedTextPersisted = projection.WorkerSessionGeneratedTextPersisted;
        WorkerTerminalFindings.Clear();
        foreach (var finding in projection.WorkerTerminalFindings)
        {
            WorkerTerminalFindings.Add(finding);
        }
    }

    /// <summary>
    /// The one place where the three local API properties are set from a projection.
    /// </summary>
    private void ApplyLocalApiStatus(LocalChatLocalApiStatusProjection projection)
    {
        LocalApiEnabled = projection.LocalApiEnabled;
        LocalApiBinding = projection.LocalApiBinding;
        LocalApiStatusSummary = projection.StatusSummary;
    }

    /// <summary>
    /// Copies every plan field plus a formatted summary; ApplyTurnResult is its only caller.
    /// </summary>
    private void ApplyRuntimeOffloadPlan(LocalModelRuntimeOffloadPlan plan)
    {
        RuntimeOffloadMode = plan.Mode.ToString();
        RuntimeOffloadGpuEligible = plan.GpuEligible;
        RuntimeOffloadBlocksReadiness = plan.BlocksRuntimeReadiness;
        RuntimeOffloadRequiredGpuMemoryBytes = plan.RequiredGpuMemoryBytes;
        RuntimeOffloadLocalGpuMemoryBytes = plan.LocalGpuMemoryBytes;
        RuntimeOffloadHardwareProfileSource = plan.HardwareProfileSource;
        RuntimeOffloadPreferredBackendId = plan.PreferredBackendId;
        RuntimeOffloadPreferredDeviceId = plan.PreferredDeviceId;
        RuntimeOffloadSummary = FormatRuntimeOffloadSummary(plan);
    }

    /// <summary>
    /// Prefixes the mode text with the preference; e.g. preference GpuPreferred with mode
    /// GpuEligible gives "GpuPreferred: GPU offload eligible; verified local GPU memory satisfies
    /// the model requirement." Any mode other than the three named ones falls through to the CPU
    /// text.
    /// </summary>
    private static string FormatRuntimeOffloadSummary(LocalModelRuntimeOffloadPlan plan)
    {
        var modeSummary = plan.Mode switch
        {
            LocalModelRuntimeOffloadMode.GpuEligible => "GPU offload eligible; verified local GPU memory satisfies the model requirement.",
            LocalModelRuntimeOffloadMode.GpuRequiredNotSatisfied => "Runtime blocked; verified local GPU memory does not satisfy the model requirement.",
            LocalModelRuntimeOffloadMode.InvalidEvidence => "Runtime blocked; verified hardware evidence has invalid GPU memory byte values.",
            _ => "CPU runtime path accepted; no GPU memory is required by verified evidence."
        };
        return $"{plan.Preference}: {modeSummary}";
    }

    /// <summary>
    /// Turns a start outcome that did not lead to streaming into a user message; unnamed outcomes
    /// get the generic text.
    /// </summary>
    private static string BuildProviderTurnNotStreamingStatus(LocalModelProviderTurnStartResult startedTurn)
    {
        return startedTurn.Outcome switch
        {
            LocalModelProviderTurnOutcome.RuntimeApprovalRequired
                => "Legacy runtime gate state unexpectedly blocked this local chat turn. Check local model runtime settings.",
            LocalModelProviderTurnOutcome.WorkerApprovalRequired
                => "Legacy worker gate state unexpectedly blocked this local chat turn. Check local worker settings.",
            LocalModelProviderTurnOutcome.WorkerStartBlocked
                => "Local worker start was blocked by verified worker evidence. Follow-up is available after the issue is fixed.",
            _ => "Local model turn did not start streaming. Follow-up is available after the issue is fixed."
        };
    }

    /// <summary>
    /// All five must hold: an active model, a ready memory profile, no turn running, no stream
    /// running and a non-blank prompt. E.g. a prompt of only spaces keeps Enter disabled even with
    /// everything else ready.
    /// </summary>
    private bool CanPrepareTurn()
        => ChatInputEnabled
            && SolveliaProfileReadyForWorker
            && !TurnInProgress
            && !WorkerStreamActive
            && !string.IsNullOrWhiteSpace(PromptText);

    /// <summary>
    /// Returns the first unmet condition, in the same order as CanPrepareTurn, with wording that
    /// depends on whether text is present. E.g. no active model and an empty prompt give "Enter is
    /// disabled until you type a message and choose a verified local model."; a typed prompt
    /// without a ready profile shows SolveliaProfileStatus itself. When everything holds it returns
    /// the follow-up-ready text, so it also serves as the idle status.
    /// </summary>
    private string BuildEnterDisabledStatus()
    {
        if (WorkerStreamActive || TurnInProgress)
        {
            return "Thinking... follow-up is disabled until the local model finishes or you cancel the stream.";
        }

        if (!ChatInputEnabled)
        {
            return string.IsNullOrWhiteSpace(PromptText)
                ? "Enter is disabled until you type a message and choose a verified local model."
                : "Enter is disabled until you choose a verified local model.";
        }

        if (!SolveliaProfileReadyForWorker)
        {
            return string.IsNullOrWhiteSpace(PromptText)
                ? "Enter is disabled until you type a message and load a SOLVELIA memory profile."
                : SolveliaProfileStatus;
        }

        return string.IsNullOrWhiteSpace(PromptText)
            ? "Enter is disabled until you type a message."
            : "Follow-up ready. Press Enter to run the active local model locally.";
    }

    /// <summary>
    /// Skipped while busy, so the Thinking and streaming progress messages are not overwritten by
    /// typing or by model list changes.
    /// </summary>
    private void RefreshIdleChatActionStatus()
    {
        if (TurnInProgress || WorkerStreamActive)
        {
            return;
        }

        StatusMessage = BuildEnterDisabledStatus();
    }

    /// <summary>
    /// Both stream helpers write the same text to the progress summary and the status message, and
    /// the waiting text starts both counts at zero.
    /// </summary>
    private void UpdateWorkerStreamWaitingForFirstToken()
    {
        WorkerStreamProgressSummary = "Thinking... waiting for the first local model token. Follow-up disabled; Cancel Stream is available. 0 token event(s), 0 streamed character(s).";
        StatusMessage = WorkerStreamProgressSummary;
    }

    private void UpdateWorkerStreamTokenProgress()
    {
        WorkerStreamProgressSummary = $"Thinking... streaming local model response. Follow-up disabled until the stream completes or you cancel it. {WorkerTokenEventCount.ToString(CultureInfo.InvariantCulture)} token event(s), {WorkerStreamedCharacterCount.ToString(CultureInfo.InvariantCulture)} streamed character(s).";
        StatusMessage = WorkerStreamProgressSummary;
    }

    /// <summary>
    /// Raises change notifications for every computed label that depends on the busy, readiness and
    /// prompt state, because those labels have no fields of their own. It then asks the three
    /// commands with predicates to re-query CanExecute. Call it after any change to those inputs
    /// that does not already pass through a notifying setter.
    /// </summary>
    private void NotifyChatActionStateChanged()
    {
        OnPropertyChanged(nameof(ChatSubmissionEnabled));
        OnPropertyChanged(nameof(EnterButtonText));
        OnPropertyChanged(nameof(EnterButtonAutomationName));
        OnPropertyChanged(nameof(ChatActionStatus));
        OnPropertyChanged(nameof(ChatActionStateText));
        OnPropertyChanged(nameof(FollowUpAllowed));
        OnPropertyChanged(nameof(FollowUpStatusText));
        OnPropertyChanged(nameof(LocalChatProfileSetupEnabled));
        OnPropertyChanged(nameof(LocalChatProfileSetupButtonText));
        PrepareTurnCommand.NotifyCanExecuteChanged();
        SetUpLocalChatProfileCommand.NotifyCanExecuteChanged();
        CancelWorkerStreamCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Called both on a terminal event and in the stream's finally block, so the local API display
    /// is closed even when a stream ends without a terminal event.
    /// </summary>
    private void CloseLocalApiAfterWorkerStreamEnd()
    {
        LocalApiEnabled = false;
        LocalApiBinding = LocalModelLocalApiBinding.Disabled;
        LocalApiStatusSummary = "Local API is closed after the worker stream terminal event.";
    }

    /// <summary>
    /// Asks the engine-availability service for the status of the GGUF worker contract and copies
    /// it onto the page, replacing the package findings. It runs in the constructor, at the start
    /// of each turn and in each model refresh.
    /// </summary>
    private void RefreshWorkerPackageEvidence()
    {
        var final = workerEngineAvailability.GetStatus(GgufWorkerContract);
        GgufWorkerEngineAvailable = final.EngineAvailable;
        GgufWorkerEngineRootDirectory = final.EngineRootDirectory;
        GgufWorkerManifestEvidenceReceiptSha256 = final.ManifestEvidenceReceiptSha256;
        GgufWorkerEngineManifestSha256 = final.EngineManifestSha256;
        GgufWorkerEngineExecutableSha256 = final.EngineExecutableSha256;
        GgufWorkerFileInventorySha256 = final.FileInventorySha256;
        GgufWorkerFileCount = final.FileCount;
        GgufWorkerPackageEvidenceSummary = final.EngineAvailable
            ? $"Verified GGUF worker package loaded with {final.FileCount} declared file(s)."
            : "GGUF worker package is not installed or did not pass the manifest gate.";
        GgufWorkerPackageFindings.Clear();
        foreach (var finding in final.Findings)
        {
            GgufWorkerPackageFindings.Add(finding);
        }
    }

    /// <summary>
    /// Disposes any earlier source before creating the new one, so the field holds at most one
    /// source.
    /// </summary>
    private CancellationTokenSource ResetWorkerStreamCancellation()
    {
        activeWorkerStreamCancellation?.Dispose();
        activeWorkerStreamCancellation = new CancellationTokenSource();
        return activeWorkerStreamCancellation;
    }

    /// <summary>
    /// The ReferenceEquals check leaves a newer source in the field if another call has replaced
    /// it; the passed source is disposed in either case.
    /// </summary>
    private void DisposeWorkerStreamCancellation(CancellationTokenSource streamCancellation)
    {
        if (ReferenceEquals(activeWorkerStreamCancellation, streamCancellation))
        {
            activeWorkerStreamCancellation = null;
        }

        streamCancellation.Dispose();
    }
}
