using GaldeVo.Connect.App.ViewModels;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Tests.App;

/// <summary>
/// The release and review screens: each view model resolved from the app's composition, doing its
/// page's first action on a temp app-data folder.
/// </summary>
public sealed class ReleaseScreenTests
{
    [Fact]
    public async Task ReleaseEvidenceLoadsBothSnapshotsAtOneTimeAndWritesLocalEvidence()
    {
        await using var app = new AppComposition();
        var screen = app.Get<ReleaseEvidenceCenterViewModel>();

        await screen.LoadAsync();
        // Both snapshots are produced with one shared generated time.
        Assert.Equal(screen.Snapshot.GeneratedUtc, screen.RemediationSnapshot.GeneratedUtc);
        Assert.StartsWith("Snapshot refreshed locally.", screen.StatusMessage);

        await screen.GenerateLocalEvidenceCommand.ExecuteAsync(null);
        Assert.True(File.Exists(screen.Snapshot.LocalEvidencePath));
        // Writing evidence keeps the two snapshots' times in step.
        Assert.Equal(screen.Snapshot.GeneratedUtc, screen.RemediationSnapshot.GeneratedUtc);
        Assert.EndsWith(screen.Snapshot.LocalEvidencePath, screen.StatusMessage);
    }

    [Fact]
    public async Task WindowsValidationShowsThePlanOnlyCriticalRoutesAndTheAcceptanceReport()
    {
        await using var app = new AppComposition();
        var screen = app.Get<WindowsValidationViewModel>();

        await screen.RefreshAsync();

        Assert.NotEmpty(screen.Commands);
        // Every command line, planned or already run, targets the solution file.
        Assert.All(screen.Commands.Select(command => command.CommandLine).Concat(screen.CommandResults.Select(result => result.CommandLine)), line => Assert.Contains(@" .\GaldeVoConnect.slnx", line));
        Assert.Empty(screen.Scripts);
        // GeneratedUtc is shown as text, so it is parsed before the comparison.
        Assert.Equal(DateTimeOffset.Parse(screen.GeneratedUtc), screen.RemediationSnapshot.GeneratedUtc);
        // Only the critical routes are listed as required.
        Assert.Equal(screen.RemediationSnapshot.UiNavigationItems.Where(route => route.IsCriticalRoute), screen.RequiredUiRoutes);
        Assert.Equal(screen.RemediationSnapshot.CommandAttempts, screen.CommandResults);
        Assert.StartsWith("# Phase 2.3 acceptance report", screen.MarkdownPreview);
    }

    [Fact]
    public async Task WindowsBuildRemediationLoadsAndWritesItsSnapshot()
    {
        await using var app = new AppComposition();
        var screen = app.Get<WindowsBuildRemediationViewModel>();

        await screen.LoadAsync();
        Assert.NotEmpty(screen.Snapshot.SnapshotId);
        // The evidence path stays empty until the snapshot is written.
        Assert.Empty(screen.Snapshot.LocalEvidencePath);

        await screen.WriteLocalSnapshotCommand.ExecuteAsync(null);
        Assert.True(File.Exists(screen.Snapshot.LocalEvidencePath));
        Assert.StartsWith(app.PathProvider.GetRootDirectory(), screen.Snapshot.LocalEvidencePath);
        Assert.EndsWith(screen.Snapshot.LocalEvidencePath, screen.StatusMessage);
    }

    [Fact]
    public async Task InstallerReadinessListsItsItemsAndSummary()
    {
        await using var app = new AppComposition();
        var screen = app.Get<InstallerReadinessViewModel>();

        await screen.RefreshAsync();

        Assert.NotEmpty(screen.ReadinessItems);
        Assert.NotEqual("Not loaded", screen.MsixPublishCommand);
        Assert.StartsWith("No failed required installer-readiness items", screen.ReadinessSummary);
    }

