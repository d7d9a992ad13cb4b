/*
 * Builds a fixed plan for a manual review of the desktop app on a real Windows host: the commands
 * to run, the UI surfaces to screenshot, and the boundary items that must stay disabled.
 * GetSnapshotAsync builds the plan and appends an audit event. WriteLocalCapturePlanAsync also
 * stamps the plan with its file path, saves it as app-local JSON through AtomicJsonFileStore, and
 * then audits the write. Both reject timestamps whose offset is not zero before doing anything
 * else. Apart from the injected services, no state is shared: every call rebuilds the same lists,
 * and only the timestamp-derived fields differ.
 */
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Holds no mutable state of its own, so its only shared dependencies are the three injected
/// services.
/// </summary>
public sealed class RealDesktopFeatureReviewService : IRealDesktopFeatureReviewService
{
    /// <summary>
    /// The same name is resolved to a full path through pathProvider and is recorded as the
    /// resultingState detail of the write audit event.
    /// </summary>
    private const string CapturePlanFileName = "real-desktop-feature-review-capture-plan.local.json";
    /// <summary>
    /// Turns the bare capture plan file name into the full app-local path that is written and
    /// returned in the snapshot.
    /// </summary>
    private readonly IAppDataPathProvider pathProvider;
    /// <summary>
    /// Passed to each AtomicJsonFileStore created in WriteLocalCapturePlanAsync. This class never
    /// touches the file system directly.
    /// </summary>
    private readonly IFileSystem fileSystem;
    /// <summary>
    /// Receives one event per successful call to either public method.
    /// </summary>
    private readonly IAuditLog auditLog;

    public RealDesktopFeatureReviewService(IAppDataPathProvider pathProvider, IFileSystem fileSystem, IAuditLog auditLog)
    {
        this.pathProvider = pathProvider;
        this.fileSystem = fileSystem;
        this.auditLog = auditLog;
    }

