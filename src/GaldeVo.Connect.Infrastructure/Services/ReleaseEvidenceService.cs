using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Gathers the Release Evidence Center snapshot from app-local state only: handoff readiness, the
/// Windows build remediation and validation plan, the SOLVELIA Talisman boundary and the newest
/// share cards in the share-cards folder. No validation command is run; writing stores the snapshot
/// as one app-local JSON file and audits it.
/// </summary>
public sealed class ReleaseEvidenceService : IReleaseEvidenceService
{
    /// <summary>
    /// Only this file name goes into the audit details. The full path appears only in the
    /// snapshot's LocalEvidencePath.
    /// </summary>
    private const string EvidenceFileName = "release-evidence.local.json";
    private const string ShareCardDirectoryName = "share-cards";
    /// <summary>
    /// This is an upper bound. LatestShareCards holds fewer entries when the folder has fewer
    /// matching files, and none when it has no matching files.
    /// </summary>
    private const int LatestShareCardCount = 5;

    private readonly IHandoffReadinessService handoffReadinessService;
    private readonly IWindowsBuildRemediationService windowsBuildRemediationService;
    private readonly IWindowsValidationPlanService windowsValidationPlanService;
    private readonly ISolveliaTalismanClientBoundaryService solveliaTalismanClientBoundaryService;
    private readonly IAppDataPathProvider pathProvider;
    private readonly IFileSystem fileSystem;
    private readonly IAuditLog auditLog;

    public ReleaseEvidenceService(
        IHandoffReadinessService handoffReadinessService,
        IWindowsBuildRemediationService windowsBuildRemediationService,
        IWindowsValidationPlanService windowsValidationPlanService,
        ISolveliaTalismanClientBoundaryService solveliaTalismanClientBoundaryService,
        IAppDataPathProvider pathProvider,
        IFileSystem fileSystem,
        IAuditLog auditLog)
    {
        this.handoffReadinessService = handoffReadinessService;
        this.windowsBuildRemediationService = windowsBuildRemediationService;
        this.windowsValidationPlanService = windowsValidationPlanService;
        this.solveliaTalismanClientBoundaryService = solveliaTalismanClientBoundaryService;
        this.pathProvider = pathProvider;
        this.fileSystem = fileSystem;
        this.auditLog = auditLog;
    }

    /// <summary>
    /// The three part snapshots are awaited one after another, and each gets the same generatedUtc
    /// so they share a timestamp. The Windows validation plan is read separately, inside the
    /// initializer, through GetCommandPlanAsync.
    /// </summary>
    public async Task<ReleaseEvidenceSnapshot> CreateSnapshotAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default)
    {
        var handoff = await handoffReadinessService.CreateSnapshotAsync(generatedUtc, cancellationToken).ConfigureAwait(false);
        var remediation = await windowsBuildRemediationService.CreateSnapshotAsync(generatedUtc, cancellationToken).ConfigureAwait(false);
        var talisman = await solveliaTalismanClientBoundaryService.CreateSnapshotAsync(generatedUtc, cancellationToken).ConfigureAwait(false);
        // The id is formatted to whole seconds in the offset generatedUtc carries. Two snapshots
        // generated within the same second therefore get the same ReleaseEvidenceId.
        return new ReleaseEvidenceSnapshot
        {
            ReleaseEvidenceId = $"release-evidence-{generatedUtc:yyyyMMddHHmmss}",
            GeneratedUtc = generatedUtc,
            AllowedDemoUris = handoff.DemoUris,
            LatestShareCards = ListLatestShareCards(),
            HandoffReadiness = handoff,
            ValidationCategories = remediation.ReleaseValidationCategories,
            EvidenceRoutes =
            [
                new() { Route = "/desktop/release-evidence", Notes = "Release evidence summary for copy review." },
                new() { Route = "/desktop/handoff-readiness", Notes = "Public site handoff readiness for copy review." }
            ],
            WindowsValidationCommands = await GetCommandPlanAsync(cancellationToken).ConfigureAwait(false),
            UiNavigationValidationItems = remediation.UiNavigationItems,
            WindowsBuildRemediation = remediation,
            SolveliaTalismanClientBoundary = talisman
        };
    }

    public async Task<ReleaseEvidenceSnapshot> WriteLocalEvidenceAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default)
    {
        var path = pathProvider.GetFilePath(EvidenceFileName);
        // The path is attached before the write, so the stored JSON and the returned snapshot both
        // carry LocalEvidencePath.
        var snapshot = await CreateSnapshotAsync(generatedUtc, cancellationToken).ConfigureAwait(false) with { LocalEvidencePath = path };
        var store = new AtomicJsonFileStore<ReleaseEvidenceSnapshot>(
            fileSystem,
            GaldeVoJsonContext.Default.ReleaseEvidenceSnapshot,
            () => new ReleaseEvidenceSnapshot());
        await store.WriteAsync(path, snapshot, cancellationToken).ConfigureAwait(false);
        // This runs only after the write returns. If the write throws, no audit event is appended.
        await auditLog.AppendAsync(
            AuditEvent.Create(
                AuditEventType.PreviewReleaseEvidenceGenerated,
                "GaldeVo Connect Release Evidence",
                generatedUtc,
                scopeSummary: "App-local release evidence written; no validation command was run and nothing was uploaded.",
                details: new Dictionary<string, string> { ["fileName"] = EvidenceFileName }),
            cancellationToken).ConfigureAwait(false);
        return snapshot;
    }

    /// <summary>
    /// The Windows validation plan's commands, as items the app never executes.
    /// </summary>
    public async Task<IReadOnlyList<WindowsValidationCommandPlanItem>> GetCommandPlanAsync(CancellationToken cancellationToken = default)
    {
        var plan = await windowsValidationPlanService.GetPlanAsync(cancellationToken).ConfigureAwait(false);
        // RequiresWindows and IsExecutedByApp are the same for every command. CommandKey maps to
        // CommandId, and ExpectedOutputSummary maps to ExpectedEvidence.
        return plan.Commands.Select(command => new WindowsValidationCommandPlanItem
        {
            CommandId = command.CommandKey,
            DisplayName = command.DisplayName,
            CommandLine = command.CommandLine,
            Purpose = command.Purpose,
            ExpectedEvidence = command.ExpectedOutputSummary,
            RequiresWindows = true,
            IsExecutedByApp = false
        }).ToList();
    }

    /// <summary>
    /// Newest first by last write time. Cards are made by the share card service and never include
    /// private owner notes.
    /// </summary>
    private IReadOnlyList<ReleaseEvidenceShareCardSummary> ListLatestShareCards()
    {
        // Share cards are read from the share-cards folder under the app root, not from the folder
        // that holds the evidence file.
        var directory = Path.Combine(pathProvider.GetRootDirectory(), ShareCardDirectoryName);
        // The pattern accepts any extension. Format drops the leading dot, so ".png" becomes
        // "png", and a file without an extension gets an empty Format. OrderByDescending is
        // stable, so cards with equal write times keep the order in which ListFiles returned them.
        return fileSystem.ListFiles(directory, "galdevo-share-card-*.*")
            .Select(path => fileSystem.GetFileInfo(path))
            .OrderByDescending(info => info.LastWriteTimeUtc)
            .Take(LatestShareCardCount)
            .Select(info => new ReleaseEvidenceShareCardSummary
            {
                FileName = info.Name,
                LocalPath = info.FullName,
                Format = info.Extension.TrimStart('.'),
                SizeBytes = info.Length,
                LastWriteUtc = new DateTimeOffset(info.LastWriteTimeUtc, TimeSpan.Zero)
            })
            .ToList();
    }
}