    [Fact]
    public async Task ScenarioLabRunsAScenarioAndCreatesANotifiedDemoRequest()
    {
        await using var app = new AppComposition();
        var screen = app.Get<ScenarioLabViewModel>();
        Assert.Equal(3, screen.Scenarios.Count);

        await screen.RunBaselineScenarioCommand.ExecuteAsync(null);
        Assert.StartsWith("baseline-demo completed", screen.LastResult);
        // The baseline scenario reports two requests.
        Assert.Contains("Requests: 2.", screen.LastResult);

        await screen.CreateDemoAgentRequestCommand.ExecuteAsync(null);
        var request = Assert.Single(app.Notifications.Shown);
        Assert.Equal(AgentInboxRequestSource.Scenario, request.Source);
        Assert.Contains(request.RequestId, screen.LastResult);
        // Only the demo request is pending; the baseline run's requests are not in the pending
        // inbox.
        Assert.Single(await app.Get<IAgentInboxService>().ListPendingAsync());
    }

    [Fact]
    public async Task ReviewCenterStartsEmptyAndShowsASeededBlockedWrite()
    {
        await using var app = new AppComposition();
        var screen = app.Get<ReviewCenterViewModel>();

        await screen.RefreshAsync();
        Assert.Empty(screen.ReviewItems);
        Assert.StartsWith("0 item(s)", screen.Summary);

        await screen.SeedBlockedWriteCommand.ExecuteAsync(null);
        Assert.Single(screen.ReviewItems);
        Assert.StartsWith("1 item(s)", screen.Summary);
    }

    [Fact]
    public async Task ReviewExportWritesARedactedBundleAndListsItsFiles()
    {
        await using var app = new AppComposition();
        var screen = app.Get<ReviewExportViewModel>();

        await screen.ExportBundleCommand.ExecuteAsync(null);

        Assert.True(File.Exists(screen.BundlePath));
        Assert.StartsWith(app.PathProvider.GetRootDirectory(), screen.BundlePath);
        Assert.StartsWith("bundle-", screen.BundleId);
        Assert.NotEmpty(screen.BundleFiles);
        Assert.StartsWith("Redacted diagnostics bundle exported.", screen.StatusMessage);
    }

    [Fact]
    public async Task DesktopFeatureReviewShowsPendingEvidenceAndThePathOnceWritten()
    {
        await using var app = new AppComposition();
        var screen = app.Get<DesktopFeatureReviewViewModel>();

        await screen.RefreshAsync();
        Assert.Equal(screen.Snapshot.CommandEvidence.Count, screen.CommandEvidence.Count);
        Assert.NotEmpty(screen.RequiredScreenshotPages);
        // No evidence has been collected yet, so the count starts at zero.
        Assert.StartsWith("0 of", screen.StatusSummary);
        Assert.Equal("Not written", screen.LocalEvidencePath);

        await screen.WriteLocalEvidenceCommand.ExecuteAsync(null);
        Assert.True(File.Exists(screen.LocalEvidencePath));
    }

    [Fact]
    public async Task RealDesktopFeatureReviewLoadsThePlanAndAnEmptyImportSaysWhereToStage()
    {
        await using var app = new AppComposition();
        var screen = app.Get<RealDesktopFeatureReviewViewModel>();

        await screen.LoadAsync();
        Assert.Equal(screen.Snapshot.RequiredSurfaces.Count, screen.Surfaces.Count);
        Assert.NotEmpty(screen.Commands);
        Assert.NotEmpty(screen.Boundaries);
        Assert.StartsWith("Capture plan loaded.", screen.StatusMessage);

        // An import with nothing staged is rejected, and the status names the folder to stage
        // into.
        await screen.ImportScreenshotEvidenceCommand.ExecuteAsync(null);
        Assert.False(screen.ImportSummary.RealScreenshotImportAccepted);
        Assert.Equal(screen.ImportSummary.Issues, screen.ImportIssues);
        Assert.Contains(app.Get<IRealScreenshotEvidenceImportService>().GetAppLocalImportDirectory(), screen.StatusMessage);
        Assert.NotEmpty(screen.Surfaces);
    }

    [Fact]
    public async Task UxSmokeTestShowsTheShellRoutes()
    {
        await using var app = new AppComposition();
        var screen = app.Get<UxSmokeTestViewModel>();

        await screen.RefreshAsync();

        Assert.NotEmpty(screen.Routes);
        Assert.StartsWith($"{screen.Routes.Count} shell routes expected.", screen.Summary);
    }

