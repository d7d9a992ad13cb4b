/*
 * Turns pending local permission requests, agent inbox requests, audit events, grants and settings
 * into bindable dashboard text, and lets the owner allow or deny the selected pending item.
 * RefreshAsync is the central pass: it reloads both pending lists newest-first, restores or picks
 * a selection, then rewrites the status strings from the loaded data. The approve and deny
 * commands take the permission path when a permission request is selected and the inbox path
 * otherwise. Each path submits the decision, updates the tray, refreshes, and then replaces
 * StatusMessage with an outcome line. The two selection properties exclude each other, and
 * changing either one rebuilds the pending-action headline and summary.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class DashboardViewModel : ViewModelBase
{
    private readonly IAuditLog auditLog;
    private readonly IPermissionManifestService permissionManifestService;
    private readonly ISettingsStore settingsStore;
    private readonly IAgentInboxService inboxService;
    private readonly IRequestRoomService requestRoomService;
    private readonly ITrayStatusService trayStatusService;
    private readonly ITrayIconService trayIconService;
    private readonly IUtcClock clock;
    /// <summary>
    /// The two selection backing fields: after either selection setter runs with a non-null value,
    /// the other field is null, so at most one pending item is selected.
    /// </summary>
    private AgentInboxRequest? selectedPendingInboxRequest;
    private LocalPermissionRequest? selectedPendingPermissionRequest;
    /// <summary>
    /// Number of pending permission requests as of the last RefreshAsync, which is the only place
    /// it is assigned; UpdatePendingActionCopy reads it when nothing is selected.
    /// </summary>
    private int pendingPermissionEnvelopeCount;
    /// <summary>
    /// These initial strings show until the first RefreshAsync. Runtime connector and MCP relay
    /// status keep their initial values, since no method in this class assigns them.
    /// </summary>
    private string appStatus = "Remote access is off";
    private string runtimeConnectorStatus = "Runtime connector: Planned / Disabled";
    private string mcpRelayStatus = "MCP relay: Planned / Disabled";
    private string commandExecutionStatus = "Enabled For Owner-Scoped Local Sessions";
    private string lastAuditEvent = "No audit events yet.";
    private string currentPermissionProfile = "DorteRio install gates remote access; local files and commands keep their own controls.";
    private string dorteRioStatus = "Remote access off";
    private string statusMessage = "Install relay-plugin.example separately to receive protected remote messages; that install is the remote-access consent boundary.";
    private string pendingActionHeadline = "No requests waiting";
    private string pendingActionSummary = "Local request-room items appear here as plain-language cards. DorteRio messages arrive as connected-session activity from the separate plugin install.";
    private string dashboardNextActionTitle = "Chat with your local endpoints";
    private string dashboardNextActionSummary = "Type a message here. Use Choose model when Enter needs a verified full local model.";
    private string dashboardLocalModelReadiness = "Choose model sits beside Enter and opens the full local model picker.";
    private string dashboardRequestsReadiness = "No local request-room decisions waiting. DorteRio messages use the separate plugin install consent boundary.";
    private string dashboardSettingsReadiness = "All owner settings live in Settings tabs, with search and an ownership map.";
    private string dashboardPluginsReadiness = "relay-plugin.example and recall-plugin.example are the current selectable endpoint plugins. Open Settings > Plugins; accepted relay-plugin.example install is the remote-access consent boundary.";

    [Display(Name = "Pending Preview Actions")]
    public ObservableCollection<AgentInboxRequest> PendingInboxRequests { get; } = new();
    [Display(Name = "Pending Permission Actions")]
    public ObservableCollection<LocalPermissionRequest> PendingPermissionRequests { get; } = new();

    public DashboardViewModel(
        IAuditLog auditLog,
        IPermissionManifestService permissionManifestService,
        ISettingsStore settingsStore,
        IAgentInboxService inboxService,
        IRequestRoomService requestRoomService,
        ITrayStatusService trayStatusService,
        ITrayIconService trayIconService,
        IUtcClock clock)
    {
        this.auditLog = auditLog;
        this.permissionManifestService = permissionManifestService;
        this.settingsStore = settingsStore;
        this.inboxService = inboxService;
        this.requestRoomService = requestRoomService;
        this.trayStatusService = trayStatusService;
        this.trayIconService = trayIconService;
        this.clock = clock;
        // With the toolkit's default options, each command reports CanExecute false while its own
        // task runs, but the four commands do not block one another.
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        CreateSafeDemoRequestCommand = new AsyncRelayCommand(CreateSafeDemoRequestAsync);
        ApproveSelectedPendingActionCommand = new AsyncRelayCommand(ApproveSelectedPendingActionAsync);
        DenySelectedPendingActionCommand = new AsyncRelayCommand(DenySelectedPendingActionAsync);
    }

    [Display(Name = "Refresh Command")]
    public IAsyncRelayCommand RefreshCommand { get; }
    [Display(Name = "Create Safe Demo Request Command")]
    public IAsyncRelayCommand CreateSafeDemoRequestCommand { get; }
    [Display(Name = "Approve Selected Pending Action Command")]
    public IAsyncRelayCommand ApproveSelectedPendingActionCommand { get; }
    [Display(Name = "Deny Selected Pending Action Command")]
    public IAsyncRelayCommand DenySelectedPendingActionCommand { get; }

    [Display(Name = "Selected Pending Inbox Request")]
    public AgentInboxRequest? SelectedPendingInboxRequest
    {
        get => selectedPendingInboxRequest;
        set
        {
            // SetProperty returns false when the value is unchanged, so selecting the same request
            // again skips the clearing and copy rebuild below.
            if (SetProperty(ref selectedPendingInboxRequest, value))
            {
                // Clearing the other selection through its field, not its setter, avoids a second
                // UpdatePendingActionCopy call; the change is raised by hand so bound lists drop
                // their highlight.
                if (value is not null && selectedPendingPermissionRequest is not null)
                {
                    selectedPendingPermissionRequest = null;
                    OnPropertyChanged(nameof(SelectedPendingPermissionRequest));
                }

                // Runs after the other selection is cleared, so the headline describes only the
                // item now selected.
                UpdatePendingActionCopy();
                // HasSelectedPendingAction is computed, so it gets no change notice unless one is
                // raised here.
                OnPropertyChanged(nameof(HasSelectedPendingAction));
            }
        }
    }

    [Display(Name = "Selected Pending Permission Request")]
    public LocalPermissionRequest? SelectedPendingPermissionRequest
    {
        get => selectedPendingPermissionRequest;
        set
        {
            // Mirror of the inbox setter: choosing a permission request clears any inbox
            // selection, which keeps the approve and deny routing unambiguous.
            if (SetProperty(ref selectedPendingPermissionRequest, value))
            {
                if (value is not null && selectedPendingInboxRequest is not null)
                {
                    selectedPendingInboxRequest = null;
                    OnPropertyChanged(nameof(SelectedPendingInboxRequest));
                }

                UpdatePendingActionCopy();
                OnPropertyChanged(nameof(HasSelectedPendingAction));
            }
        }
    }

    [Display(Name = "Has Selected Pending Action")]
    public bool HasSelectedPendingAction => SelectedPendingPermissionRequest is not null || SelectedPendingInboxRequest is not null;
    [Display(Name = "Pending Action Count")]
    public int PendingActionCount => PendingInboxRequests.Count + PendingPermissionRequests.Count;

    [Display(Name = "Pending Permission Envelope Count")]
    public int PendingPermissionEnvelopeCount
    {
        get => pendingPermissionEnvelopeCount;
        private set
        {
            // Also notifies PendingActionCount, although that count reads the collections, not
            // this field.
            if (SetProperty(ref pendingPermissionEnvelopeCount, value))
            {
                OnPropertyChanged(nameof(PendingActionCount));
            }
        }
    }
    [Display(Name = "Pending Action Headline")]
    public string PendingActionHeadline { get => pendingActionHeadline; private set => SetProperty(ref pendingActionHeadline, value); }
    [Display(Name = "Pending Action Summary")]
    public string PendingActionSummary { get => pendingActionSummary; private set => SetProperty(ref pendingActionSummary, value); }
    [Display(Name = "Status Message")]
    public string StatusMessage { get => statusMessage; private set => SetProperty(ref statusMessage, value); }
    [Display(Name = "Dashboard Next Action Title")]
    public string DashboardNextActionTitle { get => dashboardNextActionTitle; private set => SetProperty(ref dashboardNextActionTitle, value); }
    [Display(Name = "Dashboard Next Action Summary")]
    public string DashboardNextActionSummary { get => dashboardNextActionSummary; private set => SetProperty(ref dashboardNextActionSummary, value); }
    [Display(Name = "Dashboard Local Model Readiness")]
    public string DashboardLocalModelReadiness { get => dashboardLocalModelReadiness; private set => SetProperty(ref dashboardLocalModelReadiness, value); }
    [Display(Name = "Dashboard Requests Readiness")]
    public string DashboardRequestsReadiness { get => dashboardRequestsReadiness; private set => SetProperty(ref dashboardRequestsReadiness, value); }
    [Display(Name = "Dashboard Settings Readiness")]
    public string DashboardSettingsReadiness { get => dashboardSettingsReadiness; private set => SetProperty(ref dashboardSettingsReadiness, value); }
    [Display(Name = "Dashboard Plugins Readiness")]
    public string DashboardPluginsReadiness { get => dashboardPluginsReadiness; private set => SetProperty(ref dashboardPluginsReadiness, value); }

    [Display(Name = "App Status")]
    public string AppStatus { get => appStatus; private set => SetProperty(ref appStatus, value); }
    [Display(Name = "Runtime Connector Status")]
    public string RuntimeConnectorStatus { get => runtimeConnectorStatus; private set => SetProperty(ref runtimeConnectorStatus, value); }
    [Display(Name = "Mcp Relay Status")]
    public string McpRelayStatus { get => mcpRelayStatus; private set => SetProperty(ref mcpRelayStatus, value); }
    [Display(Name = "Command Execution Status")]
    public string CommandExecutionStatus { get => commandExecutionStatus; private set => SetProperty(ref commandExecutionStatus, value); }
    [Display(Name = "Last Audit Event")]
    public string LastAuditEvent { get => lastAuditEvent; private set => SetProperty(ref lastAuditEvent, value); }
    [Display(Name = "Current Permission Profile")]
    public string CurrentPermissionProfile { get => currentPermissionProfile; private set => SetProperty(ref currentPermissionProfile, value); }
    [Display(Name = "DorteRio Status")]
    public string DorteRioStatus { get => dorteRioStatus; private set => SetProperty(ref dorteRioStatus, value); }

    public async Task RefreshAsync()
    {
        // All sources are loaded before any collection is touched, so the lists are cleared and
        // refilled only after every await has finished.
        var events = await auditLog.ListAsync();
        var pendingPermissionRequests = await permissionManifestService.ListPendingRequestsAsync();
        var grants = await permissionManifestService.ListApprovedGrantsAsync(CancellationToken.None);
        var pendingInboxRequests = await inboxService.ListPendingAsync();
        var settings = await settingsStore.LoadAsync();
        // Selections are remembered by RequestId, not by object, so the previous choice can be
        // matched among the reloaded items; an empty string stands in when nothing is selected.
        var selectedInboxRequestId = SelectedPendingInboxRequest?.RequestId ?? string.Empty;
        var selectedPermissionRequestId = SelectedPendingPermissionRequest?.RequestId ?? string.Empty;

        PendingPermissionRequests.Clear();
        // Sorted by CreatedUtc descending, so index 0 holds the most recent request.
        foreach (var item in pendingPermissionRequests.OrderByDescending(request => request.CreatedUtc))
        {
            PendingPermissionRequests.Add(item);
        }

        PendingInboxRequests.Clear();
        foreach (var request in pendingInboxRequests.OrderByDescending(item => item.CreatedUtc))
        {
            PendingInboxRequests.Add(request);
        }

        // Raised once, after both lists are rebuilt, so bindings read the final total.
        OnPropertyChanged(nameof(PendingActionCount));
        PendingPermissionEnvelopeCount = PendingPermissionRequests.Count;
        // Permission requests take precedence. When any exist, one is always selected: the
        // previous one by RequestId, otherwise the newest. Its setter then clears any inbox
        // selection. For example, with 2 permission and 3 inbox requests and inbox item X selected
        // before, the newest permission request ends up selected and X is dropped.
        if (PendingPermissionRequests.Count > 0)
        {
            SelectedPendingPermissionRequest = PendingPermissionRequests.FirstOrDefault(request => string.Equals(request.RequestId, selectedPermissionRequestId, StringComparison.OrdinalIgnoreCase))
                ?? PendingPermissionRequests[0];
        }
        else
        {
            // Only when no permission requests are pending is the inbox selection restored,
            // falling back to the newest inbox item, or null when that list is empty too.
            SelectedPendingPermissionRequest = null;
            SelectedPendingInboxRequest = PendingInboxRequests.FirstOrDefault(request => string.Equals(request.RequestId, selectedInboxRequestId, StringComparison.OrdinalIgnoreCase))
                ?? PendingInboxRequests.FirstOrDefault();
        }

        // Uses the last element in the order ListAsync returns. The "u" format prints a sortable
        // UTC date-time ending in Z.
        var latest = events.LastOrDefault();
        LastAuditEvent = latest is null ? "No audit events yet." : $"{latest.UtcTimestamp:u} - {latest.EventType} - {latest.Decision}";
        CurrentPermissionProfile = grants.Count == 0
            ? "Secure: Remote access is plugin-gated and every action still follows local approval policy."
            : $"Secure: {grants.Count} active local permission grant(s).";
        // Precedence is pending decisions first, then remote receiving, then local only. For
        // example, 1 pending request with receiving on still shows "Waiting for Decision".
        AppStatus = PendingActionCount > 0 ? "Waiting for Decision" : settings.DorteRioReceivingEnabled ? "Remote Enabled" : "Local Only";
        CommandExecutionStatus = settings.CommandExecutionStatus;
        // Two flags give three states; the advertised-endpoint flag matters only when receiving is
        // enabled.
        DorteRioStatus = settings.DorteRioReceivingEnabled
            ? settings.DorteRioAdvertisedEndpointEnabled
                ? "Remote Enabled - exact actions still require local manual or auto approval."
                : "Connected Account - finish endpoint setup before receiving requests."
            : "Local Only - nobody can send requests to this computer.";
        StatusMessage = PendingActionCount == 0
            ? "Secure. No local action decisions are waiting. DorteRio access still uses local approval policy."
            : $"Waiting for Decision: {PendingActionCount} request(s) need your decision.";
        // Both calls come last because they read PendingActionCount and
        // PendingPermissionEnvelopeCount, which are set above.
        UpdateDashboardStartHere(settings);
        UpdatePendingActionCopy();
    }

    public async Task CreateSafeDemoRequestAsync()
    {
        // One timestamp is shared by the inbox request and its request room, so both carry the
        // same creation time.
        var now = clock.UtcNow();
        var request = await inboxService.CreateFromScenarioAsync("localhost-health-check", "GaldeVo Connect Dashboard", AgentInboxRequestSource.Local, now);
        // The request room is keyed by the new request's RequestId.
        await requestRoomService.GetOrCreateAsync(request.RequestId, now);
        await UpdateTrayAsync();
        // Refresh runs after creation so the new request is in PendingInboxRequests before it is
        // selected below.
        await RefreshAsync();
        // Overrides the selection RefreshAsync made. If a permission request was auto-selected,
        // this setter clears it because the value here is non-null.
        SelectedPendingInboxRequest = PendingInboxRequests.FirstOrDefault(item => string.Equals(item.RequestId, request.RequestId, StringComparison.OrdinalIgnoreCase));
        // Set after RefreshAsync, which would otherwise overwrite it with its own summary.
        StatusMessage = "Test request created. Review it, then allow once or deny it from this dashboard.";
    }

    public async Task ApproveSelectedPendingActionAsync()
    {
        // Permission requests are checked first; given the selection invariant, only one of the
        // two can be set here.
        if (SelectedPendingPermissionRequest is not null)
        {
            await SubmitSelectedPermissionDecisionAsync(ApprovalDecision.Approved);
            return;
        }

        // The inbox path handles a missing selection itself by posting a prompt instead of
        // submitting.
        await SubmitSelectedPendingActionDecisionAsync(
            AgentInboxRequestDecision.Approve,
            "Allowed once from the dashboard. This records a mock grant only; no runtime endpoint access is activated.");
    }

    public async Task DenySelectedPendingActionAsync()
    {
        if (SelectedPendingPermissionRequest is not null)
        {
            await SubmitSelectedPermissionDecisionAsync(ApprovalDecision.Denied);
            return;
        }

        await SubmitSelectedPendingActionDecisionAsync(
            AgentInboxRequestDecision.Deny,
            "Denied from the dashboard. No runtime endpoint access is activated.");
    }

    private async Task SubmitSelectedPendingActionDecisionAsync(AgentInboxRequestDecision decision, string decisionNote)
    {
        // Guard for the case where neither kind is selected; nothing is submitted or refreshed.
        if (SelectedPendingInboxRequest is null)
        {
            StatusMessage = "Select a pending action first.";
            return;
        }

        // The clock is read separately for the decision and the receipt, so the two timestamps may
        // differ slightly.
        var updated = await inboxService.SubmitDecisionAsync(
            SelectedPendingInboxRequest.RequestId,
            decision,
            "GaldeVo Connect Dashboard",
            clock.UtcNow(),
            decisionNote);
        // The receipt uses the RequestId from the returned record, not from the selection, which
        // RefreshAsync is about to replace.
        await requestRoomService.CreateDecisionReceiptAsync(updated.RequestId, clock.UtcNow());
        await UpdateTrayAsync();
        await RefreshAsync();
        // Written after RefreshAsync so the outcome line is not overwritten by the refresh
        // summary.
        StatusMessage = $"{updated.Status} request {updated.RequestId}. A local receipt was created.";
    }

    private async Task SubmitSelectedPermissionDecisionAsync(ApprovalDecision decision)
    {
        if (SelectedPendingPermissionRequest is null)
        {
            StatusMessage = "Select a pending action first.";
            return;
        }

        // The id is captured before any await because RefreshAsync replaces
        // SelectedPendingPermissionRequest, possibly with another request.
        var requestId = SelectedPendingPermissionRequest.RequestId;
        var outcome = await permissionManifestService.SubmitDecisionAsync(requestId, decision, "GaldeVo Connect Dashboard", CancellationToken.None);
        await UpdateTrayAsync();
        await RefreshAsync();
        // The message follows the decision reported in the returned outcome, not the one that was
        // passed in.
        StatusMessage = outcome.Decision == ApprovalDecision.Approved
            ? "Allowed once: " + requestId + ". The exact action may run when its authenticated session retries."
            : "Denied: " + requestId + ". The authenticated session will receive a rejection.";
    }

    private async Task UpdateTrayAsync()
    {
        // Takes a fresh tray snapshot after each state change and passes it straight to the icon
        // service.
        var snapshot = await trayStatusService.GetSnapshotAsync();
        await trayIconService.UpdateAsync(snapshot);
    }

    private void UpdatePendingActionCopy()
    {
        // A selected permission request wins. Its headline depends on an exact, case-sensitive
        // match of RequestType against "remote.desktopAction".
        if (SelectedPendingPermissionRequest is not null)
        {
            PendingActionHeadline = SelectedPendingPermissionRequest.RequestType == "remote.desktopAction"
                ? "Remote action waiting for you"
                : "Local action waiting for you";
            PendingActionSummary = SelectedPendingPermissionRequest.ScopeSummary + " " + SelectedPendingPermissionRequest.RiskSummary;
            return;
        }

        // With nothing selected, the summary reports the permission count from the last refresh.
        // For example, a count of 2 yields "2 real action(s) are waiting for Allow once or Deny."
        if (SelectedPendingInboxRequest is null)
        {
            PendingActionHeadline = "No requests waiting";
            PendingActionSummary = PendingPermissionEnvelopeCount == 0
                ? "Protected remote actions appear here when local approval is needed."
                : $"{PendingPermissionEnvelopeCount} real action(s) are waiting for Allow once or Deny.";
            return;
        }

        // Only an inbox request is selected at this point; its type, scope and runtime effect make
        // up the text.
        PendingActionHeadline = $"Local request: {SelectedPendingInboxRequest.RequestType}";
        PendingActionSummary = $"Practice request: {SelectedPendingInboxRequest.ScopeSummary} {SelectedPendingInboxRequest.RuntimeEffect}";
    }

    /// <summary>
    /// Only the next-action summary and the requests line depend on state; the other fields are
    /// reset to the same fixed text on every refresh. For example, PendingActionCount 3 gives "3
    /// request(s) waiting for Allow once or Deny.", formatted with the invariant culture.
    /// </summary>
    private void UpdateDashboardStartHere(AppSettings settings)
    {
        DashboardNextActionTitle = "Chat with your local endpoints";
        DashboardNextActionSummary = PendingActionCount > 0
            ? "Type a message here. A local request is also waiting below for Allow once or Deny."
            : settings.DorteRioReceivingEnabled
                ? "Remote receiving is on. Type a message, or choose a verified full local model when Enter needs one."
                : "Type a message here. Use Choose model when Enter needs a verified full local model.";
        DashboardLocalModelReadiness = "Choose model sits beside Enter and opens the full local model picker.";
        DashboardRequestsReadiness = PendingActionCount == 0
            ? "No local action decisions waiting. Protected DorteRio traffic remains policy-gated."
            : PendingActionCount.ToString(CultureInfo.InvariantCulture) + " request(s) waiting for Allow once or Deny.";
        DashboardSettingsReadiness = "All owner settings live in Settings tabs, with search and an ownership map.";
        DashboardPluginsReadiness = "relay-plugin.example and recall-plugin.example are the current selectable endpoint plugins. Open Settings > Plugins; accepted relay-plugin.example install is the remote-access consent boundary.";
    }
}
