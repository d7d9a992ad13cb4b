/*
 * Drives an approval screen that lists pending local permission requests, pending and already
 * decided inbox requests, and active remote sessions, and lets the owner record decisions on them.
 * LoadAsync refreshes the sessions, refills the observable collections and then restores or picks
 * a selection. The two selection setters keep the inbox and history selections mutually exclusive,
 * and each loads the matching request room, share-card status and comfort checklist. Inbox
 * approvals are gated by four comfort-check flags that reset whenever a different request is
 * shown, while denials are never gated. Notes, clarifications, share cards and explanations act on
 * the open room's request id, falling back to the selected inbox request.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.IO;
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.App.ViewModels;

/// <summary>
/// Selection, comfort-check and status state lives only in this instance, so every command reads
/// and writes the same fields and collections.
/// </summary>
public sealed class ApprovalQueueViewModel : ViewModelBase
{
    /// <summary>
    /// Every click on Create Safe Demo Request passes these same scenario key and actor values to
    /// CreateFromScenarioAsync.
    /// </summary>
    private const string DemoScenarioKey = "localhost-health-check";
    private const string DemoRequestActor = "GaldeVo Connect Approval Queue";
    /// <summary>
    /// Shown by the actions that need an inbox request: opening a room, snoozing and submitting an
    /// inbox decision.
    /// </summary>
    private const string SelectDemoInboxRequestMessage = "Select a demo agent inbox request first, or choose Create Safe Demo Request to make a safe local preview.";
    /// <summary>
    /// Shown by the actions that accept either an open room or a selected inbox request, through
    /// GetSelectedOrRoomRequestId.
    /// </summary>
    private const string SelectDemoOrRoomRequestMessage = "Select a demo request, create a safe demo request, or open a request room before using this action.";

    private readonly IPermissionManifestService permissionService;
    private readonly IAgentInboxService inboxService;
    private readonly IRequestRoomService requestRoomService;
    private readonly IShareCardService shareCardService;
    private readonly IDorteRioActiveSessionService dorteRioActiveSessions;
    private readonly ITrayStatusService trayStatusService;
    private readonly ITrayIconService trayIconService;
    private readonly IAppDataPathProvider pathProvider;
    private readonly IUtcClock clock;
    private LocalPermissionRequest? selectedRequest;
    private AgentInboxRequest? selectedInboxRequest;
    private AgentInboxRequest? selectedDecisionHistoryRequest;
    private RequestRoomSnapshot? selectedRequestRoom;
    private bool previewRequestUnderstood;
    private bool mockGrantOnlyUnderstood;
    private bool runtimeDisabledUnderstood;
    private bool noRuntimeActionUnderstood;
    /// <summary>
    /// Id of the request whose comfort-check flags are current. Keeping it lets a reload of the
    /// same request keep the ticked boxes, while switching to another request clears them.
    /// </summary>
    private string? comfortCheckRequestId;
    private string statusMessage = "Select a pending local request, remote session, or request room to review.";
    private string ownerNoteDraft = "I want to review this when I understand the exact scope and fallback.";
    private string clarificationQuestion = "Please explain the purpose, exact scope, duration, fallback if denied, and what data would be visible.";
    /// <summary>
    /// Read by SnoozeSelectedInboxRequestAsync, which raises any value below 1 to 1 before use.
    /// </summary>
    private double snoozeMinutes = 30;
    private string shareCardStatus = "No share card generated yet.";
    private string postDecisionContextSummary = "Select or create a request to see its local receipt context.";
    private string decisionMeaningText = "Select a request to see what a local decision would mean.";
    private string shareableExplanation = "Generate an explanation after selecting a Request Room.";
    /// <summary>
    /// Empty when no share card file matches the current request.
    /// </summary>
    private string lastShareCardPath = string.Empty;

    [Display(Name = "Pending Requests")]
    public ObservableCollection<LocalPermissionRequest> PendingRequests { get; } = [];

    [Display(Name = "Pending Inbox Requests")]
    public ObservableCollection<AgentInboxRequest> PendingInboxRequests { get; } = [];

    [Display(Name = "Recent Decision Requests")]
    public ObservableCollection<AgentInboxRequest> RecentDecisionRequests { get; } = [];

    [Display(Name = "Active DorteRio Sessions")]
    public ObservableCollection<DorteRioActiveSessionSnapshot> ActiveDorteRioSessions { get; } = [];

    [Display(Name = "Comfort Checks")]
    public ObservableCollection<ComfortCheckItem> ComfortChecks { get; } = [];

    public ApprovalQueueViewModel(
        IPermissionManifestService permissionService,
        IAgentInboxService inboxService,
        IRequestRoomService requestRoomService,
        IShareCardService shareCardService,
        IDorteRioActiveSessionService dorteRioActiveSessions,
        ITrayStatusService trayStatusService,
        ITrayIconService trayIconService,
        IAppDataPathProvider pathProvider,
        IUtcClock clock)
    {
        this.permissionService = permissionService;
        this.inboxService = inboxService;
        this.requestRoomService = requestRoomService;
        this.shareCardService = shareCardService;
        this.dorteRioActiveSessions = dorteRioActiveSessions;
        this.trayStatusService = trayStatusService;
        this.trayIconService = trayIconService;
        this.pathProvider = pathProvider;
        this.clock = clock;
        // None of these commands has a can-execute predicate. Each method therefore checks its own
        // selection and sets StatusMessage when nothing is selected, and the view can bind enabled
        // states to flags such as CanApproveMockGrant.
        LoadCommand = new AsyncRelayCommand(LoadAsync);
        CreateDemoAgentRequestCommand = new AsyncRelayCommand(CreateDemoAgentRequestAsync);
        ApproveSelectedRequestCommand = new AsyncRelayCommand(ApproveSelectedRequestAsync);
        DenySelectedRequestCommand = new AsyncRelayCommand(DenySelectedRequestAsync);
        ApproveSelectedInboxRequestCommand = new AsyncRelayCommand(ApproveSelectedInboxRequestAsync);
        DenySelectedInboxRequestCommand = new AsyncRelayCommand(DenySelectedInboxRequestAsync);
        OpenSelectedRequestRoomCommand = new AsyncRelayCommand(OpenSelectedRequestRoomAsync);
        OpenSelectedDecisionHistoryRequestCommand = new AsyncRelayCommand(OpenSelectedDecisionHistoryRequestAsync);
        AddOwnerNoteCommand = new AsyncRelayCommand(AddOwnerNoteAsync);
        DraftClarificationCommand = new AsyncRelayCommand(DraftClarificationAsync);
        SnoozeSelectedInboxRequestCommand = new AsyncRelayCommand(SnoozeSelectedInboxRequestAsync);
        GenerateShareCardCommand = new AsyncRelayCommand(GenerateShareCardAsync);
        GenerateExplanationCommand = new AsyncRelayCommand(GenerateExplanationAsync);
    }

    [Display(Name = "Load Command")]
    public IAsyncRelayCommand LoadCommand { get; }

    [Display(Name = "Create Demo Agent Request Command")]
    public IAsyncRelayCommand CreateDemoAgentRequestCommand { get; }

    [Display(Name = "Approve Selected Request Command")]
    public IAsyncRelayCommand ApproveSelectedRequestCommand { get; }

    [Display(Name = "Deny Selected Request Command")]
    public IAsyncRelayCommand DenySelectedRequestCommand { get; }

    [Display(Name = "Approve Selected Inbox Request Command")]
    public IAsyncRelayCommand ApproveSelectedInboxRequestCommand { get; }

    [Display(Name = "Deny Selected Inbox Request Command")]
    public IAsyncRelayCommand DenySelectedInboxRequestCommand { get; }

    [Display(Name = "Open Selected Request Room Command")]
    public IAsyncRelayCommand OpenSelectedRequestRoomCommand { get; }

    [Display(Name = "Open Selected Decision History Request Command")]
    public IAsyncRelayCommand OpenSelectedDecisionHistoryRequestCommand { get; }

    [Display(Name = "Add Owner Note Command")]
    public IAsyncRelayCommand AddOwnerNoteCommand { get; }

    [Display(Name = "Draft Clarification Command")]
    public IAsyncRelayCommand DraftClarificationCommand { get; }

    [Display(Name = "Snooze Selected Inbox Request Command")]
    public IAsyncRelayCommand SnoozeSelectedInboxRequestCommand { get; }

    [Display(Name = "Generate Share Card Command")]
    public IAsyncRelayCommand GenerateShareCardCommand { get; }

    [Display(Name = "Generate Explanation Command")]
    public IAsyncRelayCommand GenerateExplanationCommand { get; }

    [Display(Name = "Selected Request")]
    public LocalPermissionRequest? SelectedRequest
    {
        get => selectedRequest;
        set
        {
            // The two computed properties depend on SelectedRequest, so they are raised only when
            // SetProperty reports a change.
            if (SetProperty(ref selectedRequest, value))
            {
                OnPropertyChanged(nameof(HasSelectedPermissionRequest));
                OnPropertyChanged(nameof(DecisionControlsHint));
            }
        }
    }

    [Display(Name = "Selected Inbox Request")]
    public AgentInboxRequest? SelectedInboxRequest
    {
        get => selectedInboxRequest;
        set
        {
            if (SetProperty(ref selectedInboxRequest, value))
            {
                // Choosing a pending request clears the history selection. Setting null leaves the
                // history selection alone.
                if (value is not null)
                {
                    // Writes the backing field instead of the property so that the history
                    // setter's own room load is not started.
                    selectedDecisionHistoryRequest = null;
                    OnPropertyChanged(nameof(SelectedDecisionHistoryRequest));
                    OnPropertyChanged(nameof(IsViewingDecisionHistory));
                }

                NotifyDecisionControlStateChanged();
                // Not awaited. The room, texts and checklist arrive after the setter returns, and
                // a null value clears them.
                _ = LoadSelectedRequestRoomAsync(value);
            }
        }
    }

    [Display(Name = "Selected Decision History Request")]
    public AgentInboxRequest? SelectedDecisionHistoryRequest
    {
        get => selectedDecisionHistoryRequest;
        set
        {
            if (SetProperty(ref selectedDecisionHistoryRequest, value))
            {
                if (value is not null)
                {
                    // Writes the backing field directly for the same reason as the inbox setter:
                    // it avoids starting LoadSelectedRequestRoomAsync.
                    selectedInboxRequest = null;
                    OnPropertyChanged(nameof(SelectedInboxRequest));
                    OnPropertyChanged(nameof(HasSelectedPendingInboxRequest));
                }

                NotifyDecisionControlStateChanged();
                // Passes updateStatus as true so that picking a history item in the view announces
                // it in StatusMessage.
                _ = LoadSelectedDecisionHistoryRequestRoomAsync(value, updateStatus: true);
            }
        }
    }

    [Display(Name = "Selected Request Room")]
    public RequestRoomSnapshot? SelectedRequestRoom
    {
        get => selectedRequestRoom;
        // Set only from this class, by the awaited room-service calls.
        private set => SetProperty(ref selectedRequestRoom, value);
    }

    [Display(Name = "Has Selected Permission Request")]
    public bool HasSelectedPermissionRequest => SelectedRequest is not null;

    [Display(Name = "Has Selected Pending Inbox Request")]
    public bool HasSelectedPendingInboxRequest => SelectedInboxRequest?.Status == AgentInboxRequestStatus.Pending;

    /// <summary>
    /// Denial uses HasSelectedPendingInboxRequest alone. Only approval also needs all four comfort
    /// flags.
    /// </summary>
    [Display(Name = "Can Approve Mock Grant")]
    public bool CanApproveMockGrant => HasSelectedPendingInboxRequest && IsComfortCheckComplete;

    [Display(Name = "Is Viewing Decision History")]
    public bool IsViewingDecisionHistory => SelectedDecisionHistoryRequest is not null;

    [Display(Name = "Decision Controls Hint")]
    public string DecisionControlsHint
        => IsViewingDecisionHistory
            ? "You are viewing a past local decision. Decision buttons are disabled here; create a new safe demo request to practice another approval or denial."
            : HasSelectedPermissionRequest
                ? "This is a real local permission request. Allow once grants only the exact displayed scope until it expires; Deny rejects it."
                : HasSelectedPendingInboxRequest
                    ? IsComfortCheckComplete
                        ? "Comfort check complete. Approve Mock Grant records a mock decision only; Deny stays available. No runtime endpoint access is activated."
                        : "Approve Mock Grant is disabled until the comfort check is complete. Deny stays available and never requires the approval checklist."
                    : "Create Safe Demo Request only creates local preview data. Select a pending request to approve, deny, or snooze it.";

    [Display(Name = "Owner Note Draft")]
    public string OwnerNoteDraft
    {
        get => ownerNoteDraft;
        set => SetProperty(ref ownerNoteDraft, value);
    }

    [Display(Name = "Clarification Question")]
    public string ClarificationQuestion
    {
        get => clarificationQuestion;
        set => SetProperty(ref clarificationQuestion, value);
    }

    [Display(Name = "Snooze Minutes")]
    public double SnoozeMinutes
    {
        get => snoozeMinutes;
        set => SetProperty(ref snoozeMinutes, value);
    }

    [Display(Name = "Preview Request Understood")]
    public bool PreviewRequestUnderstood
    {
        get => previewRequestUnderstood;
        set
        {
            // Each of the four flags raises the three properties computed from it. A new flag must
            // do the same, or the Approve button and hint will go stale.
            if (SetProperty(ref previewRequestUnderstood, value))
            {
                OnPropertyChanged(nameof(IsComfortCheckComplete));
                OnPropertyChanged(nameof(CanApproveMockGrant));
                OnPropertyChanged(nameof(DecisionControlsHint));
            }
        }
    }

    [Display(Name = "Mock Grant Only Understood")]
    public bool MockGrantOnlyUnderstood
    {
        get => mockGrantOnlyUnderstood;
        set
        {
            if (SetProperty(ref mockGrantOnlyUnderstood, value))
            {
                OnPropertyChanged(nameof(IsComfortCheckComplete));
                OnPropertyChanged(nameof(CanApproveMockGrant));
                OnPropertyChanged(nameof(DecisionControlsHint));
            }
        }
    }

    [Display(Name = "Runtime Disabled Understood")]
    public bool RuntimeDisabledUnderstood
    {
        get => runtimeDisabledUnderstood;
        set
        {
            if (SetProperty(ref runtimeDisabledUnderstood, value))
            {
                OnPropertyChanged(nameof(IsComfortCheckComplete));
                OnPropertyChanged(nameof(CanApproveMockGrant));
                OnPropertyChanged(nameof(DecisionControlsHint));
            }
        }
    }

    [Display(Name = "No Runtime Action Understood")]
    public bool NoRuntimeActionUnderstood
    {
        get => noRuntimeActionUnderstood;
        set
        {
            if (SetProperty(ref noRuntimeActionUnderstood, value))
            {
                OnPropertyChanged(nameof(IsComfortCheckComplete));
                OnPropertyChanged(nameof(CanApproveMockGrant));
                OnPropertyChanged(nameof(DecisionControlsHint));
            }
        }
    }

    [Display(Name = "Is Comfort Check Complete")]
    public bool IsComfortCheckComplete =>
        PreviewRequestUnderstood &&
        MockGrantOnlyUnderstood &&
        RuntimeDisabledUnderstood &&
        NoRuntimeActionUnderstood;

    [Display(Name = "Share Card Status")]
    public string ShareCardStatus
    {
        get => shareCardStatus;
        private set => SetProperty(ref shareCardStatus, value);
    }

    [Display(Name = "Post Decision Context Summary")]
    public string PostDecisionContextSummary
    {
        get => postDecisionContextSummary;
        private set => SetProperty(ref postDecisionContextSummary, value);
    }

    [Display(Name = "Decision Meaning Text")]
    public string DecisionMeaningText
    {
        get => decisionMeaningText;
        private set => SetProperty(ref decisionMeaningText, value);
    }

    [Display(Name = "Last Share Card Path")]
    public string LastShareCardPath
    {
        get => lastShareCardPath;
        private set => SetProperty(ref lastShareCardPath, value);
    }

    [Display(Name = "Shareable Explanation")]
    public string ShareableExplanation
    {
        get => shareableExplanation;
        private set => SetProperty(ref shareableExplanation, value);
    }

    [Display(Name = "Status Message")]
    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    public async Task LoadAsync()
    {
        await RefreshActiveDorteRioSessionsAsync();
        // Cleared and refilled rather than merged, so requests decided elsewhere drop out of the
        // list.
        PendingRequests.Clear();
        foreach (var request in await permissionService.ListPendingRequestsAsync())
        {
            PendingRequests.Add(request);
        }

        // Fetched once and split in memory into the pending list and the history list.
        var inboxRequests = await inboxService.ListAllAsync();
        PendingInboxRequests.Clear();
        foreach (var request in inboxRequests
                     .Where(request => request.Status == AgentInboxRequestStatus.Pending)
                     .OrderByDescending(request => request.CreatedUtc))
        {
            PendingInboxRequests.Add(request);
        }

        RecentDecisionRequests.Clear();
        foreach (var request in inboxRequests
                     .Where(request => request.Status is not AgentInboxRequestStatus.Pending and not AgentInboxRequestStatus.Executed)
                     .OrderByDescending(request => request.DecisionUtc ?? request.CreatedUtc)
                     .ThenByDescending(request => request.CreatedUtc))
        {
            RecentDecisionRequests.Add(request);
        }

        // Fallback chain. With no inbox selection and at least one pending request, the newest is
        // selected through the setter. An existing inbox selection reloads its room. With no
        // pending selection, the newest history item is opened. Otherwise the current history item
        // reloads quietly.
        if (SelectedInboxRequest is null && PendingInboxRequests.Count > 0)
        {
            SelectedInboxRequest = PendingInboxRequests[0];
        }
        else if (SelectedInboxRequest is not null)
        {
            await LoadSelectedRequestRoomAsync(SelectedInboxRequest);
        }
        else if (SelectedDecisionHistoryRequest is null && RecentDecisionRequests.Count > 0)
        {
            // Assigned through the field and awaited below, so the load finishes before LoadAsync
            // returns instead of running unawaited from the setter.
            selectedDecisionHistoryRequest = RecentDecisionRequests[0];
            OnPropertyChanged(nameof(SelectedDecisionHistoryRequest));
            NotifyDecisionControlStateChanged();
            await LoadSelectedDecisionHistoryRequestRoomAsync(selectedDecisionHistoryRequest, updateStatus: true);
        }
        else if (SelectedDecisionHistoryRequest is not null)
        {
            // updateStatus is false so a routine reload does not replace the message from the
            // action that called LoadAsync.
            await LoadSelectedDecisionHistoryRequestRoomAsync(SelectedDecisionHistoryRequest, updateStatus: false);
        }
    }

    /// <summary>
    /// Refreshes every listed session one at a time. A failure skips only that session, and the
    /// visible list is read again afterwards.
    /// </summary>
    private async Task RefreshActiveDorteRioSessionsAsync()
    {
        var activeSessions = await dorteRioActiveSessions.ListSessionsAsync();
        var refreshed = 0;
        foreach (var session in activeSessions)
        {
            try
            {
                // Each session gets its own clock reading, taken just before its refresh.
                await dorteRioActiveSessions.RefreshSessionAsync(session.LocalRequestId, clock.UtcNow());
                refreshed++;
            }
            catch (Exception exception) when (
                exception is ArgumentException
                or HttpRequestException
                or InvalidOperationException
                or TaskCanceledException)
            {
                // With several failures, only the last message remains, and a later success count
                // replaces it too.
                StatusMessage = $"DorteRio refresh paused for {session.LocalRequestId}: {exception.Message}";
            }
        }

        ActiveDorteRioSessions.Clear();
        // Listed a second time so the collection shows state written by the refresh calls.
        foreach (var session in await dorteRioActiveSessions.ListSessionsAsync())
        {
            ActiveDorteRioSessions.Add(session);
        }

        // Example: three sessions with one failure gives "refreshed 2", which overwrites the
        // failure message.
        if (refreshed > 0)
        {
            StatusMessage = $"DorteRio sync refreshed {refreshed} active plugin-gated session(s). Remote instructions appear in the session messages.";
        }
    }

    /// <summary>
    /// Allow and deny for real permission requests share SubmitSelectedDecisionAsync. The inbox
    /// pair shares SubmitSelectedInboxDecisionAsync.
    /// </summary>
    public Task ApproveSelectedRequestAsync() => SubmitSelectedDecisionAsync(ApprovalDecision.Approved);

    public Task DenySelectedRequestAsync() => SubmitSelectedDecisionAsync(ApprovalDecision.Denied);

    public Task ApproveSelectedInboxRequestAsync() => SubmitSelectedInboxDecisionAsync(AgentInboxRequestDecision.Approve);

    public Task DenySelectedInboxRequestAsync() => SubmitSelectedInboxDecisionAsync(AgentInboxRequestDecision.Deny);

    public async Task CreateDemoAgentRequestAsync()
    {
        // The demo request is created with Pending status, so the LoadAsync below puts it in
        // PendingInboxRequests.
        var request = await inboxService.CreateFromScenarioAsync(DemoScenarioKey, DemoRequestActor, AgentInboxRequestSource.Demo, clock.UtcNow(), initialStatus: AgentInboxRequestStatus.Pending);
        // Makes sure the room exists before LoadAsync triggers any room loading for the new
        // request.
        await requestRoomService.GetOrCreateAsync(request.RequestId, clock.UtcNow());
        var status = await trayStatusService.GetSnapshotAsync();
        // The tray reads a fresh snapshot so its icon reflects the added pending request.
        await trayIconService.UpdateAsync(status);
        await LoadAsync();
        // Prefers the reloaded list instance, matched case-insensitively by id, and falls back to
        // the object the service returned. If LoadAsync already selected it, the setter makes no
        // change.
        SelectedInboxRequest = PendingInboxRequests.FirstOrDefault(item => string.Equals(item.RequestId, request.RequestId, StringComparison.OrdinalIgnoreCase)) ?? request;
        // Assigned and awaited here so the room is in place even while the setter's unawaited load
        // is still running.
        SelectedRequestRoom = await requestRoomService.GetOrCreateAsync(request.RequestId, clock.UtcNow());
        // Set last, after LoadAsync, so any status written during the reload is replaced.
        StatusMessage = $"Safe demo request {request.RequestId} created and selected. Review the comfort check before mock approval; no runtime endpoint access is activated.";
    }

    public async Task OpenSelectedRequestRoomAsync()
    {
        // A selected history item does not count here. Only a selected inbox request can open a
        // room.
        if (SelectedInboxRequest is null)
        {
            StatusMessage = SelectDemoInboxRequestMessage;
            return;
        }

        SelectedRequestRoom = await requestRoomService.GetOrCreateAsync(SelectedInboxRequest.RequestId, clock.UtcNow());
        StatusMessage = "Request room opened locally. Nothing was sent to an agent.";
    }

    public async Task OpenSelectedDecisionHistoryRequestAsync()
    {
        if (SelectedDecisionHistoryRequest is null)
        {
            StatusMessage = "Select a recent local decision first.";
            return;
        }

        await LoadSelectedDecisionHistoryRequestRoomAsync(SelectedDecisionHistoryRequest, updateStatus: true);
    }

    public async Task AddOwnerNoteAsync()
    {
        // Returns the open room's id first and the selected inbox request's id otherwise, so a
        // history room also accepts notes.
        var requestId = GetSelectedOrRoomRequestId();
        if (requestId is null)
        {
            StatusMessage = SelectDemoOrRoomRequestMessage;
            return;
        }

        // The service returns the updated room snapshot, which replaces SelectedRequestRoom so the
        // view shows the note at once.
        SelectedRequestRoom = await requestRoomService.AddOwnerNoteAsync(requestId, OwnerNoteDraft, "GaldeVo Connect UI", clock.UtcNow());
        StatusMessage = "Private owner note saved locally. It was not transmitted.";
    }

    public async Task DraftClarificationAsync()
    {
        var requestId = GetSelectedOrRoomRequestId();
        if (requestId is null)
        {
            StatusMessage = SelectDemoOrRoomRequestMessage;
            return;
        }

        // Saves ClarificationQuestion against the room under the UI actor name. The returned
        // snapshot becomes the shown room.
        SelectedRequestRoom = await requestRoomService.DraftClarificationAsync(requestId, ClarificationQuestion, "GaldeVo Connect UI", clock.UtcNow());
        StatusMessage = "Clarification draft saved locally. Copy it manually if useful; no message was sent.";
    }

    public async Task SnoozeSelectedInboxRequestAsync()
    {
        if (SelectedInboxRequest is null)
        {
            StatusMessage = SelectDemoInboxRequestMessage;
            return;
        }

        // One clock reading serves as both the base of the snooze deadline and the time the action
        // is recorded.
        var now = clock.UtcNow();
        // Raises values below 1 to 1, for example 0 or -5 become 1. The label rounds but the
        // deadline does not: 2.6 adds 2.6 minutes and displays "3 minute(s)".
        var minutes = Math.Max(1, SnoozeMinutes);
        SelectedRequestRoom = await requestRoomService.SnoozeAsync(
            SelectedInboxRequest.RequestId,
            now.AddMinutes(minutes),
            $"Review again in {minutes:0} minute(s).",
            now);
        StatusMessage = $"Request room snoozed for {minutes:0} minute(s). This is a local reminder state only.";
    }

    public async Task GenerateShareCardAsync()
    {
        var requestId = GetSelectedOrRoomRequestId();
        if (requestId is null)
        {
            StatusMessage = SelectDemoOrRoomRequestMessage;
            return;
        }

        // Always asks for Markdown. The returned LocalPath and FileName feed the two status
        // properties.
        var card = await shareCardService.GenerateShareCardAsync(requestId, ShareCardFormat.Markdown, clock.UtcNow());
        LastShareCardPath = card.LocalPath;
        ShareCardStatus = $"Share card generated locally: {card.FileName}. It was not uploaded.";
        StatusMessage = "Local share card generated. Private notes were excluded; runtime endpoint access remains disabled.";
    }

    public async Task GenerateExplanationAsync()
    {
        var requestId = GetSelectedOrRoomRequestId();
        if (requestId is null)
        {
            StatusMessage = SelectDemoOrRoomRequestMessage;
            return;
        }

        // Only ShareableExplanation and StatusMessage change. The room and share-card status stay
        // as they were.
        var explanation = await shareCardService.GenerateExplanationAsync(requestId, clock.UtcNow());
        ShareableExplanation = explanation.ExplanationText;
        StatusMessage = "Plain-language explanation generated locally. Copy it manually if useful.";
    }

    private async Task SubmitSelectedDecisionAsync(ApprovalDecision decision)
    {
        if (SelectedRequest is null)
        {
            StatusMessage = "Select a pending request first.";
            return;
        }

        // Kept in a local so the message below uses the request that was decided, whatever later
        // assignments do to SelectedRequest.
        var request = SelectedRequest;
        var envelope = await permissionService.SubmitDecisionAsync(request.RequestId, decision, "GaldeVo Connect UI");
        // Requests of type "remote.desktopAction" get a message for allow or deny. Every other
        // type gets the generic decision-and-audit line.
        StatusMessage = request.RequestType == "remote.desktopAction"
            ? decision == ApprovalDecision.Approved
                ? $"Allowed once: {envelope.RequestId}. The exact remote action may run when its authenticated session retries."
                : $"Denied: {envelope.RequestId}. The authenticated remote session will receive a rejection."
            : $"{envelope.Decision} request {envelope.RequestId}. Audit event created.";
        // Runs after StatusMessage is set, so a session refresh or an opened history item during
        // the reload can replace that message.
        await LoadAsync();
    }

    private async Task SubmitSelectedInboxDecisionAsync(AgentInboxRequestDecision decision)
    {
        if (SelectedInboxRequest is null)
        {
            StatusMessage = SelectDemoInboxRequestMessage;
            return;
        }

        // Only approval is blocked. Deny goes straight through without the checklist.
        if (decision == AgentInboxRequestDecision.Approve && !IsComfortCheckComplete)
        {
            StatusMessage = "Complete the comfort check before recording a mock approval. Nothing is blocked for denial.";
            return;
        }

        var updated = await inboxService.SubmitDecisionAsync(
            SelectedInboxRequest.RequestId,
            decision,
            "GaldeVo Connect UI",
            clock.UtcNow(),
            decisionNote: "This records a mock decision only. No runtime endpoint access is activated.");
        // A receipt is written for every recorded decision, approve or deny, before the lists are
        // reloaded.
        await requestRoomService.CreateDecisionReceiptAsync(updated.RequestId, clock.UtcNow());
        var status = await trayStatusService.GetSnapshotAsync();
        await trayIconService.UpdateAsync(status);
        // Built before LoadAsync and assigned only at the end, so reload messages cannot replace
        // the decision result.
        var finalStatus = $"{updated.Status} preview request {updated.RequestId}. A local decision receipt was created; no runtime endpoint access is activated.";
        await LoadAsync();
        // Uses GetAsync rather than GetOrCreateAsync because the room already exists by this
        // point.
        SelectedRequestRoom = await requestRoomService.GetAsync(updated.RequestId);
        // The explanation is regenerated so it reflects the decision just recorded.
        var explanation = await shareCardService.GenerateExplanationAsync(updated.RequestId, clock.UtcNow());
        ShareableExplanation = explanation.ExplanationText;
        StatusMessage = finalStatus;
    }

    private async Task LoadSelectedRequestRoomAsync(AgentInboxRequest? request)
    {
        // Clearing the inbox selection resets every per-request display and the comfort-check
        // ownership.
        if (request is null)
        {
            SelectedRequestRoom = null;
            PostDecisionContextSummary = "Select or create a request to see its local receipt context.";
            DecisionMeaningText = "Select a request to see what a local decision would mean.";
            comfortCheckRequestId = null;
            ResetComfortCheck();
            ComfortChecks.Clear();
            return;
        }

        // Computed before any await, against the id whose flags are currently held.
        var requestChanged = !string.Equals(comfortCheckRequestId, request.RequestId, StringComparison.OrdinalIgnoreCase);
        SelectedRequestRoom = await requestRoomService.GetOrCreateAsync(request.RequestId, clock.UtcNow());
        // Pending requests get a fixed line. Decided ones show their status, type and
        // DecisionNote.
        PostDecisionContextSummary = request.Status == AgentInboxRequestStatus.Pending
            ? $"Viewing pending preview request: {request.RequestType}. No local decision has been recorded yet."
            : $"Viewing {request.Status} local decision: {request.RequestType}. {request.DecisionNote}";
        // Approved and Denied have their own text. Any other non-pending status falls to the
        // generic history line.
        DecisionMeaningText = request.Status switch
        {
            AgentInboxRequestStatus.Pending => "No decision has been recorded yet. Approval would record a mock grant; denial would record a local denial. No request runs.",
            AgentInboxRequestStatus.Approved => "Approved local decision recorded a mock grant only. No request ran.",
            AgentInboxRequestStatus.Denied => "Denied local decision recorded a local denial only. No request ran.",
            _ => $"{request.Status} local decision is recorded only in local history. No request ran."
        };
        // Share-card status comes from files on disk, not from the room snapshot.
        ApplyLatestShareCardPath(request.RequestId);
        ComfortChecks.Clear();
        foreach (var check in await shareCardService.GetComfortChecklistAsync(request.RequestId))
        {
            ComfortChecks.Add(check);
        }

        // Flags reset only when the request id differs, so reloading the same request after
        // LoadAsync keeps ticked boxes.
        if (requestChanged)
        {
            comfortCheckRequestId = request.RequestId;
            ResetComfortCheck();
        }
    }

    private async Task LoadSelectedDecisionHistoryRequestRoomAsync(AgentInboxRequest? request, bool updateStatus)
    {
        // Unlike the inbox loader, null does nothing, so the previous room and texts stay shown.
        if (request is null)
        {
            return;
        }

        SelectedRequestRoom = await requestRoomService.GetOrCreateAsync(request.RequestId, clock.UtcNow());
        PostDecisionContextSummary = $"Viewing {request.Status} local decision: {request.RequestType}. {request.DecisionNote}";
        // Expired has its own text here. Pending and any other status fall to the default.
        DecisionMeaningText = request.Status switch
        {
            AgentInboxRequestStatus.Approved => "Approved local decision recorded a mock grant only. No request ran.",
            AgentInboxRequestStatus.Denied => "Denied local decision recorded a local denial only. No request ran.",
            AgentInboxRequestStatus.Expired => "Expired local decision means no approval or denial was recorded before the review window ended. No request ran.",
            _ => "No decision has been recorded yet. Approval would record a mock grant; denial would record a local denial. No request runs."
        };
        ApplyLatestShareCardPath(request.RequestId);
        ComfortChecks.Clear();
        foreach (var check in await shareCardService.GetComfortChecklistAsync(request.RequestId))
        {
            ComfortChecks.Add(check);
        }

        // History views always reset the flags and take ownership of them, so returning to a
        // pending request counts as a change and starts unticked.
        comfortCheckRequestId = request.RequestId;
        ResetComfortCheck();
        // The history selection is set before this runs, so the hint switches to the history text
        // and approval stays off.
        NotifyDecisionControlStateChanged();
        if (updateStatus)
        {
            StatusMessage = $"{request.Status} local decision {request.RequestId} opened from history. Receipts and share-card status stay local.";
        }
    }

    private void ResetComfortCheck()
    {
        PreviewRequestUnderstood = false;
        MockGrantOnlyUnderstood = false;
        RuntimeDisabledUnderstood = false;
        NoRuntimeActionUnderstood = false;
    }

    private string? GetSelectedOrRoomRequestId()
    {
        // A non-blank room id wins. Otherwise the inbox request id is used, and blank or absent
        // ids in both give null.
        return string.IsNullOrWhiteSpace(SelectedRequestRoom?.RequestId)
            ? string.IsNullOrWhiteSpace(SelectedInboxRequest?.RequestId) ? null : SelectedInboxRequest.RequestId
            : SelectedRequestRoom.RequestId;
    }

    /// <summary>
    /// These four properties are computed from the selections, so every change of selection must
    /// raise them together.
    /// </summary>
    private void NotifyDecisionControlStateChanged()
    {
        OnPropertyChanged(nameof(HasSelectedPendingInboxRequest));
        OnPropertyChanged(nameof(IsViewingDecisionHistory));
        OnPropertyChanged(nameof(CanApproveMockGrant));
        OnPropertyChanged(nameof(DecisionControlsHint));
    }

    private void ApplyLatestShareCardPath(string requestId)
    {
        // Looks only in the share-cards folder under the app data root. If that folder does not
        // exist, the status resets to "not found".
        var shareCardDirectory = Path.Combine(pathProvider.GetRootDirectory(), "share-cards");
        if (!Directory.Exists(shareCardDirectory))
        {
            LastShareCardPath = string.Empty;
            ShareCardStatus = "No share card found for this request yet.";
            return;
        }

        // Files are matched by a name prefix that includes the request id, and the newest write
        // time wins. For request "abc", "galdevo-share-card-abc-1.md" and
        // "galdevo-share-card-abc-2.md" both match, and the more recently written one is chosen.
        var latest = Directory.EnumerateFiles(shareCardDirectory, $"galdevo-share-card-{requestId}-*.*")
            .Select(path => new FileInfo(path))
            .OrderByDescending((FileInfo file) => file.LastWriteTimeUtc)
            .FirstOrDefault();
        if (latest is null)
        {
            LastShareCardPath = string.Empty;
            ShareCardStatus = "No share card found for this request yet.";
            return;
        }

        LastShareCardPath = latest.FullName;
        ShareCardStatus = $"Latest local share card found: {latest.Name}. It was not uploaded.";
    }
}