    /// <summary>
    /// Returns a freshly built snapshot without writing any file, so the snapshot's path and
    /// written-flag properties keep whatever defaults the record type gives them.
    /// </summary>
    public async Task<RealDesktopFeatureReviewSnapshot> GetSnapshotAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default)
    {
        // Validation runs before the cancellation check, so a non-UTC timestamp raises
        // ArgumentException even when the token is already cancelled.
        ValidateUtc(generatedUtc, nameof(generatedUtc));
        cancellationToken.ThrowIfCancellationRequested();

        // The snapshot is built before the audit append. If AppendAsync throws, the caller gets
        // the exception and no snapshot.
        var snapshot = BuildSnapshot(generatedUtc);
        await auditLog.AppendAsync(
            AuditEvent.Create(
                AuditEventType.RealDesktopFeatureReviewSnapshotGenerated,
                "GaldeVo Connect Real Desktop Feature Review",
                generatedUtc,
                scopeSummary: "Capture plan only; no command execution, screenshot capture, network access, credential access, or protected-anchor mutation."),
            cancellationToken).ConfigureAwait(false);
        return snapshot;
    }

    /// <summary>
    /// Has no separate cancellation check of its own. The token only reaches the store write and
    /// the audit append.
    /// </summary>
    public async Task<RealDesktopFeatureReviewSnapshot> WriteLocalCapturePlanAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default)
    {
        ValidateUtc(generatedUtc, nameof(generatedUtc));
        // Resolves the path first so it can be embedded in the snapshot that is then saved to that
        // same path.
        var path = pathProvider.GetFilePath(CapturePlanFileName);
        // The with expression copies the built snapshot and overrides three properties.
        // CapturePlanWritten is set to true before the write, so the saved JSON already reports
        // itself as written and carries its own path.
        var snapshot = BuildSnapshot(generatedUtc) with
        {
            LocalCapturePlanPath = path,
            CapturePlanWritten = true,
            NextSafeAction = "Use the local capture plan as a checklist on a real Windows host. The app wrote only this app-local JSON file."
        };

        // A new store is created on every call. It uses the source-generated type info from
        // GaldeVoJsonContext and a factory for an empty snapshot, and the store's own code decides
        // when that factory is used.
        var store = new AtomicJsonFileStore<RealDesktopFeatureReviewSnapshot>(
            fileSystem,
            GaldeVoJsonContext.Default.RealDesktopFeatureReviewSnapshot,
            () => new RealDesktopFeatureReviewSnapshot());

        // The write comes before the audit append. If the write throws, no capture-plan event is
        // logged and the exception propagates.
        await store.WriteAsync(path, snapshot, cancellationToken).ConfigureAwait(false);
        await auditLog.AppendAsync(
            AuditEvent.Create(
                AuditEventType.RealDesktopFeatureReviewCapturePlanWritten,
                "GaldeVo Connect Real Desktop Feature Review",
                generatedUtc,
                scopeSummary: "App-local capture plan JSON only; no screenshots, no command execution, no hub sync, no MySQL, no wp-admin, no telemetry.",
                details: new Dictionary<string, string> { ["resultingState"] = CapturePlanFileName }),
            cancellationToken).ConfigureAwait(false);
        return snapshot;
    }

    /// <summary>
    /// Does not validate the timestamp itself and relies on both public callers having already
    /// called ValidateUtc.
    /// </summary>
    private static RealDesktopFeatureReviewSnapshot BuildSnapshot(DateTimeOffset generatedUtc)
        => new()
        {
            SnapshotId = $"phase-2-17-real-desktop-feature-review-{generatedUtc:yyyyMMddHHmmss}",
            GeneratedUtc = generatedUtc,
            CommandPlan = CommandPlan(),
            RequiredSurfaces = RequiredSurfaces(),
            BoundaryItems = BoundaryItems(),
            WindowsValidationClosed = false,
            ActualScreenshotsAccepted = false,
            PlaceholderScreenshotsAccepted = false
        };

    /// <summary>
    /// Returns 17 commands as plain data; nothing here runs them. The order matters for the
    /// reviewer: restore comes before the builds that pass --no-restore, and the Release build
    /// comes before the test run that passes --no-build with -c Release.
    /// </summary>
    internal static IReadOnlyList<RealDesktopFeatureReviewCommandPlanItem> CommandPlan()
        =>
        [
            Command("dotnet-info", "dotnet --info", ".", "reports/REAL_DESKTOP_FEATURE_REVIEW_COMMAND_LOG.json"),
            Command("dotnet-workload-list", "dotnet workload list", ".", "reports/REAL_DESKTOP_FEATURE_REVIEW_COMMAND_LOG.json"),
            Command("dotnet-restore", @"dotnet restore .\GaldeVo.Connect.sln --no-cache", ".", "reports/WINDOWS_BUILD_TEST_SCRIPT_RESULTS.md"),
            Command("dotnet-build-debug", @"dotnet build .\GaldeVo.Connect.sln -c Debug --no-restore", ".", "reports/WINDOWS_BUILD_TEST_SCRIPT_RESULTS.md"),
            Command("dotnet-build-release", @"dotnet build .\GaldeVo.Connect.sln -c Release --no-restore", ".", "reports/WINDOWS_BUILD_TEST_SCRIPT_RESULTS.md"),
            Command("dotnet-test-release", @"dotnet test .\GaldeVo.Connect.sln -c Release --no-build", ".", "reports/WINDOWS_BUILD_TEST_SCRIPT_RESULTS.md"),
            Command("dotnet-format-verify", @"dotnet format .\GaldeVo.Connect.sln --verify-no-changes", ".", "reports/WINDOWS_BUILD_TEST_SCRIPT_RESULTS.md"),
            Command("test-uai-memory-package", @".\scripts\Test-UaiMemoryPackage.ps1", ".", "reports/REAL_DESKTOP_FEATURE_REVIEW_COMMAND_LOG.json"),
            Command("test-solvelia-talisman-client-boundary", @".\scripts\Test-SolveliaTalismanClientBoundary.ps1", ".", "reports/SOLVELIA_TALISMAN_REAL_DESKTOP_BOUNDARY_REPORT.md"),
            Command("test-safety-boundary", @".\scripts\Test-SafetyBoundary.ps1", ".", "reports/REAL_DESKTOP_FEATURE_REVIEW_COMMAND_LOG.json"),
            Command("test-winui-navigation-matrix", @".\scripts\Test-WinUiNavigationMatrix.ps1", ".", "reports/REAL_DESKTOP_FEATURE_REVIEW_COMMAND_LOG.json"),
            Command("test-release-evidence-boundary", @".\scripts\Test-ReleaseEvidenceBoundary.ps1", ".", "reports/REAL_DESKTOP_FEATURE_REVIEW_COMMAND_LOG.json"),
            Command("test-public-copy-boundary", @".\scripts\Test-PublicCopyBoundary.ps1", ".", "reports/REAL_DESKTOP_FEATURE_REVIEW_COMMAND_LOG.json"),
            Command("test-phase214-uai-memory-housekeeping-and-desktop-review-prompts", @".\scripts\Test-Phase214UaiMemoryHousekeepingAndDesktopReviewPrompts.ps1", ".", "reports/REAL_DESKTOP_FEATURE_REVIEW_COMMAND_LOG.json"),
            Command("test-phase215-desktop-feature-review-evidence-import", @".\scripts\Test-Phase215DesktopFeatureReviewEvidenceImport.ps1", ".", "reports/REAL_DESKTOP_FEATURE_REVIEW_COMMAND_LOG.json"),
            Command("test-phase216-real-desktop-feature-review-screenshots", @".\scripts\Test-Phase216RealDesktopFeatureReviewScreenshots.ps1", ".", "reports/REAL_DESKTOP_FEATURE_REVIEW_COMMAND_LOG.json"),
            Command("test-phase217-real-screenshot-importer-and-ui-automation-review", @".\scripts\Test-Phase217RealScreenshotImporterAndUiAutomationReview.ps1", ".", "reports/REAL_DESKTOP_FEATURE_REVIEW_COMMAND_LOG.json")
        ];

    /// <summary>
    /// Every item expects exit code 0. The working directory is the same "." for all callers in
    /// this file, and the evidence target names the report the output should be recorded in.
    /// </summary>
    private static RealDesktopFeatureReviewCommandPlanItem Command(string commandId, string commandLine, string workingDirectory, string evidenceTarget)
        => new()
        {
            CommandId = commandId,
            CommandLine = commandLine,
            WorkingDirectory = workingDirectory,
            ExpectedExitCode = 0,
            EvidenceTarget = evidenceTarget
        };

    /// <summary>
    /// Lists 22 surfaces whose screenshot file names are numbered 01 to 22 in list order. SurfaceId
    /// is unique, but RouteKey is not: for example, Dashboard backs dashboard, navigation-shell and
    /// modals, so lookups by route key can match several surfaces.
    /// </summary>
    internal static IReadOnlyList<RealDesktopFeatureReviewSurface> RequiredSurfaces()
        =>
        [
            Surface("dashboard", "Dashboard", "Dashboard", "DashboardPage", "01-dashboard.png", "Displays local scaffold status without runtime endpoint access."),
            Surface("guided-demo", "Guided Demo", "FirstRunDemo", "FirstRunDemoPage", "02-guided-demo.png", "Runs deterministic local demo state only."),
            Surface("site-handoff", "Site Handoff", "HandoffReadiness", "HandoffReadinessPage", "03-site-handoff.png", "Displays handoff evidence without cloud push or public activation."),
            Surface("release-evidence", "Release Evidence", "ReleaseEvidenceCenter", "ReleaseEvidenceCenterPage", "04-release-evidence.png", "Displays release metadata and local export readiness only."),
            Surface("build-remediation", "Build Remediation", "WindowsBuildRemediation", "WindowsBuildRemediationPage", "05-build-remediation.png", "Shows remediation guidance without executing build commands from the app."),
            Surface("solvelia-talisman", "SOLVELIA Talisman", "SolveliaTalismanClient", "SolveliaTalismanClientPage", "06-solvelia-talisman.png", "May write only solvelia-talisman-client-boundary.local.json under app-local storage."),
            Surface("approval-queue", "Approval Queue", "ApprovalQueue", "ApprovalQueuePage", "07-approval-queue.png", "Records explicit local preview decisions only; no external approval is inferred."),
            Surface("review-package", "Review Package", "ReviewExport", "ReviewExportPage", "08-review-package.png", "Exports redacted local diagnostics bundles only."),
            Surface("settings", "Settings", "Settings", "SettingsPage", "09-settings.png", "Stores non-sensitive local settings only."),
            Surface("tray-agent-inbox-preview", "Tray Agent Inbox Preview", "ApprovalQueue", "Tray icon + ApprovalQueuePage", "10-tray-agent-inbox-preview.png", "Tray interactions create deterministic preview requests only; no polling or listener is enabled."),
            Surface("request-rooms-preview", "Request Rooms Preview", "FirstRunDemo", "FirstRunDemoPage + local request room", "11-request-rooms-preview.png", "Request room artifacts stay local and preview-only."),
            Surface("scenario-lab", "Scenario Lab", "ScenarioLab", "ScenarioLabPage", "12-scenario-lab.png", "Seeds deterministic local scenarios only."),
            Surface("audit-evidence", "Audit Evidence", "AuditLog", "AuditLogPage", "13-audit-evidence.png", "Shows append-only UTC audit evidence without remote export."),
            Surface("diagnostics", "Diagnostics", "Diagnostics", "DiagnosticsPage", "14-diagnostics.png", "Shows redacted diagnostics without private file intake or telemetry."),
            Surface("onboarding", "Onboarding", "Onboarding", "OnboardingPage", "15-onboarding.png", "Stores local checklist progress only."),
            Surface("installer-readiness", "Installer Readiness", "InstallerReadiness", "InstallerReadinessPage", "16-installer-readiness.png", "Shows readiness status without signing, package publishing, or public download activation."),
            Surface("ux-smoke-testing", "UX Smoke Testing", "UxSmokeTest", "UxSmokeTestPage", "17-ux-smoke-testing.png", "Displays route matrix and asset readiness only."),
            Surface("navigation-shell", "Navigation Shell", "Dashboard", "MainWindow navigation shell", "18-navigation-shell.png", "Captures app navigation and route chrome without enabling blocked capabilities."),
            Surface("modals", "Modals", "Dashboard", "Dialog surfaces", "19-modals.png", "Captures modal focus and copy clarity without running external operations."),
            Surface("disabled-states", "Disabled States", "InstallerReadiness", "Disabled controls", "20-disabled-states.png", "Shows disabled public-download/install actions when evidence is missing."),
            Surface("export-surfaces", "Export Surfaces", "ReviewExport", "Review export surfaces", "21-export-surfaces.png", "Shows local redacted export surfaces only."),
            Surface("error-states", "Error States", "Diagnostics", "Local error states", "22-error-states.png", "Shows safe errors without exposing secrets or prompting unsafe recovery.")
        ];

    /// <summary>
    /// Only the six arguments vary. Every surface gets the same 12 observation field names, the
    /// same acceptance criteria and severity "high", and the collection expression creates a
    /// separate field list for each surface.
    /// </summary>
    private static RealDesktopFeatureReviewSurface Surface(string surfaceId, string displayName, string routeKey, string pageOrSurface, string screenshotFileName, string expectedBehavior)
        => new()
        {
            SurfaceId = surfaceId,
            DisplayName = displayName,
            RouteKey = routeKey,
            PageOrSurface = pageOrSurface,
            ScreenshotFileName = screenshotFileName,
            ExpectedLocalOnlyBehavior = expectedBehavior,
            RequiredObservationFields = ["utc_observation_timestamp", "app_version", "host_os", "display_scale", "launch_mode", "route_or_page_name", "expected_local_only_behavior", "actual_observed_behavior", "accessibility_readability_notes", "copy_clarity_notes", "boundary_no_overclaim_notes", "issue_severity"],
            AcceptanceCriteria = "Actual WinUI screenshot exists, observation row is complete, and no forbidden runtime capability was observed.",
            SeverityIfMissing = "high"
        };

    /// <summary>
    /// Lists 16 boundary items. Unlike CommandPlan and RequiredSurfaces, this list is private and
    /// is reachable only through the built snapshot.
    /// </summary>
    private static IReadOnlyList<RealDesktopFeatureReviewBoundaryItem> BoundaryItems()
        =>
        [
            Boundary("runtime-endpoint-access", "Runtime endpoint access remains disabled."),
            Boundary("localhost-fetch", "Localhost fetch remains disabled."),
            Boundary("arbitrary-filesystem-read", "Arbitrary filesystem read remains disabled."),
            Boundary("command-execution-from-app", "The app does not execute commands."),
            Boundary("mcp-relay", "MCP relay remains disabled."),
            Boundary("tunnels", "Tunnels remain disabled."),
            Boundary("private-network-scan", "Private-network scanning remains disabled."),
            Boundary("credential-access", "Credential access remains disabled."),
            Boundary("upload-intake", "Upload intake remains disabled."),
            Boundary("telemetry-cloud-push", "Telemetry transmission and cloud push remain disabled."),
            Boundary("listeners", "TCP, HTTP, and WebSocket listeners remain disabled."),
            Boundary("desktop-hub-sync", "The desktop app does not run hub syncs."),
            Boundary("desktop-mysql", "The desktop app does not connect to MySQL."),
            Boundary("desktop-wp-admin", "The desktop app does not access wp-admin."),
            Boundary("protected-anchor-mutation", "The desktop app does not mutate protected anchors."),
            Boundary("public-download", "Public download activation remains not live without installer/signing/clean-machine evidence.")
        ];

    /// <summary>
    /// IsActive is false for every boundary item, and each one carries the same reviewer note, so
    /// the snapshot never reports any listed capability as enabled.
    /// </summary>
    private static RealDesktopFeatureReviewBoundaryItem Boundary(string boundaryId, string description)
        => new()
        {
            BoundaryId = boundaryId,
            Description = description,
            IsActive = false,
            EvidenceNote = "Reviewer must preserve this disabled state in command logs, screenshots, and manual observations."
        };

    /// <summary>
    /// Checks only the offset, not the instant. A timestamp at 10:00 with offset +00:00 passes,
    /// while 12:00 with offset +02:00 is rejected even though it is the same moment.
    /// </summary>
    private static void ValidateUtc(DateTimeOffset timestamp, string parameterName)
    {
        if (timestamp.Offset != TimeSpan.Zero)
        {
            // parameterName lets the caller's nameof value become the exception's ParamName.
            throw new ArgumentException("Phase 2.17 desktop feature-review timestamps must use UTC offsets.", parameterName);
        }
    }
}
