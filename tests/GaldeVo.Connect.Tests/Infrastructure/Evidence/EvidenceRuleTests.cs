using System.Security.Cryptography;
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Serialization;
using GaldeVo.Connect.Infrastructure.Services;

namespace GaldeVo.Connect.Tests.Infrastructure.Evidence;

public sealed class EvidenceRuleTests
{
    [Fact]
    public async Task ScreenshotImportAcceptsEveryRequiredPageAndRejectsATamperedFileOrASecretInTheNotes()
    {
        using var services = new EvidenceServices();
        var import = services.ScreenshotImport;
        var directory = import.GetAppLocalImportDirectory();
        var entries = new List<RealScreenshotEvidenceIndexEntry>();
        foreach (var page in new RealDesktopFeatureReviewEvidenceService(import, services.AppData.PathProvider, services.AppData.FileSystem, services.AppData.AuditLog, services.AppData.Clock).RequiredScreenshotPages())
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes("png of " + page);
            Directory.CreateDirectory(Path.Combine(directory, "shots"));
            await File.WriteAllBytesAsync(Path.Combine(directory, "shots", page + ".png"), bytes);
            entries.Add(new RealScreenshotEvidenceIndexEntry
            {
                PageKey = page, ScreenshotPath = $@"shots\{page}.png", ScreenshotFileName = page + ".png",
                Sha256 = Convert.ToHexString(SHA256.HashData(bytes)), Width = 1280, Height = 800, DisplayScale = "100%",
                AppVersion = AppSettings.CurrentVersion, HostOs = "Windows 11", LaunchMode = "unpackaged", UtcObserved = services.AppData.Clock.UtcNow(),
                ActualObservedBehavior = "Page shows local state only.", IsActualScreenshot = true, IsNotPlaceholder = true
            });
        }

        async Task<RealScreenshotEvidenceImportSummary> ImportAsync(IEnumerable<RealScreenshotEvidenceIndexEntry> rows)
        {
            await File.WriteAllTextAsync(Path.Combine(directory, "REAL_DESKTOP_FEATURE_REVIEW_SCREENSHOT_INDEX.json"), JsonSerializer.Serialize(rows.ToList(), GaldeVoJsonContext.Default.ListRealScreenshotEvidenceIndexEntry));
            return await import.ImportFromAppLocalStagingAsync(services.AppData.Clock.UtcNow());
        }

        var accepted = await ImportAsync(entries);
        Assert.True(accepted.RealScreenshotImportAccepted, string.Join(" ", accepted.Issues.Select(issue => issue.Message)));
        Assert.Equal(accepted.RequiredScreenshotCount, accepted.ValidatedScreenshotCount);

        var withSecret = await ImportAsync(entries.Select((entry, index) => index == 1 ? entry with { CopyClarityNotes = "GITHUB_TOKEN=ghp_abc789" } : entry));
        Assert.False(withSecret.RealScreenshotImportAccepted);
        Assert.Equal(1, withSecret.RedactionIssueCount);

        await File.WriteAllTextAsync(Path.Combine(directory, "shots", entries[0].PageKey + ".png"), "replaced");
        var tampered = await ImportAsync(entries);
        Assert.False(tampered.RealScreenshotImportAccepted);
        Assert.Equal(1, tampered.HashMismatchCount);
        Assert.Contains(tampered.Issues, issue => issue.IssueId == entries[0].PageKey + "-not-validated");
    }

    [Fact]
    public void GateClosesOnlyOnCompleteEvidenceAndPublicDownloadWaitsForSigning()
    {
        using var services = new EvidenceServices();
        var gate = new RealDesktopFeatureReviewEvidenceService(services.ScreenshotImport, services.AppData.PathProvider, services.AppData.FileSystem, services.AppData.AuditLog, services.AppData.Clock);
        var packet = new RealDesktopFeatureReviewEvidencePacket
        {
            CapturedOnWindowsHost = true,
            SolveliaTalismanWroteOnlyAllowedLocalFile = true,
            NoOverclaimAcknowledgement = true,
            CommandResults = gate.RequiredCommandIds().Select(id => new RealDesktopFeatureReviewCommandResult { CommandId = id, ExitCode = 0, Passed = true }).ToList(),
            ScreenshotObservations = gate.RequiredScreenshotPages().Select(page => new RealDesktopFeatureReviewScreenshotObservation { PageKey = page, Sha256 = "ab", IsActualScreenshot = true, IsNotPlaceholder = true }).ToList()
        };

        var closed = gate.Evaluate(packet);
        Assert.True(closed.RealDesktopFeatureReviewClosed);
        Assert.False(closed.PublicDownloadMayBeLive);
        Assert.True(gate.Evaluate(packet with { InstallerSigningCleanMachinePassed = true }).PublicDownloadMayBeLive);

        var blocked = gate.Evaluate(packet with
        {
            InstallerSigningCleanMachinePassed = true,
            ListenerStartupObserved = true,
            CommandResults = packet.CommandResults.Skip(1).ToList()
        });
        Assert.False(blocked.RealDesktopFeatureReviewClosed);
        Assert.False(blocked.PublicDownloadMayBeLive);
        Assert.False(blocked.NoOverclaimGatePassed);
        Assert.Equal(gate.RequiredCommandIds()[0], Assert.Single(blocked.MissingCommands));
    }

    [Fact]
    public async Task UnreadableSettingsBlockReadiness()
    {
        using var services = new EvidenceServices();
        Directory.CreateDirectory(services.AppData.PathProvider.GetRootDirectory());
        await File.WriteAllTextAsync(services.AppData.PathProvider.GetFilePath("settings.json"), "{ not json");

        var snapshot = await services.Readiness.GetSnapshotAsync();

        Assert.Equal(OperationalReadinessStatus.Blocking, snapshot.OverallStatus);
        Assert.Equal(OperationalReadinessStatus.Blocking, Assert.Single(snapshot.Items, item => item.ReadinessKey == "settings").Status);
    }

    [Fact]
    public async Task ApprovalScenarioRecordsAMockGrantAndAnUnknownScenarioWritesNothing()
    {
        using var services = new EvidenceServices();

        await Assert.ThrowsAsync<ArgumentException>(() => services.Scenarios.RunAsync("no-such-demo"));
        Assert.Empty(await services.AppData.AuditLog.ListAsync());
        var result = await services.Scenarios.RunAsync("approval-demo");

        Assert.Equal(Assert.Single(result.CreatedRequestIds), Assert.Single(await services.Permissions.ListApprovedGrantsAsync()).RequestId);
        Assert.Equal(2, result.AuditSummaries.Count);
    }

    [Fact]
    public async Task DiagnosticsSnapshotCountsOnlyGrantsNotRevoked()
    {
        using var services = new EvidenceServices();
        foreach (var folder in new[] { "/home/owner/Documents", "/home/owner/Music" })
        {
            var request = await services.Permissions.CreateFolderReadRequestAsync(folder, "Test Agent");
            await services.Permissions.SubmitDecisionAsync(request.RequestId, ApprovalDecision.Approved, "owner");
        }

        await services.Permissions.RevokeGrantAsync((await services.Permissions.ListApprovedGrantsAsync())[0].GrantId, "owner");

        Assert.Equal(1, (await services.Snapshots.CreateSnapshotAsync()).ActiveGrantCount);
    }
}
