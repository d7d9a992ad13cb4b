using System.Security.Cryptography;
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Imports real screenshot evidence that a Windows operator staged in the app-local import folder:
/// the index file lists one row per screenshot, and each row's file must lie inside that folder,
/// match its SHA-256, carry its observation metadata, be a real non-placeholder capture and hold no
/// secret in its notes. A file outside the folder is refused without being read. The summary of
/// the last import is kept as an app-local JSON file.
/// </summary>
public sealed class RealScreenshotEvidenceImportService : IRealScreenshotEvidenceImportService
{
    private const string ImportDirectoryName = "real-screenshot-evidence-import";
    private const string SummaryFileName = "real-screenshot-evidence-import-summary.local.json";

    private readonly IAppDataPathProvider pathProvider;
    private readonly IFileSystem fileSystem;
    private readonly IRedactionService redactionService;
    private readonly IAuditLog auditLog;
    private readonly AtomicJsonFileStore<RealScreenshotEvidenceImportSummary> summaryStore;

    public RealScreenshotEvidenceImportService(
        IAppDataPathProvider pathProvider,
        IFileSystem fileSystem,
        IRedactionService redactionService,
        IAuditLog auditLog)
    {
        this.pathProvider = pathProvider;
        this.fileSystem = fileSystem;
        this.redactionService = redactionService;
        this.auditLog = auditLog;
        summaryStore = new AtomicJsonFileStore<RealScreenshotEvidenceImportSummary>(
            fileSystem,
            GaldeVoJsonContext.Default.RealScreenshotEvidenceImportSummary,
            () => new RealScreenshotEvidenceImportSummary());
    }

    public string GetAppLocalImportDirectory() => Path.Combine(pathProvider.GetRootDirectory(), ImportDirectoryName);

