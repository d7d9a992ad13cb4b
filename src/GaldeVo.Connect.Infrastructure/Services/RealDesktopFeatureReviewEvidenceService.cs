using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// The Phase 2.17 release gate over an evidence packet gathered on a Windows host: every planned
/// command must have passed with exit code 0, every required surface needs a real, hashed,
/// non-placeholder screenshot, no forbidden runtime behaviour may be observed and the no-overclaim
/// acknowledgement must be given. Public download may go live only when the review closes and
/// installer signing and clean-machine validation passed as well.
/// </summary>
public sealed class RealDesktopFeatureReviewEvidenceService : IRealDesktopFeatureReviewEvidenceService
{
    /// <summary>
    /// The gate decision is written under this fixed name, so each call replaces the previous
    /// decision file.
    /// </summary>
    private const string GateDecisionFileName = "real-desktop-feature-review-gate-decision.local.json";

    private readonly IRealScreenshotEvidenceImportService screenshotImportService;
    private readonly IAppDataPathProvider pathProvider;
    private readonly IFileSystem fileSystem;
    private readonly IAuditLog auditLog;
    private readonly IUtcClock clock;

    public RealDesktopFeatureReviewEvidenceService(
        IRealScreenshotEvidenceImportService screenshotImportService,
        IAppDataPathProvider pathProvider,
        IFileSystem fileSystem,
        IAuditLog auditLog,
        IUtcClock clock)
    {
        this.screenshotImportService = screenshotImportService;
        this.pathProvider = pathProvider;
        this.fileSystem = fileSystem;
        this.auditLog = auditLog;
        this.clock = clock;
    }

    /// <summary>
    /// The gate follows these lists directly. Adding a surface or command to
    /// RealDesktopFeatureReviewService makes every earlier packet fail until it supplies the new
    /// entry.
    /// </summary>
    public IReadOnlyList<string> RequiredScreenshotPages() =>
        RealDesktopFeatureReviewService.RequiredSurfaces().Select(surface => surface.SurfaceId).ToList();

    public IReadOnlyList<string> RequiredCommandIds() =>
        RealDesktopFeatureReviewService.CommandPlan().Select(command => command.CommandId).ToList();

    /// <summary>
    /// Reasons are collected rather than stopping at the first failure, so one decision lists every
    /// gap in the packet. A null packet throws before anything is evaluated.
    /// </summary>
    public RealDesktopFeatureReviewGateDecision Evaluate(RealDesktopFeatureReviewEvidencePacket packet)
    {
        ArgumentNullException.ThrowIfNull(packet);
        // A result counts only when Passed is true and ExitCode is 0. A passing result with
        // another exit code still leaves the command missing. Duplicate results for an id are fine
        // as long as one qualifies.
        var missingCommands = RequiredCommandIds()
            .Where(id => !packet.CommandResults.Any(result => result.CommandId == id && result.Passed && result.ExitCode == 0))
            .ToList();
        // Either "actual" flag is enough, but both placeholder flags must agree. Sha256 only has
        // to be non-blank here; it is not checked against any file.
        var missingPages = RequiredScreenshotPages()
            .Where(page => !packet.ScreenshotObservations.Any(observation => observation.PageKey == page
                && (observation.IsActualScreenshot || observation.IsRealWinUiScreenshot)
                && observation.IsNotPlaceholder && !observation.IsPlaceholderImage
                && !string.IsNullOrWhiteSpace(observation.Sha256)))
            .ToList();
        var forbiddenObserved = packet.ForbiddenRuntimeObserved || packet.DesktopHubSyncObserved || packet.DesktopMySqlConnectionObserved
            || packet.CredentialValidationObserved || packet.WpAdminAccessObserved || packet.CommandExecutionFromAppObserved
            || packet.ListenerStartupObserved || packet.TelemetryTransmissionObserved || packet.CloudPushObserved
            || packet.ProtectedAnchorMutationObserved;
        var reasons = new List<string>();
        if (!packet.CapturedOnWindowsHost)
        {
            reasons.Add("The evidence was not captured on a Windows host.");
        }

        if (missingCommands.Count > 0)
        {
            reasons.Add($"{missingCommands.Count} required command(s) did not pass.");
        }

        if (missingPages.Count > 0)
        {
            reasons.Add($"{missingPages.Count} required page(s) lack a real screenshot.");
        }

        if (forbiddenObserved)
        {
            reasons.Add("A forbidden runtime behaviour was observed.");
        }

        if (!packet.SolveliaTalismanWroteOnlyAllowedLocalFile)
        {
            reasons.Add($"SOLVELIA Talisman is not shown to write only {packet.SolveliaTalismanOnlyAllowedWritePath}.");
        }

        if (!packet.NoOverclaimAcknowledgement)
        {
            reasons.Add("The no-overclaim acknowledgement is missing.");
        }

        // closed is fixed before the installer reason is added, so failed signing or clean-machine
        // validation never reopens the review. A closed decision can therefore still carry one
        // reason.
        var closed = reasons.Count == 0;
        if (closed && !packet.InstallerSigningCleanMachinePassed)
        {
            reasons.Add("Installer signing and clean-machine validation have not passed; public download stays not live.");
        }

        // RealScreenshotsAccepted ignores the host flag, while WindowsCommandsAccepted needs both
        // the Windows host and all commands.
        return new RealDesktopFeatureReviewGateDecision
        {
            RealDesktopFeatureReviewClosed = closed,
            RealScreenshotsAccepted = missingPages.Count == 0,
            WindowsCommandsAccepted = packet.CapturedOnWindowsHost && missingCommands.Count == 0,
            PublicDownloadMayBeLive = closed && packet.InstallerSigningCleanMachinePassed,
            NoOverclaimGatePassed = packet.NoOverclaimAcknowledgement && !forbiddenObserved,
            Reasons = reasons,
            MissingCommands = missingCommands,
            MissingScreenshotPages = missingPages
        };
    }

