/*
 * Builds a fixed checklist of installer packaging readiness items, stamped with the clock's
 * current time. Only the two asset checks consult the file system, looking for image files under
 * the runtime base directory; every other item is a constant Passed or Review entry. Every item is
 * flagged required, and the snapshot also carries a literal MSIX publish command. The work runs
 * synchronously and is handed back as an already completed task.
 */
using System.IO.Compression;
using System.Text.Json;
using GaldeVo.Connect.Core;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed class InstallerReadinessService : IInstallerReadinessService
{
    /// <summary>
    /// Asset checks ask this abstraction whether a file exists rather than touching the disk
    /// directly.
    /// </summary>
    private readonly IFileSystem fileSystem;
    private readonly IUtcClock clock;

    public InstallerReadinessService(IFileSystem fileSystem, IUtcClock clock)
    {
        this.fileSystem = fileSystem;
        this.clock = clock;
    }

    public Task<InstallerReadinessSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default)
    {
        // Cancellation is checked once, before any work; past this point the snapshot is always
        // built.
        cancellationToken.ThrowIfCancellationRequested();
        var generatedUtc = clock.UtcNow();
        // A clock value carrying a non-zero offset, such as a time at +02:00, throws here instead
        // of being stored, so GeneratedUtc always has a zero offset.
        if (generatedUtc.Offset != TimeSpan.Zero)
        {
            throw new InvalidOperationException("Installer readiness timestamps must use UTC offsets.");
        }

        // Items appear in the snapshot in this order. Only the first two entries can change
        // between runs, depending on which asset files exist.
        var items = new List<InstallerReadinessItem>
        {
            CheckKnownAsset("app-logo", "Application logo asset", Path.Combine(AppContext.BaseDirectory, "Assets", "AppLogo256.png"), "Package the app or run from the WinUI project output so Assets/AppLogo256.png is copied."),
            CheckKnownAsset("splash", "Splash screen asset", Path.Combine(AppContext.BaseDirectory, "Assets", "SplashScreen.png"), "Confirm Assets/SplashScreen.png is included as Content in the WinUI project."),
            Review("windows-sdk", "Windows SDK and MSIX workload", "Requires validation on Windows with the Windows SDK, Windows App SDK tooling, and MSIX packaging workload installed.", "Install Visual Studio Windows application development and MSIX packaging tools if publish reports a workload error."),
            Review("unsigned-preview", "Unsigned local preview policy", "The scaffold publish command is intended for local validation only. Real signing is intentionally not configured.", "Use future signing environment variables only after the signing sprint."),
            Passed("setup-options", "Visible setup choices", "Interactive setup must show Install, Update, Repair existing install, Fresh install, and Uninstall choices before action; completion must make the Open GaldeVo Connect after install checkbox, Start search fallback, and quiet/scripted options-dialog skip rule obvious."),
            Passed("appinstaller", ".appinstaller scaffold", "The repository includes an .appinstaller template for later enterprise download testing."),
            Passed("velopack-notes", "Velopack notes", "Velopack remains documentation-only and does not break the MSIX scaffold."),
            Passed("disabled-runtime", "Runtime feature boundary", "Package readiness does not enable tunnel, live MCP relay, command execution, endpoint replay, real folder reads, or real localhost fetches.")
        };

        // Nothing here awaits, so the result is wrapped with Task.FromResult, and the publish
        // command is returned exactly as written.
        return Task.FromResult(new InstallerReadinessSnapshot
        {
            GeneratedUtc = generatedUtc,
            Items = items,
            MsixPublishCommand = "dotnet publish .\\src\\GaldeVo.Connect.App\\GaldeVo.Connect.App.csproj -c Release -p:Platform=x64 -p:GenerateAppxPackageOnBuild=true"
        });
    }

    /// <summary>
    /// A missing asset gives a Review item with the caller's remediation text, not an error. The
    /// evidence names only the file, for example "SplashScreen.png", never the full path.
    /// </summary>
    private InstallerReadinessItem CheckKnownAsset(string key, string name, string path, string remediation)
    {
        if (fileSystem.FileExists(path))
        {
            return Passed(key, name, "Found expected package asset: " + Path.GetFileName(path) + ".");
        }

        return Review(key, name, "Asset is not visible from the current runtime base directory: " + Path.GetFileName(path) + ".", remediation);
    }

    /// <summary>
    /// Passed items always carry "None." as their remediation.
    /// </summary>
    private static InstallerReadinessItem Passed(string key, string name, string evidence)
    {
        return new InstallerReadinessItem { ItemKey = key, Name = name, Status = "Passed", IsRequired = true, Evidence = evidence, Remediation = "None." };
    }

    /// <summary>
    /// Review flags an item that needs attention but still lets the snapshot build, and keeps
    /// IsRequired set to true.
    /// </summary>
    private static InstallerReadinessItem Review(string key, string name, string evidence, string remediation)
    {
        return new InstallerReadinessItem { ItemKey = key, Name = name, Status = "Review", IsRequired = true, Evidence = evidence, Remediation = remediation };
    }
}
