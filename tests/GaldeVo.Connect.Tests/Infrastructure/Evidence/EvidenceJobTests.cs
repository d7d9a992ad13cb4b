using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Tests.Infrastructure.Evidence;

public sealed class EvidenceJobTests
{
    [Fact]
    public async Task DiagnosticsSnapshotCountsStateAndTheBundleIsWrittenRedacted()
    {
        using var services = new EvidenceServices();
        var clock = services.AppData.Clock;
        await services.Permissions.CreateFolderReadRequestAsync("/home/owner/Documents", "Test Agent");
        await services.AppData.AuditLog.AppendAsync(AuditEvent.Create(
            AuditEventType.DiagnosticsSnapshotCreated, "Test", clock.UtcNow(), scopeSummary: "Authorization: Bearer eyJhbGciOi.payload.sig"));

        var snapshot = await services.Snapshots.CreateSnapshotAsync();
        var bundle = await services.Bundles.CreateBundleAsync();

        Assert.Equal(1, snapshot.PermissionRequestCount);
        Assert.Equal(2, snapshot.AuditEventCount);
        var text = await File.ReadAllTextAsync(bundle.BundlePath);
        Assert.DoesNotContain("eyJhbGciOi", text);
        var document = JsonSerializer.Deserialize(text, GaldeVoJsonContext.Default.DiagnosticBundleExportDocument)!;
        Assert.Contains("<redacted>", document.RedactedAuditJson);
        Assert.Equal(
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(document.RedactedAuditJson))).ToLowerInvariant(),
            Assert.Single(bundle.Manifest.Files, file => file.RelativePath == "audit-export.redacted.json").Sha256);
        Assert.False(bundle.Manifest.IncludesSecrets);
        Assert.Single(await services.AppData.AuditLog.ListAsync(AuditEventType.DiagnosticsExported));
    }

    [Fact]
    public async Task ReleaseEvidenceListsTheShareCardAndIsWrittenLocally()
    {
        using var services = new EvidenceServices();
        var now = services.AppData.Clock.UtcNow();
        var request = await services.Inbox.CreateFromScenarioAsync("localhost-health-check", "Test Agent", AgentInboxRequestSource.Demo, now);
        var card = await services.ShareCards.GenerateShareCardAsync(request.RequestId, ShareCardFormat.Markdown, now);

        var snapshot = await services.ReleaseEvidence.WriteLocalEvidenceAsync(now);

        var listed = Assert.Single(snapshot.LatestShareCards);
        Assert.Equal(card.FileName, listed.FileName);
        Assert.Equal("md", listed.Format);
        Assert.True(listed.SizeBytes > 0);
        Assert.Equal(1, snapshot.HandoffReadiness.PendingMockRequestCount);
        Assert.Contains(snapshot.AllowedDemoUris, uri => uri.ScenarioKey == "localhost-health-check");
        Assert.NotEmpty(snapshot.WindowsValidationCommands);
        Assert.All(snapshot.WindowsValidationCommands, command => Assert.False(command.IsExecutedByApp));
        Assert.True(snapshot.WindowsBuildRemediation.AllRequiredRoutesRepresented);
        var written = JsonSerializer.Deserialize(await File.ReadAllTextAsync(snapshot.LocalEvidencePath), GaldeVoJsonContext.Default.ReleaseEvidenceSnapshot)!;
        Assert.Equal(snapshot.ReleaseEvidenceId, written.ReleaseEvidenceId);
        Assert.Single(await services.AppData.AuditLog.ListAsync(AuditEventType.PreviewReleaseEvidenceGenerated));
    }

    [Fact]
    public async Task OperationalReadinessPassesStorageAndLeavesWindowsValidationManual()
    {
        using var services = new EvidenceServices();

        var snapshot = await services.Readiness.GetSnapshotAsync();

        Assert.Equal(OperationalReadinessStatus.Warning, snapshot.OverallStatus);
        Assert.Equal(0, snapshot.BlockingCount);
        Assert.Equal(OperationalReadinessStatus.DisabledByPolicy, Assert.Single(snapshot.Items, item => item.ReadinessKey == "safety-flags").Status);
        Assert.Equal(OperationalReadinessStatus.ManualValidationRequired, Assert.Single(snapshot.Items, item => item.ReadinessKey == "windows-validation").Status);
        Assert.All(snapshot.Items.Where(item => item.Category == "Storage" || item.Category == "Evidence"), item => Assert.Equal(OperationalReadinessStatus.Passing, item.Status));
    }

    [Fact]
    public async Task GovernanceBlockScenarioQueuesATalkBackRequestForReview()
    {
        using var services = new EvidenceServices();

        var result = await services.Scenarios.RunAsync("governance-block-demo");

        var talkBackId = Assert.Single(result.TalkBackRequestIds);
        Assert.Equal(talkBackId, Assert.Single(await services.ReviewQueue.ListAsync()).ReviewItemId);
        Assert.Contains(result.AuditSummaries, summary => summary.StartsWith(nameof(AuditEventType.GovernanceWriteBlocked), StringComparison.Ordinal));
        Assert.False(File.Exists(Path.Combine(services.AppData.PathProvider.GetRootDirectory(), ".uai", "totem.uai")));
    }

    [Fact]
    public async Task ScreenshotImportRefusesAFileOutsideItsFolder()
    {
        using var services = new EvidenceServices();
        var import = services.ScreenshotImport;
        var directory = import.GetAppLocalImportDirectory();
        Directory.CreateDirectory(directory);
        var outside = Path.Combine(services.AppData.PathProvider.GetRootDirectory(), "outside.png");
        await File.WriteAllBytesAsync(outside, [1, 2, 3]);
        var entry = new RealScreenshotEvidenceIndexEntry
        {
            PageKey = "dashboard",
            ScreenshotPath = @"..\outside.png",
            Sha256 = Convert.ToHexString(SHA256.HashData(new byte[] { 1, 2, 3 }))
        };
        await File.WriteAllTextAsync(
            Path.Combine(directory, "REAL_DESKTOP_FEATURE_REVIEW_SCREENSHOT_INDEX.json"),
            JsonSerializer.Serialize(new List<RealScreenshotEvidenceIndexEntry> { entry }, GaldeVoJsonContext.Default.ListRealScreenshotEvidenceIndexEntry));

        var summary = await import.ImportFromAppLocalStagingAsync(services.AppData.Clock.UtcNow());

        Assert.False(summary.RealScreenshotImportAccepted);
        Assert.Contains(summary.Issues, issue => issue.IssueId == "dashboard-outside-import-directory");
        Assert.Equal(0, summary.ValidatedScreenshotCount);
        Assert.Equal(0, summary.HashMismatchCount);
        Assert.Equal(summary.Issues.Count, (await import.GetLastImportSummaryAsync(services.AppData.Clock.UtcNow())).Issues.Count);
    }
}
