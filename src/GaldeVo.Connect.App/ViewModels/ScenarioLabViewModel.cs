/*
 * View model for a scenario lab screen. It fills Scenarios once from the scenario service at
 * construction and exposes four async commands. Three of them run a scenario by a fixed key and
 * summarise the outcome. The fourth creates a demo agent inbox request, opens its request room,
 * shows a notification and refreshes the tray icon. After construction, LastResult is the only
 * state the class changes.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class ScenarioLabViewModel : ViewModelBase
{
    private readonly IScaffoldScenarioService scenarioService;
    private readonly IAgentInboxService inboxService;
    private readonly IRequestRoomService requestRoomService;
    private readonly IAppNotificationService notificationService;
    private readonly ITrayStatusService trayStatusService;
    private readonly ITrayIconService trayIconService;
    private readonly IUtcClock clock;
    private string lastResult = "No scenario has been run.";

    public ScenarioLabViewModel(
        IScaffoldScenarioService scenarioService,
        IAgentInboxService inboxService,
        IRequestRoomService requestRoomService,
        IAppNotificationService notificationService,
        ITrayStatusService trayStatusService,
        ITrayIconService trayIconService,
        IUtcClock clock)
    {
        this.scenarioService = scenarioService;
        this.inboxService = inboxService;
        this.requestRoomService = requestRoomService;
        this.notificationService = notificationService;
        this.trayStatusService = trayStatusService;
        this.trayIconService = trayIconService;
        this.clock = clock;
        // Each key is passed unchanged to scenarioService.RunAsync, so it must match a key that
        // service recognises.
        RunBaselineScenarioCommand = new AsyncRelayCommand(() => RunAsync("baseline-demo"));
        RunApprovalScenarioCommand = new AsyncRelayCommand(() => RunAsync("approval-demo"));
        RunGovernanceScenarioCommand = new AsyncRelayCommand(() => RunAsync("governance-block-demo"));
        CreateDemoAgentRequestCommand = new AsyncRelayCommand(CreateDemoAgentRequestAsync);
        // The list is copied only here, so scenarios the service gains later will not appear until
        // a new view model is built.
        foreach (var scenario in scenarioService.ListScenarios())
        {
            Scenarios.Add(scenario);
        }
    }

    [Display(Name = "Scenarios")]
    public ObservableCollection<ScaffoldScenarioDefinition> Scenarios { get; } = [];

    [Display(Name = "Run Baseline Scenario Command")]
    public IAsyncRelayCommand RunBaselineScenarioCommand { get; }

    [Display(Name = "Run Approval Scenario Command")]
    public IAsyncRelayCommand RunApprovalScenarioCommand { get; }

    [Display(Name = "Run Governance Scenario Command")]
    public IAsyncRelayCommand RunGovernanceScenarioCommand { get; }

    [Display(Name = "Create Demo Agent Request Command")]
    public IAsyncRelayCommand CreateDemoAgentRequestCommand { get; }

    [Display(Name = "Last Result")]
    public string LastResult
    {
        get => lastResult;
        // The private setter means only the command methods here can change LastResult, and they
        // do so through SetProperty.
        private set => SetProperty(ref lastResult, value);
    }

    public async Task RunAsync(string scenarioKey)
    {
        var result = await scenarioService.RunAsync(scenarioKey);
        // The O format gives a round-trip ISO 8601 timestamp, and the counts come from the two id
        // lists on the result.
        LastResult = $"{result.ScenarioKey} completed at {result.CompletedUtc:O}. Requests: {result.CreatedRequestIds.Count}. Talk-back: {result.TalkBackRequestIds.Count}. {result.Status}";
    }

    public async Task CreateDemoAgentRequestAsync()
    {
        // The clock is read separately here and on the next line, so the request and its room may
        // get slightly different timestamps.
        var request = await inboxService.CreateFromScenarioAsync("localhost-health-check", "GaldeVo Connect Scenario Lab", AgentInboxRequestSource.Scenario, clock.UtcNow());
        // The room is keyed by the new request's id, so it must run after the request exists.
        await requestRoomService.GetOrCreateAsync(request.RequestId, clock.UtcNow());
        await notificationService.ShowAgentInboxRequestAsync(request);
        // The snapshot is read after the request and notification steps, so the tray icon update
        // can take the new request into account.
        var trayStatus = await trayStatusService.GetSnapshotAsync();
        await trayIconService.UpdateAsync(trayStatus);
        LastResult = $"Demo agent request {request.RequestId} created with a local request room. Runtime endpoint access remains disabled.";
    }
}
