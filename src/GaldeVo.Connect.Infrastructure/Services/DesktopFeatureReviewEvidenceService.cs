using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Judges Phase 2.16 desktop feature review evidence gathered outside the app. Without evidence
/// every planned command reads not_run; the Windows commands pass only when every required one
/// passed with exit code 0, and screenshots are accepted only when every required page has a real,
/// non-placeholder, hashed capture. Installer signing and public download stay closed here.
/// </summary>
public sealed class DesktopFeatureReviewEvidenceService : IDesktopFeatureReviewEvidenceService
{
    private const string EvidenceFileName = "desktop-feature-review-evidence.local.json";

    private readonly IAppDataPathProvider pathProvider;
    private readonly IFileSystem fileSystem;
    private readonly IAuditLog auditLog;

    public DesktopFeatureReviewEvidenceService(IAppDataPathProvider pathProvider, IFileSystem fileSystem, IAuditLog auditLog)
    {
        this.pathProvider = pathProvider;
        this.fileSystem = fileSystem;
        this.auditLog = auditLog;
    }

    /// <summary>
    /// Rejects a non-UTC offset before checking cancellation. With null command evidence, the
    /// command plan is used with only CommandId and CommandLine set, so status and exit code keep
    /// their defaults. With null observations, the list is empty and every required page counts as
    /// missing.
    /// </summary>
    public Task<DesktopFeatureReviewEvidenceSnapshot> CreateSnapshotAsync(
        DateTimeOffset generatedUtc,
        IEnumerable<DesktopFeatureReviewCommandEvidence>? commandEvidence = null,
        IEnumerable<DesktopFeatureReviewScreenshotObservation>? screenshotObservations = null,
        CancellationToken cancellationToken = default)
    {
        // A time at the same instant but with a non-zero offset is rejected rather than converted,
        // so the SnapshotId digits are always UTC clock time.
        if (generatedUtc.Offset != TimeSpan.Zero)
        {
            throw new ArgumentException("Desktop feature review timestamps must use UTC offsets.", nameof(generatedUtc));
        }

        cancellationToken.ThrowIfCancellationRequested();
        // Only null falls back to the plan. An empty list passed in is kept, which leaves no
        // required commands, so WindowsCommandsPassed is false.
        var commands = commandEvidence?.ToList()
            ?? RealDesktopFeatureReviewService.CommandPlan()
                .Select(command => new DesktopFeatureReviewCommandEvidence { CommandId = command.CommandId, CommandLine = command.CommandLine })
                .ToList();
        var observations = screenshotObservations?.ToList() ?? [];
        var requiredPages = RealDesktopFeatureReviewService.RequiredSurfaces().Select(surface => surface.DisplayName).ToList();
        var required = commands.Where(command => command.RequiredToClose).ToList();
        // Both conditions must hold: a "passed" status with a non-zero exit code does not count.
        // The status comparison is exact and case-sensitive.
        var passedCount = required.Count(command => command.Status == "passed" && command.ExitCode == 0);
        // Without the Count > 0 guard, zero required commands would give 0 == 0 and read as
        // passed.
        var commandsPassed = required.Count > 0 && passedCount == required.Count;
        // A page is covered when at least one observation has an exact, case-sensitive name match
        // and is real, not a placeholder, with a non-blank hash. Other observations for the same
        // page do not matter.
        var missingPages = requiredPages
            .Where(page => !observations.Any(observation => observation.PageName == page
                && observation.IsRealScreenshot && !observation.IsPlaceholder && !string.IsNullOrWhiteSpace(observation.Sha256)))
            .ToList();
        // The smoke check closes on screenshots alone. Full Windows validation needs both the
        // commands and the screenshots.
        var screenshotsAccepted = missingPages.Count == 0;
        // The id has one-second resolution. The summary reads, for example, "3 of 4 required
        // command(s) passed; 10 of 12 required page(s) have real screenshots." The next action
        // names at most five missing pages; with seven missing, the first five are followed by ",
        // ...".
        return Task.FromResult(new DesktopFeatureReviewEvidenceSnapshot
        {
            SnapshotId = $"phase-2-16-desktop-feature-review-{generatedUtc:yyyyMMddHHmmss}",
            GeneratedUtc = generatedUtc,
            CommandEvidence = commands,
            ScreenshotObservations = observations,
            RequiredScreenshotPages = requiredPages,
            DoesNotClaim = ["runtime safety", "installer signing", "clean-machine validation", "public download readiness"],
            WindowsCommandsPassed = commandsPassed,
            RealScreenshotsAccepted = screenshotsAccepted,
            WinUiManualSmokeClosed = screenshotsAccepted,
            WindowsValidationClosed = commandsPassed && screenshotsAccepted,
            StatusSummary = $"{passedCount} of {required.Count} required command(s) passed; {requiredPages.Count - missingPages.Count} of {requiredPages.Count} required page(s) have real screenshots.",
            NextSafeAction = commandsPassed && screenshotsAccepted
                ? "Keep installer signing and clean-machine validation as separate gates before any public download."
                : "Run the Windows evidence runner outside the app and capture the missing pages: " + string.Join(", ", missingPages.Take(5)) + (missingPages.Count > 5 ? ", ..." : ".")
        });
    }

    public async Task<DesktopFeatureReviewEvidenceSnapshot> WriteLocalSnapshotAsync(
        DateTimeOffset generatedUtc,
        IEnumerable<DesktopFeatureReviewCommandEvidence>? commandEvidence = null,
        IEnumerable<DesktopFeatureReviewScreenshotObservation>? screenshotObservations = null,
        CancellationToken cancellationToken = default)
    {
        var path = pathProvider.GetFilePath(EvidenceFileName);
        // The path is added after creation, so CreateSnapshotAsync alone never sets
        // LocalEvidencePath. The stored file and the returned snapshot both carry it.
        var snapshot = await CreateSnapshotAsync(generatedUtc, commandEvidence, screenshotObservations, cancellationToken).ConfigureAwait(false) with { LocalEvidencePath = path };
        var store = new AtomicJsonFileStore<DesktopFeatureReviewEvidenceSnapshot>(
            fileSystem,
            GaldeVoJsonContext.Default.DesktopFeatureReviewEvidenceSnapshot,
            () => new DesktopFeatureReviewEvidenceSnapshot());
        // The file is written before the audit append, so a failed write leaves no audit record.
        // The audit details hold only the file name, not the full path.
        await store.WriteAsync(path, snapshot, cancellationToken).ConfigureAwait(false);
        await auditLog.AppendAsync(
            AuditEvent.Create(
                AuditEventType.PreviewRealDesktopFeatureReviewEvidenceGenerated,
                "GaldeVo Connect Desktop Feature Review",
                generatedUtc,
                scopeSummary: snapshot.StatusSummary,
                details: new Dictionary<string, string> { ["fileName"] = EvidenceFileName }),
            cancellationToken).ConfigureAwait(false);
        return snapshot;
    }
}
