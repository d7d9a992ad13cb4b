using GaldeVo.Connect.Agent;
using GaldeVo.Connect.App.ViewModels;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Ipc.Transport;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Tests.Core;
using GaldeVo.Connect.Tests.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace GaldeVo.Connect.Tests.App;

/// <summary>
/// The governance screens: each view model resolved from the App composition, doing its page's first
/// action on a temp app-data folder.
/// </summary>
public sealed class GovernanceScreenTests
{
    [Fact]
    public async Task ApprovalQueueListsAPendingPermissionRequestAndApprovesIt()
    {
        // Each test builds and disposes its own composition and app-data folder.
        await using var app = new AppComposition();
        var request = await app.Get<IPermissionManifestService>().CreateFolderReadRequestAsync("/home/owner/Documents", "Test Agent");
        var queue = app.Get<ApprovalQueueViewModel>();

        await queue.LoadAsync();
        queue.SelectedRequest = Assert.Single(queue.PendingRequests);
        await queue.ApproveSelectedRequestAsync();

        Assert.Empty(queue.PendingRequests);
        Assert.Equal($"Approved request {request.RequestId}. Audit event created.", queue.StatusMessage);
        // Approving the request produces exactly one approved grant.
        Assert.Single(await app.Get<IPermissionManifestService>().ListApprovedGrantsAsync());
    }

    [Fact]
    public async Task ApprovalQueueRecordsAMockApprovalOnlyAfterTheComfortCheck()
    {
        await using var app = new AppComposition();
        var queue = app.Get<ApprovalQueueViewModel>();
        await queue.CreateDemoAgentRequestAsync();
        var demo = Assert.Single(queue.PendingInboxRequests);
        Assert.Same(demo, queue.SelectedInboxRequest);
        // Selecting a request loads its room without waiting, and that load resets the comfort check: let it land first.
        while (queue.ComfortChecks.Count == 0)
        {
            await Task.Delay(10);
        }

        // Checks showing up does not mean the load has finished resetting them; the extra wait
        // lets it finish.
        await Task.Delay(50);

        // Without the four acknowledgements, approval is refused and the request stays Pending.
        await queue.ApproveSelectedInboxRequestAsync();
        Assert.Equal(AgentInboxRequestStatus.Pending, (await app.Get<IAgentInboxService>().ListAllAsync()).Single().Status);
        Assert.False(queue.CanApproveMockGrant);

        queue.PreviewRequestUnderstood = queue.MockGrantOnlyUnderstood = queue.RuntimeDisabledUnderstood = queue.NoRuntimeActionUnderstood = true;
        await queue.ApproveSelectedInboxRequestAsync();

        Assert.Empty(queue.PendingInboxRequests);
        // The decided request moves from the pending list to the recent decisions.
        Assert.Equal(AgentInboxRequestStatus.Approved, Assert.Single(queue.RecentDecisionRequests).Status);
        Assert.StartsWith($"Approved preview request {demo.RequestId}.", queue.StatusMessage);
    }

    [Fact]
    public async Task AuditLogShowsEventsByTypeAndExportsThem()
    {
        await using var app = new AppComposition();
        await app.Get<IPermissionManifestService>().CreateFolderReadRequestAsync("/home/owner/Documents", "Test Agent");
        var log = app.Get<AuditLogViewModel>();

        await log.LoadAsync();
        Assert.NotEmpty(log.AuditEvents);
        // No pairing events were created, so this filter empties the list, and the export still
        // runs.
        log.EventTypeFilter = nameof(AuditEventType.DevicePairing);
        await log.LoadAsync();
        Assert.Empty(log.AuditEvents);
        await log.ExportAsync();

        // Exactly one export file is written under the app root's exports folder.
        var export = Assert.Single(Directory.GetFiles(Path.Combine(app.PathProvider.GetRootDirectory(), "exports")));
        Assert.EndsWith(export, log.ExportStatus);
    }

    [Fact]
    public async Task GovernanceListsTheAnchorsAndBlocksTheSimulatedWrite()
    {
        await using var app = new AppComposition();
        var governance = app.Get<GovernanceViewModel>();

        await governance.LoadAsync();
        // One row per protected anchor definition.
        Assert.Equal(ProtectedGovernanceAnchor.Definitions().Count, governance.Anchors.Count);
        await governance.SimulateProtectedWriteAsync();

        Assert.Matches("^Blocked protected write and queued .+\\.$", governance.GuardStatus);
    }

    [Fact]
    public async Task AgentStatusAsksTheRunningAgent()
    {
        using var dataHome = new TempFolder();
        // A unique pipe name keeps this test from reaching any other running agent.
        var pipeName = "GaldeVo.Connect.Agent.Test." + Guid.NewGuid().ToString("N");
        var agent = AgentHost.Build(["--PipeName=" + pipeName]);
        // The agent's data home points at the temp folder before the agent starts.
        TempAppData.UnderDataHome(dataHome.Path, agent.Services.GetRequiredService<IAppDataPathProvider>);

        await using (agent)
        {
            await agent.StartAsync();
            // The app's client is pointed at the same pipe the agent listens on.
            await using var app = new AppComposition(services => services.Configure<NamedPipeEndpointOptions>(options => options.PipeName = pipeName));
            var status = app.Get<AgentStatusViewModel>();

            await status.RefreshAsync();

            // The agent answers with its safe default. The reply's own observed time is reused,
            // since only that field differs.
            Assert.Equal(AgentStatus.CreateSafeDefault(status.Status!.ObservedUtc), status.Status);
        }
    }

