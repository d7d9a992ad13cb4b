using System.Security.Cryptography;
using System.Text;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Services;
using GaldeVo.Connect.Stubs.SharedAccounts;
using GaldeVo.Connect.Stubs.UpdateFeed;
using GaldeVo.Connect.Tests.Core;

namespace GaldeVo.Connect.Tests.Infrastructure.Remote;

public sealed class UpdateAndAccountStatusTests
{
    [Fact]
    public async Task LaunchUpdateCheckFindsTheNewestPublishedRelease()
    {
        using var releases = new TempFolder();
        await File.WriteAllTextAsync(releases.File("GaldeVo.Connect_0.2.100.0_x64.msix"), "older");
        await File.WriteAllTextAsync(releases.File("GaldeVo.Connect_0.3.1.0_x64.msix"), "newer");
        await using var stub = UpdateFeedServer.Start("http://127.0.0.1:0", releases.Path);
        using var appData = new TempAppData();

        var result = await new DesktopUpdateCheckService(appData.Clock, appData.AuditLog, RemoteServices.ClientFor(stub))
            .CheckForUpdatesOnLaunchAsync(new AppSettings().AppVersion);

        Assert.True(result.UpdateAvailable);
        Assert.Equal("0.3.1.0", result.PublicVersion);
        Assert.Equal(nameof(ClientReadinessCompatibilityState.UpdateAvailable), result.State);
        Assert.Equal(Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("newer"))).ToLowerInvariant(), result.InstallerSha256);
        Assert.Equal("0.3.1.0", Assert.Single(await appData.AuditLog.ListAsync(AuditEventType.DesktopUpdateAvailable)).Details["publicVersion"]);
    }

    [Fact]
    public async Task SameVersionIsCurrentAndAnEmptyFeedIsUnavailable()
    {
        using var releases = new TempFolder();
        await File.WriteAllTextAsync(releases.File("GaldeVo.Connect_0.3.1.0_x64.msix"), "release");
        await using var stub = UpdateFeedServer.Start("http://127.0.0.1:0", releases.Path);
        using var appData = new TempAppData();
        var check = new DesktopUpdateCheckService(appData.Clock, appData.AuditLog, RemoteServices.ClientFor(stub));

        var current = await check.CheckForUpdatesOnLaunchAsync("0.3.1.0");
        File.Delete(releases.File("GaldeVo.Connect_0.3.1.0_x64.msix"));
        var unavailable = await check.CheckForUpdatesOnLaunchAsync("0.3.1.0");

        Assert.False(current.UpdateAvailable);
        Assert.Equal(nameof(ClientReadinessCompatibilityState.Current), current.State);
        Assert.False(unavailable.UpdateAvailable);
        Assert.Equal(nameof(ClientReadinessCompatibilityState.Unavailable), unavailable.State);
        Assert.Empty(await appData.AuditLog.ListAsync(AuditEventType.DesktopUpdateAvailable));
    }

    [Fact]
    public async Task SharedAccountStatusReportsWhichInfrastructureIsConfigured()
    {
        await using var stub = SharedAccountsServer.Start("http://127.0.0.1:0", "--SharedAccounts:ConnectionString=Host=accounts-db");

        var readiness = await new SharedAccountInfrastructureStatusClient(RemoteServices.ClientFor(stub))
            .GetReadinessAsync(SharedAccountInfrastructureSite.DorteRio);

        Assert.Equal("DorteRio.com", readiness.Site);
        Assert.True(readiness.Status.DatabaseConfigured);
        Assert.True(readiness.Status.RuntimeInitialized);
        Assert.False(readiness.Status.MailgunConfigured);
    }
}
