using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Checks what the app needs to operate on this machine: app-local storage, the audit log and the
/// settings must be usable (Blocking when not), every safety-sensitive capability must stay off
/// (DisabledByPolicy, Blocking if one is on), and Windows validation is always left to a person.
/// </summary>
public sealed class OperationalReadinessService : IOperationalReadinessService
{
    private readonly IAppDataPathProvider pathProvider;
    private readonly IFileSystem fileSystem;
    private readonly IAuditLog auditLog;
    private readonly ISettingsStore settingsStore;
    private readonly IFeatureFlagService featureFlagService;
    private readonly IUtcClock clock;

    public OperationalReadinessService(
        IAppDataPathProvider pathProvider,
        IFileSystem fileSystem,
        IAuditLog auditLog,
        ISettingsStore settingsStore,
        IFeatureFlagService featureFlagService,
        IUtcClock clock)
    {
        this.pathProvider = pathProvider;
        this.fileSystem = fileSystem;
        this.auditLog = auditLog;
        this.settingsStore = settingsStore;
        this.featureFlagService = featureFlagService;
        this.clock = clock;
    }

    public async Task<OperationalReadinessSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default)
    {
        // One clock read, so every item shares the same ObservedUtc.
        var now = clock.UtcNow();
        var root = pathProvider.GetRootDirectory();
        // The three checks run in sequence in this order; each turns its own failure into a
        // Blocking item rather than throwing.
        var items = new List<OperationalReadinessItem>
        {
            await CheckAsync("app-data", "App data storage", "Storage", now, () =>
            {
                // CreateDirectory succeeds when the folder already exists, so this works as a
                // probe; the evidence includes the root path.
                fileSystem.CreateDirectory(root);
                return Task.FromResult($"App-local storage is available at {root}.");
            }, "Make the app data folder writable for the signed-in user.").ConfigureAwait(false),
            await CheckAsync("audit-log", "Audit log", "Evidence", now, async () =>
                $"{(await auditLog.ListAsync(cancellationToken: cancellationToken).ConfigureAwait(false)).Count} audit event(s) readable.",
                "Restore or move aside audit-log.json; events are append-only and must stay readable.").ConfigureAwait(false),
            await CheckAsync("settings", "Settings", "Storage", now, async () =>
                $"Settings load for version {(await settingsStore.LoadAsync(cancellationToken).ConfigureAwait(false)).AppVersion}.",
                "Repair or reset the settings file.").ConfigureAwait(false)
        };

        // Only keys in the safety-sensitive set count; other enabled flags are ignored. A failure
        // listing flags is not caught and reaches the caller.
        var enabled = (await featureFlagService.ListAsync(cancellationToken).ConfigureAwait(false))
            .Where(flag => flag.IsEnabled && AppFeatureFlagKeys.SafetySensitiveKeys().Contains(flag.FeatureKey))
            .Select(flag => flag.FeatureKey)
            .ToList();
        // For example, enabled keys a and b give Blocking with the evidence "Enabled: a, b.".
        items.Add(Item("safety-flags", "Safety-sensitive capabilities", "Safety", now,
            enabled.Count == 0 ? OperationalReadinessStatus.DisabledByPolicy : OperationalReadinessStatus.Blocking,
            enabled.Count == 0 ? "Every safety-sensitive capability is disabled." : "Enabled: " + string.Join(", ", enabled) + ".",
            enabled.Count == 0 ? "None." : "Turn these capabilities off; this version ships with all of them disabled."));
        // Always ManualValidationRequired, on Windows too; only the evidence text depends on the
        // OS.
        items.Add(Item("windows-validation", "Windows validation", "Release", now,
            OperationalReadinessStatus.ManualValidationRequired,
            OperatingSystem.IsWindows()
                ? "WinUI smoke, packaging and signing are not run by the app."
                : "This is not Windows: WinUI, Credential Manager and registry checks cannot run here.",
            "Run the Windows validation plan on a Windows machine and record the exact results."));
        return OperationalReadinessSnapshot.Create(now, items);
    }

    /// <summary>
    /// A check that throws is Blocking, with the exception message as its evidence.
    /// </summary>
    private static async Task<OperationalReadinessItem> CheckAsync(
        string key, string title, string category, DateTimeOffset now, Func<Task<string>> check, string remediation)
    {
        // Only the four exception types below become Blocking; any other exception propagates out
        // of the snapshot.
        try
        {
            return Item(key, title, category, now, OperationalReadinessStatus.Passing, await check().ConfigureAwait(false), "None.");
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or System.Text.Json.JsonException or InvalidOperationException)
        {
            // The exception message is shown as evidence, so it may carry a path or parser detail.
            return Item(key, title, category, now, OperationalReadinessStatus.Blocking, exception.Message, remediation);
        }
    }

    private static OperationalReadinessItem Item(
        string key, string title, string category, DateTimeOffset now, OperationalReadinessStatus status, string evidence, string remediation) =>
        new()
        {
            ReadinessKey = key,
            Title = title,
            Category = category,
            Status = status,
            Summary = $"{title}: {status}.",
            Evidence = evidence,
            Remediation = remediation,
            ObservedUtc = now
        };
}