    [Fact]
    public async Task PermissionsListPendingRequestsAndApprovedGrants()
    {
        await using var app = new AppComposition();
        var manifest = app.Get<IPermissionManifestService>();
        var approved = await manifest.CreateFolderReadRequestAsync("/home/owner/Documents", "Test Agent");
        // One request is approved and a second is left pending, so each list must hold exactly
        // one.
        await manifest.SubmitDecisionAsync(approved.RequestId, ApprovalDecision.Approved, "Test Owner");
        var pending = await manifest.CreateFolderReadRequestAsync("/home/owner/Pictures", "Test Agent");
        var permissions = app.Get<PermissionsViewModel>();

        await permissions.LoadAsync();

        Assert.Equal(pending.RequestId, Assert.Single(permissions.PendingRequests).RequestId);
        Assert.Equal(approved.RequestId, Assert.Single(permissions.ApprovedGrants).RequestId);
    }

    [Fact]
    public async Task DevicePairingStartsAMockSessionThatTheNextVisitLoads()
    {
        await using var app = new AppComposition();
        var pairing = app.Get<DevicePairingViewModel>();
        await pairing.LoadAsync();
        Assert.Equal(("NotStarted", "Not issued"), (pairing.State, pairing.UserCode));

        await pairing.StartMockPairingAsync();
        // A new view model, so the session it shows must be loaded from storage.
        var revisit = app.Get<DevicePairingViewModel>();
        await revisit.LoadAsync();

        Assert.Equal(nameof(DevicePairingState.WaitingForUser), revisit.State);
        Assert.Equal(pairing.UserCode, revisit.UserCode);
    }

    [Fact]
    public async Task DiagnosticsShowReadinessAndTheRedactedReport()
    {
        await using var app = new AppComposition();
        var diagnostics = app.Get<DiagnosticsViewModel>();

        await diagnostics.RefreshAsync();
        await diagnostics.ExportJsonPreviewAsync();

        // "Not loaded" is the text shown before any refresh.
        Assert.NotEqual("Not loaded", diagnostics.OverallStatus);
        Assert.NotEmpty(diagnostics.ReadinessItems);
        Assert.NotEmpty(diagnostics.Sections);
        Assert.StartsWith("{", diagnostics.ReportPreview);
    }

    [Fact]
    public async Task OnboardingShowsTheChecklist()
    {
        await using var app = new AppComposition();
        var onboarding = app.Get<OnboardingViewModel>();

        await onboarding.RefreshAsync();

        Assert.NotEmpty(onboarding.Snapshot.Items);
    }

    [Fact]
    public async Task ChatControlValidatesTheSamplePlanUnlessDesktopControlIsOff()
    {
        await using var app = new AppComposition();
        var chatControl = app.Get<ChatControlViewModel>();
        Assert.NotEmpty(chatControl.AllowedActions);
        Assert.NotEmpty(chatControl.MacroRecipes);

        await chatControl.ValidateAsync();
        Assert.True(chatControl.Valid, string.Join(Environment.NewLine, chatControl.ValidationMessages));

        var settings = app.Get<ISettingsStore>();
        // With desktop control off, the same sample plan must fail validation.
        await settings.SaveAsync(await settings.LoadAsync() with { AiDesktopControlEnabled = false });
        await chatControl.ValidateAsync();
        Assert.False(chatControl.Valid);
        Assert.False(chatControl.AiDesktopControlEnabled);
    }

    [Fact]
    public async Task LocalActionRehearsalShowsItsGuide()
    {
        await using var app = new AppComposition();

        var rehearsal = app.Get<LocalActionRehearsalViewModel>();

        Assert.NotEmpty(rehearsal.Guide.RehearsalSteps);
        Assert.NotEmpty(rehearsal.Guide.RedLabelRefusals);
    }

    [Fact]
    public async Task ReceiptTimelineShowsTheGuidesLists()
    {
        await using var app = new AppComposition();

        var timeline = app.Get<ReceiptTimelineReviewViewModel>();

        Assert.Equal(timeline.Guide.TimelineEvents, timeline.TimelineEvents);
        Assert.NotEmpty(timeline.TimelineEvents);
        Assert.NotEmpty(timeline.HashChainSteps);
    }

    [Fact]
    public async Task FirstRunDemoCreatesANotifiedAuditedRequestAndItsShareCard()
    {
        await using var app = new AppComposition();
        var demo = app.Get<FirstRunDemoViewModel>();
        await demo.LoadAsync();
        Assert.NotEmpty(demo.Snapshot.Steps);
        await demo.GenerateShareCardAsync();
        // A share card is refused until the demo has started.
        Assert.Equal("Start the demo before generating a share card.", demo.StatusMessage);

        await demo.StartDemoAsync();
        await demo.GenerateShareCardAsync();

        var requestId = demo.CurrentRequest!.RequestId;
        // The demo request raises exactly one notification.
        Assert.Equal(requestId, Assert.Single(app.Notifications.Shown).RequestId);
        Assert.Equal(requestId, demo.Snapshot.CurrentRequestId);
        Assert.Contains(await app.Get<IAuditLog>().ListAsync(AuditEventType.ShareableRequestExplanationGenerated), item => item.RequestId == requestId);
        Assert.True(File.Exists(demo.LatestShareCard!.LocalPath));
    }
}
