using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Services;

namespace GaldeVo.Connect.Tests.Infrastructure.LocalActions;

public sealed class LocalFileWorkspaceTests
{
    [Fact]
    public async Task InboxFilesAreScannedAndAnApprovedOneRegisteredByItsHash()
    {
        using var appData = new TempAppData();
        var workspace = new LocalFileWorkspaceService(appData.PathProvider, appData.FileSystem);
        var now = DateTimeOffset.UtcNow;
        Directory.CreateDirectory(workspace.GetInboxDirectory());
        await File.WriteAllTextAsync(Path.Combine(workspace.GetInboxDirectory(), "notes.md"), "# Notes");
        // A second file with an .exe name, which the scan counts as blocked.
        await File.WriteAllTextAsync(Path.Combine(workspace.GetInboxDirectory(), "tool.exe"), "MZ");

        var scan = await workspace.ScanAsync(now);
        // A ready file is still blocked without user approval.
        var unapproved = await workspace.RegisterContextFileAsync("notes.md", now, userApproved: false);
        var registered = await workspace.RegisterContextFileAsync("notes.md", now, userApproved: true);
        // User approval does not override a file the scan blocks.
        var blocked = await workspace.RegisterContextFileAsync("tool.exe", now, userApproved: true);

        Assert.Equal((1, 1), (scan.ReadyCount, scan.BlockedCount));
        Assert.Equal(LocalFileContextRegistrationOutcome.Blocked, unapproved.Outcome);
        Assert.Equal(LocalFileContextRegistrationOutcome.Succeeded, registered.Outcome);
        Assert.Equal(LocalFileContextRegistrationOutcome.Blocked, blocked.Outcome);
        // Only the approved notes.md reaches the registry.
        var entry = Assert.Single((await workspace.LoadRegistryAsync()).Entries);
        Assert.Equal(scan.Candidates.Single(candidate => candidate.Name == "notes.md").Sha256, entry.Sha256);
        // The stored copy is named by its SHA-256 plus the original extension and kept under the
        // context store.
        Assert.Equal("# Notes", await File.ReadAllTextAsync(Path.Combine(workspace.GetContextStoreDirectory(), entry.Sha256 + ".md")));
        Assert.StartsWith(appData.PathProvider.GetRootDirectory(), workspace.GetRegistryPath(), StringComparison.Ordinal);
    }

    [Fact]
    public async Task PathOutsideTheInboxIsRefused()
    {
        using var appData = new TempAppData();
        var workspace = new LocalFileWorkspaceService(appData.PathProvider, appData.FileSystem);
        Directory.CreateDirectory(appData.PathProvider.GetRootDirectory());
        await File.WriteAllTextAsync(appData.PathProvider.GetFilePath("settings.json"), "{}");

        // A relative path climbing out of the inbox is refused even with approval, and nothing is
        // registered.
        var result = await workspace.RegisterContextFileAsync("../../settings.json", DateTimeOffset.UtcNow, userApproved: true);

        Assert.Equal(LocalFileContextRegistrationOutcome.Blocked, result.Outcome);
        Assert.StartsWith("Only a file name inside the app-local Files inbox", result.Message, StringComparison.Ordinal);
        Assert.Empty((await workspace.LoadRegistryAsync()).Entries);
    }
}
