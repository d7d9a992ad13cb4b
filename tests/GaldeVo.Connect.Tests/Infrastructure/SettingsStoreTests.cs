using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Settings;

namespace GaldeVo.Connect.Tests.Infrastructure;

public sealed class SettingsStoreTests
{
    [Fact]
    public async Task SettingsAreSavedUnderTheAppDataRootAndReadBack()
    {
        using var appData = new TempAppData();
        var store = new JsonSettingsStore(appData.PathProvider, appData.FileSystem);
        // Before anything is saved, loading returns the defaults of a new AppSettings.
        Assert.Equal(new AppSettings().DefaultSnoozeMinutes, (await store.LoadAsync()).DefaultSnoozeMinutes);

        await store.SaveAsync(new AppSettings
        {
            DefaultSnoozeMinutes = 5,
            AppearanceThemePreference = AppSettings.AppearanceThemeDark,
            CommandExecutionGateUpdatedUtc = new DateTimeOffset(2025, 1, 2, 3, 4, 5, TimeSpan.Zero),
            TrustedAutoApprovalApprovedAppIds = ["chrome.exe"],
        });

        // A second store instance reads from disk, so this checks the persisted file rather than
        // state held in memory.
        var loaded = await new JsonSettingsStore(appData.PathProvider, appData.FileSystem).LoadAsync();
        // Settings live in "settings.json" under the app-data root.
        Assert.True(File.Exists(appData.PathProvider.GetFilePath("settings.json")));
        Assert.Equal(5, loaded.DefaultSnoozeMinutes);
        Assert.Equal(AppSettings.AppearanceThemeDark, loaded.AppearanceThemePreference);
        Assert.Equal(new DateTimeOffset(2025, 1, 2, 3, 4, 5, TimeSpan.Zero), loaded.CommandExecutionGateUpdatedUtc);
        Assert.Equal(["chrome.exe"], loaded.TrustedAutoApprovalApprovedAppIds);
    }
}