    [Fact]
    public async Task UxSmokeTestRefusesBlankFeedbackAnExportWithoutABundleAndARerunWithoutResults()
    {
        await using var app = new AppComposition();
        var screen = app.Get<UxSmokeTestViewModel>();

        // Whitespace-only feedback counts as blank.
        screen.OwnerFeedbackText = " ";
        await screen.BuildOwnerFeedbackPromptBundleCommand.ExecuteAsync(null);
        Assert.Equal("Paste owner feedback before building a dogfood intake prompt.", screen.PromptBundleStatus);

        await screen.ExportPromptBundleCommand.ExecuteAsync(null);
        Assert.StartsWith("Generate a prompt bundle before", screen.PromptBundleStatus);

        await screen.GenerateFailedPromptRerunBundleCommand.ExecuteAsync(null);
        Assert.StartsWith("Run the full prompt bundle before", screen.PromptBundleStatus);
        Assert.Equal("Not generated", screen.PromptBundleId);
    }

    [Fact]
    public async Task UxSmokeTestGeneratesTheFullQueueAndSearchKeepsPromptsMatchingEveryTerm()
    {
        await using var app = new AppComposition();
        var screen = app.Get<UxSmokeTestViewModel>();

        await screen.GenerateFullPromptBundleCommand.ExecuteAsync(null);
        // The full bundle holds 1000 prompts, all shown, with the first one selected.
        Assert.Equal(1000, screen.PromptQueue.Count);
        Assert.Equal(1000, screen.FilteredPromptQueue.Count);
        Assert.Same(screen.PromptQueue[0], screen.SelectedPrompt);

        var first = screen.PromptQueue[0];
        // The double space must not add an empty term; both terms must match the same prompt.
        screen.PromptQueueSearchText = first.RouteKey + "  " + first.PromptId;
        Assert.Same(first, Assert.Single(screen.FilteredPromptQueue));
        Assert.Same(first, screen.SelectedPrompt);

        // One unmatched term filters out everything and clears the selection.
        screen.PromptQueueSearchText = first.RouteKey + " no-such-term";
        Assert.Empty(screen.FilteredPromptQueue);
        Assert.Null(screen.SelectedPrompt);
    }

    [Fact]
    public async Task UxSmokeTestPreviewRunIsNotCodexReadyAndItsRerunHoldsOnlyFailedPrompts()
    {
        await using var app = new AppComposition();
        var screen = app.Get<UxSmokeTestViewModel>();

        await screen.RunPromptBundleCommand.ExecuteAsync(null);
        Assert.StartsWith("Wrote preview report only;", screen.PromptBundleStatus);
        Assert.Equal("Not Codex-ready: run source is preview-report.", screen.PromptBundleCodexReadinessStatus);
        Assert.True(File.Exists(screen.PromptBundleRunReportPath));
        // After a preview run, the full suite can still be run.
        Assert.True(screen.CanRunFullDogfoodSuite);

        await screen.GenerateFailedPromptRerunBundleCommand.ExecuteAsync(null);
        Assert.StartsWith("Generated failed-prompt rerun bundle", screen.PromptBundleStatus);
        // Between 1 and 999 of the 1000 prompts: at least one failed, but not all of them.
        Assert.InRange(screen.PromptCount, 1, 999);
        // A rerun bundle is not the full suite, so running the full suite is disabled.
        Assert.False(screen.CanRunFullDogfoodSuite);
    }

    [Fact]
    public async Task HandoffReadinessShowsTheSnapshotAndAuditsIt()
    {
        await using var app = new AppComposition();
        var screen = app.Get<HandoffReadinessViewModel>();

        await screen.LoadAsync();

        Assert.NotEmpty(screen.Snapshot.SnapshotId);
        Assert.Equal("Runtime endpoint access: Disabled.", screen.Snapshot.TrayStatusSummary);
        Assert.StartsWith("Snapshot refreshed locally.", screen.StatusMessage);
        var audit = Assert.Single(await app.Get<IAuditLog>().ListAsync(AuditEventType.HandoffReadinessSnapshotProduced));
        // The audit event carries the snapshot's time and its public-site handoff status.
        Assert.Equal(screen.Snapshot.GeneratedUtc, audit.UtcTimestamp);
        Assert.Equal(screen.Snapshot.PublicSiteHandoffStatus, audit.Details["publicSiteHandoffStatus"]);
    }
}