    public async Task<RealScreenshotEvidenceImportSummary> ImportFromAppLocalStagingAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default)
    {
        // The empty summary supplies the import folder and index path, so every later path is
        // derived from one directory.
        var summary = EmptySummary(generatedUtc);
        var issues = new List<RealScreenshotEvidenceImportIssue>();
        var entries = new List<RealScreenshotEvidenceIndexEntry>();
        var indexFilePresent = fileSystem.FileExists(summary.IndexFilePath);
        if (!indexFilePresent)
        {
            issues.Add(Issue("index-missing", "indexFile", $"{summary.IndexFileName} is not staged.", $"Stage the index under {summary.ImportDirectory}."));
        }
        else
        {
            // Only malformed JSON is turned into an issue. I/O failures propagate, and then no
            // summary is written and no audit entry is made.
            try
            {
                await using var stream = fileSystem.OpenRead(summary.IndexFilePath);
                // A JSON null index becomes an empty list, which then fails every required page as
                // not validated.
                entries = await JsonSerializer.DeserializeAsync(stream, GaldeVoJsonContext.Default.ListRealScreenshotEvidenceIndexEntry, cancellationToken).ConfigureAwait(false) ?? [];
            }
            catch (JsonException exception)
            {
                issues.Add(Issue("index-invalid", "indexFile", "The index is not a JSON list of screenshot rows: " + exception.Message, "Rewrite the index as a JSON array."));
            }
        }

        // The trailing separator keeps a sibling folder that shares the import folder's name as a
        // prefix from passing the StartsWith check.
        var importDirectory = Path.GetFullPath(summary.ImportDirectory) + Path.DirectorySeparatorChar;
        int missing = 0, mismatched = 0, metadata = 0, redaction = 0;
        var validatedPages = new HashSet<string>(StringComparer.Ordinal);
        foreach (var entry in entries)
        {
            // The issue count before this row is used later to tell whether the row added any
            // issue.
            var rowIssues = issues.Count;
            // Index rows written on Windows use backslashes; both separators resolve on every OS.
            var path = Path.GetFullPath(Path.Combine(summary.ImportDirectory, entry.ScreenshotPath.Replace('\\', '/')));
            if (!path.StartsWith(importDirectory, StringComparison.Ordinal))
            {
                // A path outside the folder counts as missing, not as a separate category.
                missing++;
                issues.Add(Issue($"{entry.PageKey}-outside-import-directory", "screenshotPath", $"{entry.ScreenshotPath} lies outside the import folder and was not read.", "Copy the screenshot into the import folder and index it by a relative path."));
                continue;
            }

            if (!fileSystem.FileExists(path))
            {
                missing++;
                issues.Add(Issue($"{entry.PageKey}-missing", "screenshotPath", $"{entry.ScreenshotPath} is not staged.", "Stage the screenshot named in the index."));
                continue;
            }

            // A hash mismatch does not skip the row. Metadata and redaction are still checked, so
            // one row can raise several issues.
            await using (var stream = fileSystem.OpenRead(path))
            {
                var sha256 = Convert.ToHexString(await SHA256.HashDataAsync(stream, cancellationToken).ConfigureAwait(false));
                // The indexed hash may be either case; the message always shows the computed hash
                // in lowercase.
                if (!sha256.Equals(entry.Sha256, StringComparison.OrdinalIgnoreCase))
                {
                    mismatched++;
                    issues.Add(Issue($"{entry.PageKey}-hash-mismatch", "sha256", $"{entry.ScreenshotFileName} hashes to {sha256.ToLowerInvariant()}, not the indexed value.", "Re-index the screenshot's SHA-256."));
                }
            }

            if (string.IsNullOrWhiteSpace(entry.PageKey) || string.IsNullOrWhiteSpace(entry.AppVersion) || string.IsNullOrWhiteSpace(entry.HostOs)
                || string.IsNullOrWhiteSpace(entry.DisplayScale) || string.IsNullOrWhiteSpace(entry.LaunchMode) || string.IsNullOrWhiteSpace(entry.ActualObservedBehavior)
                || entry.UtcObserved == default || entry.Width <= 0 || entry.Height <= 0 || !entry.IsActualScreenshot || !entry.IsNotPlaceholder)
            {
                metadata++;
                issues.Add(Issue($"{entry.PageKey}-metadata", "metadata", $"{entry.ScreenshotFileName} lacks observation metadata or is not marked as a real, non-placeholder screenshot.", "Complete every observation field of the row."));
            }

            // string.Join writes null notes as empty text. Any change the redaction service makes,
            // however small, rejects the row.
            var notes = string.Join("\n", entry.ActualObservedBehavior, entry.AccessibilityReadabilityNotes, entry.CopyClarityNotes, entry.BoundaryNoOverclaimNotes);
            if (redactionService.Redact(notes) != notes)
            {
                redaction++;
                issues.Add(Issue($"{entry.PageKey}-redaction", "notes", $"The notes for {entry.ScreenshotFileName} contain text that redaction would remove.", "Remove secrets from the notes."));
            }

            if (issues.Count == rowIssues)
            {
                // A set is used, so duplicate rows for a page count once. Valid rows whose page
                // key is not a required surface also count toward ValidatedScreenshotCount.
                validatedPages.Add(entry.PageKey);
            }
        }

        var missingPages = RealDesktopFeatureReviewService.RequiredSurfaces().Where(surface => !validatedPages.Contains(surface.SurfaceId)).ToList();
        // Every required surface without a validated row adds its own issue. With no index at all,
        // there are 22 of these on top of index-missing.
        issues.AddRange(missingPages.Select(surface => Issue($"{surface.SurfaceId}-not-validated", "pageKey", $"No validated screenshot for {surface.DisplayName}.", $"Capture {surface.ScreenshotFileName}.")));
        // Acceptance needs zero issues overall, so a failing extra row blocks the import even when
        // all required pages validated.
        var accepted = issues.Count == 0;
        summary = summary with
        {
            IndexFilePresent = indexFilePresent,
            ScreenshotRecordCount = entries.Count,
            ValidatedScreenshotCount = validatedPages.Count,
            MissingScreenshotCount = missing + missingPages.Count(surface => !entries.Any(entry => entry.PageKey == surface.SurfaceId)),
            HashMismatchCount = mismatched,
            MetadataIssueCount = metadata,
            RedactionIssueCount = redaction,
            AllScreenshotsPresent = missing == 0 && entries.Count > 0,
            AllHashesMatch = mismatched == 0 && missing == 0 && entries.Count > 0,
            AllRequiredMetadataPresent = metadata == 0 && entries.Count > 0,
            RedactionPassed = redaction == 0,
            RealScreenshotImportAccepted = accepted,
            ThumbnailPublishingAllowed = accepted && entries.All(entry => entry.ThumbnailPublishingAllowed),
            Screenshots = entries,
            Issues = issues
        };
        // The summary is stored before the audit append, so a failed append leaves a stored
        // summary with no audit entry.
        await summaryStore.WriteAsync(pathProvider.GetFilePath(SummaryFileName), summary, cancellationToken).ConfigureAwait(false);
        await auditLog.AppendAsync(
            AuditEvent.Create(
                AuditEventType.PreviewRealDesktopFeatureReviewEvidenceReviewed,
                "GaldeVo Connect Real Screenshot Import",
                generatedUtc,
                scopeSummary: accepted ? "Real screenshot evidence accepted from the app-local import folder." : $"Real screenshot import not accepted: {issues.Count} issue(s).",
                details: new Dictionary<string, string> { ["validatedScreenshotCount"] = validatedPages.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) }),
            cancellationToken).ConfigureAwait(false);
        return summary;
    }

    /// <summary>
    /// Before the first import this is an empty summary for the current folder and requirements.
    /// </summary>
    public async Task<RealScreenshotEvidenceImportSummary> GetLastImportSummaryAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default)
    {
        var path = pathProvider.GetFilePath(SummaryFileName);
        // A stored summary is returned as written. Its requirement count and folder are not
        // refreshed, and generatedUtc is ignored for it.
        return fileSystem.FileExists(path)
            ? await summaryStore.ReadAsync(path, cancellationToken).ConfigureAwait(false)
            : EmptySummary(generatedUtc);
    }

    private RealScreenshotEvidenceImportSummary EmptySummary(DateTimeOffset generatedUtc)
    {
        var directory = GetAppLocalImportDirectory();
        // IndexFileName comes from the summary type's own default, so the index path is built in a
        // second step after the instance exists.
        var summary = new RealScreenshotEvidenceImportSummary { GeneratedUtc = generatedUtc, ImportDirectory = directory };
        return summary with
        {
            IndexFilePath = Path.Combine(directory, summary.IndexFileName),
            RequiredScreenshotCount = RealDesktopFeatureReviewService.RequiredSurfaces().Count
        };
    }

    private static RealScreenshotEvidenceImportIssue Issue(string id, string field, string message, string action) =>
        new() { IssueId = id, Field = field, Message = message, RecommendedAction = action };
}