    public async Task<RealDesktopFeatureReviewGateDecision> WriteLocalGateDecisionAsync(
        RealDesktopFeatureReviewEvidencePacket packet,
        CancellationToken cancellationToken = default)
    {
        var decision = Evaluate(packet);
        var store = new AtomicJsonFileStore<RealDesktopFeatureReviewGateDecision>(
            fileSystem,
            GaldeVoJsonContext.Default.RealDesktopFeatureReviewGateDecision,
            () => new RealDesktopFeatureReviewGateDecision());
        // The decision file is written before the audit entry. A failed write leaves no audit
        // entry.
        await store.WriteAsync(pathProvider.GetFilePath(GateDecisionFileName), decision, cancellationToken).ConfigureAwait(false);
        // When the review is closed but installer validation is missing, the summary still reads
        // "closed" and the installer reason appears only in the file.
        await auditLog.AppendAsync(
            AuditEvent.Create(
                AuditEventType.PreviewRealDesktopFeatureReviewEvidenceGenerated,
                "GaldeVo Connect Real Desktop Feature Review",
                clock.UtcNow(),
                scopeSummary: decision.RealDesktopFeatureReviewClosed ? "Real desktop feature review closed." : string.Join(" ", decision.Reasons),
                details: new Dictionary<string, string> { ["fileName"] = GateDecisionFileName, ["packetId"] = packet.PacketId }),
            cancellationToken).ConfigureAwait(false);
        return decision;
    }

    public string GetStagedScreenshotImportDirectory() => screenshotImportService.GetAppLocalImportDirectory();

    public async Task<RealDesktopScreenshotImportSummary> ImportStagedScreenshotIndexAsync(
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        var imported = await screenshotImportService.ImportFromAppLocalStagingAsync(generatedUtc, cancellationToken).ConfigureAwait(false);
        // FailedScreenshotCount is rows minus distinct validated page keys. For example, 24 rows
        // with 22 validated pages gives 2, which covers duplicate rows as well as rejected ones.
        // ImportStatus is "not_imported" only when no index file exists.
        return new RealDesktopScreenshotImportSummary
        {
            GeneratedUtc = generatedUtc,
            StagedImportDirectory = imported.ImportDirectory,
            IndexFileExists = imported.IndexFilePresent,
            ImportStatus = !imported.IndexFilePresent ? "not_imported" : imported.RealScreenshotImportAccepted ? "accepted" : "rejected",
            RequiredScreenshotCount = imported.RequiredScreenshotCount,
            ImportedScreenshotCount = imported.ScreenshotRecordCount,
            PassedScreenshotCount = imported.ValidatedScreenshotCount,
            FailedScreenshotCount = imported.ScreenshotRecordCount - imported.ValidatedScreenshotCount,
            AllRealScreenshotsAccepted = imported.RealScreenshotImportAccepted,
            PublicThumbnailMetadataAllowed = imported.ThumbnailPublishingAllowed,
            RedactionGatePassed = imported.RedactionPassed,
            Errors = imported.Issues.Select(issue => issue.Message).ToList()
        };
    }
}
