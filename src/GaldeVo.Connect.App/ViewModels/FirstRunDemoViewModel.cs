/*
 * Runs a guided first-run demo. StartDemoAsync creates a mock inbox request from a fixed scenario,
 * makes sure a request room exists for it, shows a notification, refreshes the tray icon and
 * appends an audit event. It then loads explanation text and a demo snapshot for that request.
 * CurrentRequest is the state the three commands share: LoadAsync passes its id, or null before a
 * demo starts, to the snapshot query. GenerateShareCardAsync declines to run until a demo has set
 * CurrentRequest.
 */
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class FirstRunDemoViewModel : ViewModelBase
{
    private readonly IAgentInboxService inboxService;
    private readonly IRequestRoomService requestRoomService;
    private readonly IShareCardService shareCardService;
    private readonly IAppNotificationService notificationService;
    private readonly ITrayStatusService trayStatusService;
    private readonly ITrayIconService trayIconService;
    private readonly IAuditLog auditLog;
    private readonly IUtcClock clock;
    private FirstRunDemoSnapshot snapshot = new();
    private AgentInboxRequest? currentRequest;
    private RequestRoomShareCard? latestShareCard;
    private string statusMessage = "Start the 90-second demo to create a local mock request room.";
    private string explanationCopy = "The explanation appears after a demo request is created.";

    public FirstRunDemoViewModel(
        IAgentInboxService inboxService,
        IRequestRoomService requestRoomService,
        IShareCardService shareCardService,
        IAppNotificationService notificationService,
        ITrayStatusService trayStatusService,
        ITrayIconService trayIconService,
        IAuditLog auditLog,
        IUtcClock clock)
    {
        this.inboxService = inboxService;
        this.requestRoomService = requestRoomService;
        this.shareCardService = shareCardService;
        this.notificationService = notificationService;
        this.trayStatusService = trayStatusService;
        this.trayIconService = trayIconService;
        this.auditLog = auditLog;
        this.clock = clock;
        // Each command wraps one of the public async methods below so a view can bind to it.
        LoadCommand = new AsyncRelayCommand(LoadAsync);
        StartDemoCommand = new AsyncRelayCommand(StartDemoAsync);
        GenerateShareCardCommand = new AsyncRelayCommand(GenerateShareCardAsync);
    }

    [Display(Name = "Load Command")]
    public IAsyncRelayCommand LoadCommand { get; }

    [Display(Name = "Start Demo Command")]
    public IAsyncRelayCommand StartDemoCommand { get; }

    [Display(Name = "Generate Share Card Command")]
    public IAsyncRelayCommand GenerateShareCardCommand { get; }

    [Display(Name = "Snapshot")]
    public FirstRunDemoSnapshot Snapshot
    {
        get => snapshot;
        private set => SetProperty(ref snapshot, value);
    }

    [Display(Name = "Current Request")]
    public AgentInboxRequest? CurrentRequest
    {
        get => currentRequest;
        private set => SetProperty(ref currentRequest, value);
    }

    [Display(Name = "Latest Share Card")]
    public RequestRoomShareCard? LatestShareCard
    {
        get => latestShareCard;
        private set => SetProperty(ref latestShareCard, value);
    }

    [Display(Name = "Status Message")]
    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    [Display(Name = "Explanation Copy")]
    public string ExplanationCopy
    {
        get => explanationCopy;
        private set => SetProperty(ref explanationCopy, value);
    }

    public async Task LoadAsync()
    {
        // Before StartDemoAsync has run, CurrentRequest is null, so the snapshot is requested with
        // a null request id.
        Snapshot = await shareCardService.GetFirstRunDemoSnapshotAsync(CurrentRequest?.RequestId, clock.UtcNow());
    }

    public async Task StartDemoAsync()
    {
        // The time is read once, so the request, room, audit event, explanation and snapshot all
        // carry the same timestamp.
        var now = clock.UtcNow();
        CurrentRequest = await inboxService.CreateFromScenarioAsync("localhost-health-check", "GaldeVo Connect Guided Demo", default, now);
        // The returned room is not kept. The call runs before the explanation and snapshot lookups
        // that use the same request id.
        await requestRoomService.GetOrCreateAsync(CurrentRequest.RequestId, now);
        await notificationService.ShowAgentInboxRequestAsync(CurrentRequest);
        // The tray status snapshot is awaited first and then passed to the icon update, so the
        // icon is refreshed after the new request exists.
        await trayIconService.UpdateAsync(await trayStatusService.GetSnapshotAsync());
        // The audit details state that the demo stays local and executes no endpoint action.
        await auditLog.AppendAsync(AuditEvent.Create(
            AuditEventType.ShareableRequestExplanationGenerated,
            "GaldeVo Connect Guided Demo",
            now,
            CurrentRequest.RequestId,
            details: new Dictionary<string, string>
            {
                ["reason"] = "Guided shareable request room demo created a local mock request.",
                ["evidenceGap"] = "Demo state stays local; no endpoint action executed.",
            }));
        // Only the explanation's text is kept, and it replaces the placeholder ExplanationCopy set
        // at construction.
        var explanation = await shareCardService.GenerateExplanationAsync(CurrentRequest.RequestId, now);
        ExplanationCopy = explanation.ExplanationText;
        // The snapshot is fetched again with the new request id, so it replaces any snapshot that
        // LoadAsync loaded without an id.
        Snapshot = await shareCardService.GetFirstRunDemoSnapshotAsync(CurrentRequest.RequestId, now);
        StatusMessage = "Demo request created. Open Requests to review the Local Request Room, or generate a share card here.";
    }

    public async Task GenerateShareCardAsync()
    {
        // Guard: with no demo request there is no id to build a card for, so only the status
        // message changes.
        if (CurrentRequest is null)
        {
            StatusMessage = "Start the demo before generating a share card.";
            return;
        }

        // The format is always ImageHeavyLocalFile. Each call overwrites LatestShareCard, so only
        // the newest card is exposed.
        LatestShareCard = await shareCardService.GenerateShareCardAsync(CurrentRequest.RequestId, ShareCardFormat.ImageHeavyLocalFile, clock.UtcNow());
        // The file name comes from the card just returned, so the message always matches
        // LatestShareCard.
        StatusMessage = $"Share card generated locally: {LatestShareCard.FileName}. It was not uploaded.";
    }
}
