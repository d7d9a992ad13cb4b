using System.Runtime.InteropServices;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Builds the Phase 2.9 Windows build/test remediation snapshot: the commands a Windows validation
/// machine runs (the app runs none of them, so each stays pending), the shell's routes as UI
/// navigation items and the logs to capture. Writing stores it as one app-local JSON file.
/// </summary>
public sealed class WindowsBuildRemediationService : IWindowsBuildRemediationService
{
    private const string SnapshotFileName = "windows-build-remediation.local.json";

    /// <summary>
    /// Routes a release cannot ship without; every other shell route is listed as non-critical.
    /// </summary>
    private static readonly HashSet<string> CriticalRouteKeys =
    [
        "Dashboard", "ApprovalQueue", "Settings", "HandoffReadiness", "ReleaseEvidenceCenter",
        "WindowsBuildRemediation", "WindowsValidation", "Diagnostics", "InstallerReadiness"
    ];

    private readonly IUiShellCatalogService uiShellCatalogService;
    private readonly IAppDataPathProvider pathProvider;
    private readonly IFileSystem fileSystem;
    private readonly IAuditLog auditLog;

    public WindowsBuildRemediationService(
        IUiShellCatalogService uiShellCatalogService,
        IAppDataPathProvider pathProvider,
        IFileSystem fileSystem,
        IAuditLog auditLog)
    {
        this.uiShellCatalogService = uiShellCatalogService;
        this.pathProvider = pathProvider;
        this.fileSystem = fileSystem;
        this.auditLog = auditLog;
    }

    public Task<WindowsBuildRemediationSnapshot> CreateSnapshotAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default)
    {
        if (generatedUtc.Offset != TimeSpan.Zero)
        {
            throw new ArgumentException("Windows build remediation timestamps must use UTC offsets.", nameof(generatedUtc));
        }

        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(new WindowsBuildRemediationSnapshot
        {
            SnapshotId = $"windows-build-remediation-{generatedUtc:yyyyMMddHHmmss}",
            GeneratedUtc = generatedUtc,
            EnvironmentSummary = $"{RuntimeInformation.OSDescription}; {RuntimeInformation.FrameworkDescription}. Commands are not run by the app.",
            CommandAttempts =
            [
                Attempt("dotnet-restore", "Restore", @"dotnet restore .\GaldeVoConnect.slnx", "Restore completes with no errors.", "01-dotnet-restore.log"),
                Attempt("dotnet-build-release", "Build Release", @"dotnet build .\GaldeVoConnect.slnx -c Release --no-restore", "Build succeeded with 0 errors.", "02-dotnet-build-release.log"),
                Attempt("dotnet-test-release", "Test Release", @"dotnet test .\GaldeVoConnect.slnx -c Release --no-build", "All tests pass.", "03-dotnet-test-release.log"),
                Attempt("dotnet-format-verify", "Format verify", @"dotnet format .\GaldeVoConnect.slnx --verify-no-changes", "No formatting changes needed.", "04-dotnet-format.log")
            ],
            UiNavigationItems = uiShellCatalogService.GetSnapshot().Routes.Select(route => new UiNavigationValidationItem
            {
                RouteKey = route.RouteKey,
                DisplayName = route.DisplayName,
                ExpectedPageTypeName = route.PageTypeName,
                ExpectedViewModelTypeName = route.ViewModelTypeName,
                IsCriticalRoute = CriticalRouteKeys.Contains(route.RouteKey),
                RemediationNotes = $"Open {route.DisplayName} on Windows and confirm {route.PageTypeName} shows without an error."
            }).ToList(),
            ReleaseValidationCategories =
            [
                Category("build", "Windows build", "No Windows build log recorded."),
                Category("tests", "Tests", "No Windows test log recorded."),
                Category("winui-smoke", "WinUI manual smoke", "Critical routes are cataloged; no manual smoke recorded."),
                Category("packaging-signing", "Packaging and signing", "No signed package recorded.")
            ],
            LogCaptureItems =
            [
                new() { DisplayName = "Command logs", RecommendedRelativePath = @"reports\phase29\logs", CaptureGuidance = "Redirect each command's full output to its recommended log file." },
                new() { DisplayName = "Validation report", RecommendedRelativePath = @"reports\PHASE_2_9_WINDOWS_VALIDATION.md", CaptureGuidance = "Paste the exact result of each command; do not summarize failures away." }
            ],
            ReleaseReadinessNotes =
            [
                "Public installer stays not live until build, tests, signing and clean-machine validation pass on Windows.",
                "A command counts as passed only with its exact output recorded."
            ]
        });
    }

    public async Task<WindowsBuildRemediationSnapshot> WriteLocalSnapshotAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default)
    {
        var path = pathProvider.GetFilePath(SnapshotFileName);
        var snapshot = await CreateSnapshotAsync(generatedUtc, cancellationToken).ConfigureAwait(false) with { LocalEvidencePath = path };
        var store = new AtomicJsonFileStore<WindowsBuildRemediationSnapshot>(
            fileSystem,
            GaldeVoJsonContext.Default.WindowsBuildRemediationSnapshot,
            () => new WindowsBuildRemediationSnapshot());
        await store.WriteAsync(path, snapshot, cancellationToken).ConfigureAwait(false);
        await auditLog.AppendAsync(
            AuditEvent.Create(
                AuditEventType.PreviewWindowsBuildRemediationSnapshotGenerated,
                "GaldeVo Connect Windows Build Remediation",
                generatedUtc,
                scopeSummary: "App-local remediation snapshot written; no build, test or script was run.",
                details: new Dictionary<string, string> { ["fileName"] = SnapshotFileName }),
            cancellationToken).ConfigureAwait(false);
        return snapshot;
    }

    private static WindowsBuildCommandAttemptRecord Attempt(string id, string name, string commandLine, string expected, string logFileName) =>
        new() { CommandId = id, DisplayName = name, CommandLine = commandLine, ExpectedEvidence = expected, RecommendedLogFileName = logFileName };

    private static ReleaseValidationCategoryStatus Category(string id, string name, string evidence) =>
        new() { CategoryId = id, DisplayName = name, EvidenceSummary = evidence, RequiresWindows = true };
}
