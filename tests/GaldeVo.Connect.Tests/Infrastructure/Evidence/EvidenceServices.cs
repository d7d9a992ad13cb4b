using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Governance;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Security;
using GaldeVo.Connect.Infrastructure.Services;
using GaldeVo.Connect.Infrastructure.Settings;

namespace GaldeVo.Connect.Tests.Infrastructure.Evidence;

/// <summary>
/// The release evidence, readiness, scenario and diagnostics services composed as the
/// infrastructure registration composes them, with the app data in a temp folder.
/// </summary>
internal sealed class EvidenceServices : IDisposable
{
    public EvidenceServices()
    {
        var paths = AppData.PathProvider;
        var files = AppData.FileSystem;
        var audit = AppData.AuditLog;
        var clock = AppData.Clock;
        var settings = new JsonSettingsStore(paths, files);
        var catalog = new AgentInboxScenarioCatalog();
        Permissions = new PermissionManifestService(new JsonPermissionManifestStore(paths, files), settings, audit, clock);
        Inbox = new JsonFileAgentInboxService(paths.GetFilePath("agent-inbox.json"), catalog);
        var rooms = new RequestRoomService(new JsonRequestRoomStore(paths, files), Inbox, catalog, audit);
        ShareCards = new ShareCardService(rooms, Inbox, paths, files, audit);
        var tray = new TrayStatusService(Inbox, Permissions, clock);
        var handoff = new HandoffReadinessService(Inbox, rooms, tray, catalog);
        var remediation = new WindowsBuildRemediationService(new UiShellCatalogService(), paths, files, audit);
        ReleaseEvidence = new ReleaseEvidenceService(
            handoff, remediation, new WindowsValidationPlanService(clock), new SolveliaTalismanClientBoundaryService(paths, files, audit), paths, files, audit);
        Readiness = new OperationalReadinessService(paths, files, audit, settings, new FeatureFlagService(), clock);
        ReviewQueue = new HumanReviewQueueService(paths, files, clock);
        Scenarios = new ScaffoldScenarioService(Permissions, new GovernanceAnchorGuard(new JsonTalkBackQueue(paths, files), audit, clock), paths, audit, clock);
        Snapshots = new DiagnosticsSnapshotService(clock, new FeatureFlagService(), Permissions, audit);
        Bundles = new DiagnosticsBundleService(
            Snapshots, audit, new DefaultRedactionService(), Inbox, rooms, ShareCards, handoff, ReleaseEvidence, remediation, tray, paths, files, clock);
        ScreenshotImport = new RealScreenshotEvidenceImportService(paths, files, new DefaultRedactionService(), audit);
    }

    public TempAppData AppData { get; } = new();
    public PermissionManifestService Permissions { get; }
    public JsonFileAgentInboxService Inbox { get; }
    public ShareCardService ShareCards { get; }
    public ReleaseEvidenceService ReleaseEvidence { get; }
    public OperationalReadinessService Readiness { get; }
    public HumanReviewQueueService ReviewQueue { get; }
    public ScaffoldScenarioService Scenarios { get; }
    public DiagnosticsSnapshotService Snapshots { get; }
    public DiagnosticsBundleService Bundles { get; }
    public RealScreenshotEvidenceImportService ScreenshotImport { get; }

    public void Dispose() => AppData.Dispose();
}
