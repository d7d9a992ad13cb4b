/*
 * Runs a self-check in which the running app launches a second copy of its own executable and the
 * two exchange JSON files under the app-data root. RunAsync starts the child with a feedback-id
 * argument and polls for the child's receipt. The child is recognised by IsSelfDogfoodChildStartup
 * and calls RecordChildStartupFeedbackAsync, which writes that receipt and then waits for the
 * parent's display file. RecordParentDisplayFeedbackAsync writes the display file and polls until
 * the child rewrites its receipt as confirmed. ExportReportAsync saves the result as a JSON report
 * and, when redacted preview images exist, a per-run review folder plus a shared catalog. Earlier
 * reports feed the scores, trend, verdict history and fix list of each new receipt.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.Json;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.App.Services;

/// <summary>
/// Holds no state of its own besides the path provider; parent and child share everything through
/// files named by the feedback id. In the parent the calls run in order: RunAsync, then
/// RecordParentDisplayFeedbackAsync with its result, then ExportReportAsync.
/// RecordChildStartupFeedbackAsync runs only in the child process.
/// </summary>
public sealed class SelfDogfoodFeedbackService : ISelfDogfoodFeedbackService
{
    /// <summary>
    /// Marks the command-line argument that carries the feedback id to the child. ReadArgumentValue
    /// matches this prefix case-insensitively and takes everything after it, so the trailing '='
    /// must stay in the prefix for the id to come out without it.
    /// </summary>
    private const string FeedbackIdPrefix = "--galdevo-self-dogfood-child=";
    /// <summary>
    /// Marks the argument that carries the parent's process id. The child parses it with invariant
    /// culture and ignores the parse result, so a missing or malformed value leaves the parent id
    /// as 0 in the receipt.
    /// </summary>
    private const string ParentProcessIdPrefix = "--galdevo-self-dogfood-parent-pid=";
    /// <summary>
    /// Upper bound for WaitForChildFeedbackAsync. With the 250 ms poll delay this allows about 40
    /// checks of the receipt file before the parent gives up. Each check also asks whether the
    /// child has exited.
    /// </summary>
    private const int ChildFeedbackWaitMilliseconds = 10000;
    /// <summary>
    /// Bound shared by both handshake waits: the child waiting for the parent-display file, and the
    /// parent waiting for the confirmed receipt. The child's wait starts as soon as it writes its
    /// first receipt. The parent therefore has to write its display file within this window,
    /// counted from that moment, or the child keeps its unconfirmed receipt.
    /// </summary>
    private const int ParentDisplayHandshakeWaitMilliseconds = 8000;
    /// <summary>
    /// Used for every serialization and for reading receipts back. The camel-case policy decides
    /// the JSON keys, such as feedbackId, specificFixes and plainLanguageScores. The report-reading
    /// methods below look those keys up by those exact names.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };
    /// <summary>
    /// Source of the app-data root. Every path this class reads, writes or accepts as an image is
    /// built under or checked against this root.
    /// </summary>
    private readonly IAppDataPathProvider pathProvider;

    public SelfDogfoodFeedbackService(IAppDataPathProvider pathProvider)
    {
        this.pathProvider = pathProvider;
    }

    /// <summary>
    /// True only when an argument starts with the feedback-id prefix and has non-blank text after
    /// it. A bare "--...-child=" with nothing after the '=' counts as a normal startup.
    /// </summary>
    public bool IsSelfDogfoodChildStartup(IReadOnlyList<string> args)
    {
        return !string.IsNullOrWhiteSpace(ReadArgumentValue(args, FeedbackIdPrefix));
    }

    /// <summary>
    /// Every expected failure comes back as a Blocked result rather than an exception: a non-UTC
    /// time, a missing executable, a launch or file error, or no receipt in time. Cancellation is
    /// the exception, because OperationCanceledException is outside the catch filter and
    /// propagates. Disposing the Process object at the end of the try releases only the handle; the
    /// child keeps running. This lets it finish the display handshake that
    /// RecordParentDisplayFeedbackAsync drives next.
    /// </summary>
    public async Task<SelfDogfoodFeedback> RunAsync(DateTimeOffset generatedUtc, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A non-zero offset is rejected even when it names the same instant; for example, +02:00
        // is blocked. The result carries an empty feedback id and path, which makes
        // RecordParentDisplayFeedbackAsync return it unchanged.
        if (generatedUtc.Offset != TimeSpan.Zero)
        {
            return SelfDogfoodFeedback.Blocked(
                generatedUtc,
                feedbackId: string.Empty,
                parentProcessId: Environment.ProcessId,
                processPath: GetCurrentProcessPath(),
                childFeedbackPath: string.Empty,
                finding: "Self-dogfood feedback requires a UTC timestamp.");
        }

        // The id is built from the UTC time down to milliseconds plus this process id. It is also
        // the file name stem for the receipt, the display file, the report and the image folder.
        var feedbackId = CreateFeedbackId(generatedUtc);
        var processPath = GetCurrentProcessPath();
        // The path is computed before the executable check so that even the Blocked result names
        // where the receipt would have been. That result still has a non-blank id and path, so a
        // later RecordParentDisplayFeedbackAsync will write a display file and wait out its full
        // window.
        var feedbackPath = GetChildFeedbackPath(feedbackId);
        if (string.IsNullOrWhiteSpace(processPath) || !File.Exists(processPath))
        {
            return SelfDogfoodFeedback.Blocked(
                generatedUtc,
                feedbackId,
                Environment.ProcessId,
                processPath,
                feedbackPath,
                "Self-dogfood launch blocked because the current executable path was unavailable.");
        }

        // GetDirectoryName cannot be null here because the path was combined from the root and
        // three further segments.
        Directory.CreateDirectory(Path.GetDirectoryName(feedbackPath)!);
        // Any earlier receipt with the same id is removed before launch. Otherwise the polling
        // loop could read it immediately and report a run whose child never started.
        if (File.Exists(feedbackPath))
        {
            File.Delete(feedbackPath);
        }

        try
        {
            // StartChildProcess throws InvalidOperationException when Start returns false. A
            // Win32Exception from a failed launch also lands in the catch below.
            using var child = StartChildProcess(processPath, feedbackId);
            // Returns the first receipt that parses, confirmed or not. It returns null when the
            // child exits first or the deadline passes.
            var childFeedback = await WaitForChildFeedbackAsync(feedbackPath, child, cancellationToken).ConfigureAwait(false);
            if (childFeedback is null)
            {
                // HasExited is read after the wait, so it picks which of the two reasons is
                // reported. A child that exits just after the deadline is reported as having
                // exited.
                return SelfDogfoodFeedback.Blocked(
                    generatedUtc,
                    feedbackId,
                    Environment.ProcessId,
                    processPath,
                    feedbackPath,
                    child.HasExited
                        ? "Self-dogfood child exited before writing startup feedback."
                        : "Self-dogfood child did not write startup feedback before the wait limit.");
            }

            // child.Id is still readable because the Process object has not been disposed yet.
            // CreateFeedbackFromChild compares it with the id the child wrote into its receipt.
            return CreateFeedbackFromChild(generatedUtc, processPath, feedbackPath, child.Id, childFeedback);
        }
        catch (Exception exception) when (exception is InvalidOperationException or IOException or UnauthorizedAccessException or Win32Exception)
        {
            return SelfDogfoodFeedback.Blocked(
                generatedUtc,
                feedbackId,
                Environment.ProcessId,
                processPath,
                feedbackPath,
                $"Self-dogfood launch blocked: {exception.GetType().Name}.");
        }
    }

    /// <summary>
    /// Writes what the parent showed (status, summary, next action) to the display file the child
    /// is waiting for. It then polls the child's receipt until the child rewrites it as confirmed.
    /// On success the whole result is rebuilt from the confirmed receipt. On timeout the original
    /// result gains the display path and two explanatory entries.
    /// </summary>
    public async Task<SelfDogfoodFeedback> RecordParentDisplayFeedbackAsync(
        SelfDogfoodFeedback feedback,
        string status,
        string summary,
        string nextAction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Returns the input unchanged when it has no id or no receipt path, as with the non-UTC
        // Blocked result from RunAsync. No file is written and nothing is awaited in that case.
        if (string.IsNullOrWhiteSpace(feedback.FeedbackId) || string.IsNullOrWhiteSpace(feedback.ChildFeedbackPath))
        {
            return feedback;
        }

        var parentDisplayPath = GetParentDisplayFeedbackPath(feedback.FeedbackId);
        // GeneratedUtc here is the moment of writing, not the run timestamp carried in the
        // feedback. ChildProcessId is copied from the earlier result so the child can see which
        // process the parent believed it launched.
        var parentDisplayFeedback = new ParentDisplayFeedback
        {
            FeedbackId = feedback.FeedbackId,
            GeneratedUtc = DateTimeOffset.UtcNow.ToString("O", CultureInfo.InvariantCulture),
            ParentProcessId = Environment.ProcessId,
            ChildProcessId = feedback.ChildProcessId,
            Status = status,
            Summary = summary,
            NextAction = nextAction,
        };
        Directory.CreateDirectory(Path.GetDirectoryName(parentDisplayPath)!);
        var json = JsonSerializer.Serialize(parentDisplayFeedback, JsonOptions) + Environment.NewLine;
        // The write goes through a temporary file and a replace, so the child's poll never parses
        // half-written JSON. A partial read would only count as a failed poll anyway, since
        // TryReadJsonFileAsync swallows JsonException.
        await WriteTextAtomicallyAsync(parentDisplayPath, json, cancellationToken).ConfigureAwait(false);

        // Polls the receipt path, not the display file. The child's first, unconfirmed receipt is
        // already there, so only a receipt with ParentDisplayConfirmed set ends the wait early.
        var confirmed = await WaitForParentDisplayConfirmationAsync(feedback.ChildFeedbackPath, cancellationToken).ConfigureAwait(false);
        if (confirmed is null)
        {
            // The timeout result keeps every original field. Concat with a one-item collection
            // builds new arrays, so the lists of the caller's record are not changed.
            return feedback with
            {
                ParentDisplayFeedbackPath = parentDisplayPath,
                Findings = feedback.Findings
                    .Concat(["Parent display state was written, but the child did not confirm it before the wait limit."])
                    .ToArray(),
                ConfusingOrNeedsFix = feedback.ConfusingOrNeedsFix
                    .Concat(["The parent-display handshake timed out before child confirmation."])
                    .ToArray(),
            };
        }

        // Only GeneratedUtc, ProcessPath, the receipt path and the child id are kept from the
        // first result. Scores, verdict, fixes and findings all come from the child's second
        // payload, which was computed with confirmation set.
        return CreateFeedbackFromChild(
            feedback.GeneratedUtc,
            feedback.ProcessPath,
            feedback.ChildFeedbackPath,
            feedback.ChildProcessId,
            confirmed);
    }

    /// <summary>
    /// Always writes the main report and returns its path. Images are copied first because the
    /// report lists them. When at least one image was copied, five files go into a per-run folder,
    /// and then the shared catalog is refreshed last. The main report is already on disk by then,
    /// so catalog discovery can see it.
    /// </summary>
    public async Task<string> ExportReportAsync(
        SelfDogfoodFeedback feedback,
        string status,
        string summary,
        string nextAction,
        string desktopPreviewPath,
        string operatorFixDisposition,
        string operatorImageReviewVerdict,
        string operatorHumanReviewFeedback,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A result with no id, such as the non-UTC Blocked one, gets a fresh id from generatedUtc
        // and this process. The report, the image folder and the catalog entry then still have a
        // name.
        var feedbackId = string.IsNullOrWhiteSpace(feedback.FeedbackId)
            ? CreateFeedbackId(generatedUtc)
            : feedback.FeedbackId;
        var reportsDirectory = GetReportsDirectory();
        Directory.CreateDirectory(reportsDirectory);
        // The name fits the "self-dogfood-report-*.json" pattern that later runs enumerate. It
        // also contains the id, which is how a run leaves its own report out of those searches.
        var reportPath = Path.Combine(reportsDirectory, $"self-dogfood-report-{feedbackId}.json");
        var imageReviewArtifacts = CopyImageReviewArtifacts(feedbackId, desktopPreviewPath);
        var imageEvaluationState = BuildImageReviewEvaluationState(imageReviewArtifacts);
        var imageEvaluationSummary = BuildImageReviewEvaluationSummary(imageReviewArtifacts);
        // Every bundle path stays empty when no image was copied. The report then has a blank
        // imageReviewFolder, and DiscoverImageReviewCatalogEntries skips it on later exports.
        var imageReviewFolder = imageReviewArtifacts.Count == 0 ? string.Empty : GetImageReviewDirectory(feedbackId);
        var reviewReportCopyPath = imageReviewArtifacts.Count == 0
            ? string.Empty
            : Path.Combine(imageReviewFolder, "self-dogfood-report.json");
        var imageEvaluationNotePath = imageReviewArtifacts.Count == 0
            ? string.Empty
            : Path.Combine(imageReviewFolder, "image-evaluation.md");
        var imageGalleryPath = imageReviewArtifacts.Count == 0
            ? string.Empty
            : Path.Combine(imageReviewFolder, "image-gallery.md");
        var reviewBundleIndexPath = imageReviewArtifacts.Count == 0
            ? string.Empty
            : Path.Combine(imageReviewFolder, "review-bundle-index.md");
        var releaseReviewSummaryPath = imageReviewArtifacts.Count == 0
            ? string.Empty
            : Path.Combine(imageReviewFolder, "release-review-summary.md");
        // The two catalog files sit in the shared ImageReview root, not in the per-run folder. A
        // single catalog therefore spans all runs.
        var imageReviewCatalogPath = imageReviewArtifacts.Count == 0
            ? string.Empty
            : Path.Combine(GetImageReviewRootDirectory(), "review-catalog.md");
        var imageReviewCatalogJsonPath = imageReviewArtifacts.Count == 0
            ? string.Empty
            : Path.Combine(GetImageReviewRootDirectory(), "review-catalog.json");
        // The anonymous type is serialized with camel case, so these property names become the
        // keys later runs read back. Those keys include feedbackId, operatorFixDisposition,
        // operatorImageReviewVerdict, operatorHumanReviewFeedback, reviewBundleIndexPath,
        // releaseReviewSummaryPath, plainLanguageScores, specificFixes, overallVerdict and
        // imageReviewFolder. Renaming any of them changes what the child-side readers and the
        // catalog discovery find.
        var exportedReport = new
        {
            Schema = "galdevo.connect.self-dogfood.report.v1",
            ExportedUtc = generatedUtc.ToString("O", CultureInfo.InvariantCulture),
            FeedbackId = feedbackId,
            Status = status,
            Summary = summary,
            NextAction = nextAction,
            ParentDisplayConfirmed = feedback.ParentDisplayConfirmed,
            ParentProcessId = feedback.ParentProcessId,
            ChildProcessId = feedback.ChildProcessId,
            ChildFeedbackPath = feedback.ChildFeedbackPath,
            ParentDisplayFeedbackPath = feedback.ParentDisplayFeedbackPath,
            OperatorFixDisposition = string.IsNullOrWhiteSpace(operatorFixDisposition)
                ? "No operator decision recorded."
                : operatorFixDisposition.Trim(),
            OperatorImageReviewVerdict = string.IsNullOrWhiteSpace(operatorImageReviewVerdict)
                ? "No human image review verdict recorded."
                : operatorImageReviewVerdict.Trim(),
            OperatorHumanReviewFeedback = string.IsNullOrWhiteSpace(operatorHumanReviewFeedback)
                ? "No human review feedback recorded."
                : operatorHumanReviewFeedback.Trim(),
            DesktopPreviewPath = string.IsNullOrWhiteSpace(desktopPreviewPath) || desktopPreviewPath.StartsWith("No ", StringComparison.OrdinalIgnoreCase)
                ? string.Empty
                : desktopPreviewPath,
            ReviewReportCopyPath = reviewReportCopyPath,
            ImageReviewFolder = imageReviewFolder,
            ImageEvaluationNotePath = imageEvaluationNotePath,
            ImageGalleryPath = imageGalleryPath,
            ReviewBundleIndexPath = reviewBundleIndexPath,
            ReleaseReviewSummaryPath = releaseReviewSummaryPath,
            ImageReviewCatalogPath = imageReviewCatalogPath,
            ImageReviewCatalogJsonPath = imageReviewCatalogJsonPath,
            ImageReviewArtifacts = imageReviewArtifacts,
            ImageReviewEvaluation = new
            {
                State = imageEvaluationState,
                Summary = imageEvaluationSummary,
                DisplaySafeBoundary = "Only app-local redacted desktop observation preview images are copied; raw screenshots, prompts, generated text, window titles, and process paths are not included by this export.",
                NextAction = "Review the copied images beside the score, verdict, specific fixes, and report findings.",
            },
            ClearerAndEasier = feedback.ClearerAndEasier,
            GoodToExpand = feedback.GoodToExpand,
            ConfusingOrNeedsFix = feedback.ConfusingOrNeedsFix,
            PlainLanguageScores = feedback.PlainLanguageScores,
            ScoreTrend = feedback.ScoreTrend,
            OverallVerdict = feedback.OverallVerdict,
            VerdictHistory = feedback.VerdictHistory,
            SpecificFixes = feedback.SpecificFixes,
            SpecificFixCompletion = feedback.SpecificFixCompletion,
            Recommendations = feedback.Recommendations,
            Findings = feedback.Findings,
            RawDataBoundary = new
            {
                ProviderApisUsed = false,
                NetworkDispatchUsed = false,
                TelemetrySent = false,
                ShellTextQueried = false,
                PromptTextExported = false,
                GeneratedTextExported = false,
                RawWindowTitlesExported = false,
                RedactedImagesCopied = imageReviewArtifacts.Count > 0,
                RawProcessPathsExported = false,
            },
        };

        // The same serialized text is written both here and to the portable copy in the review
        // folder, so the two files are identical.
        var json = JsonSerializer.Serialize(exportedReport, JsonOptions) + Environment.NewLine;
        // A plain overwrite, not the temporary-file replace used for the handshake files.
        // Exporting twice with the same id replaces the earlier report.
        await File.WriteAllTextAsync(reportPath, json, cancellationToken).ConfigureAwait(false);
        // All four Markdown texts are built before any of the bundle files is written.
        if (imageReviewArtifacts.Count > 0)
        {
            var imageEvaluationNote = BuildImageEvaluationNote(
                feedbackId,
                imageReviewArtifacts);
            var imageGallery = BuildImageGallery(
                feedbackId,
                imageReviewArtifacts,
                imageEvaluationState,
                imageEvaluationSummary);
            var reviewBundleIndex = BuildReviewBundleIndex(
                feedback,
                reportPath,
                reviewReportCopyPath,
                imageReviewFolder,
                imageEvaluationNotePath,
                imageGalleryPath,
                releaseReviewSummaryPath,
                imageReviewCatalogPath,
                imageReviewCatalogJsonPath,
                imageEvaluationState,
                imageEvaluationSummary,
                imageReviewArtifacts,
                status,
                summary,
                nextAction,
                operatorFixDisposition,
                operatorImageReviewVerdict,
                operatorHumanReviewFeedback);
            var releaseReviewSummary = BuildReleaseReviewSummary(
                feedback,
                reportPath,
                reviewReportCopyPath,
                reviewBundleIndexPath,
                imageReviewFolder,
                imageEvaluationNotePath,
                imageGalleryPath,
                imageEvaluationState,
                imageEvaluationSummary,
                operatorHumanReviewFeedback);
            // Every target path here is non-empty because this block runs only when images were
            // copied. The folder already exists because CopyImageReviewArtifacts created it.
            await File.WriteAllTextAsync(reviewReportCopyPath, json, cancellationToken).ConfigureAwait(false);
            await File.WriteAllTextAsync(imageEvaluationNotePath, imageEvaluationNote, cancellationToken).ConfigureAwait(false);
            await File.WriteAllTextAsync(imageGalleryPath, imageGallery, cancellationToken).ConfigureAwait(false);
            await File.WriteAllTextAsync(reviewBundleIndexPath, reviewBundleIndex, cancellationToken).ConfigureAwait(false);
            await File.WriteAllTextAsync(releaseReviewSummaryPath, releaseReviewSummary, cancellationToken).ConfigureAwait(false);
            // Runs after the main report and bundle files exist, so the catalog rebuilt from
            // discovered reports includes this run.
            await WriteImageReviewCatalogAsync(
                feedbackId,
                reportPath,
                imageReviewFolder,
                reviewBundleIndexPath,
                imageEvaluationNotePath,
                releaseReviewSummaryPath,
                imageReviewCatalogPath,
                imageReviewCatalogJsonPath,
                imageEvaluationState,
                imageEvaluationSummary,
                feedback.OverallVerdict,
                nextAction,
                imageReviewArtifacts.Count,
                imageGalleryPath,
                generatedUtc,
                cancellationToken).ConfigureAwait(false);
        }

        return reportPath;
    }

    /// <summary>
    /// Runs in the child. It returns at once without a feedback-id argument. Otherwise it writes an
    /// unconfirmed receipt and waits up to the handshake limit for the parent's display file. If
    /// that file appears, it rewrites the receipt as confirmed; if not, the first receipt stays as
    /// it is.
    /// </summary>
    public async Task RecordChildStartupFeedbackAsync(
        IReadOnlyList<string> args,
        string windowTitle,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var feedbackId = ReadArgumentValue(args, FeedbackIdPrefix);
        if (string.IsNullOrWhiteSpace(feedbackId))
        {
            return;
        }

        int.TryParse(ReadArgumentValue(args, ParentProcessIdPrefix), NumberStyles.Integer, CultureInfo.InvariantCulture, out var parentProcessId);
        // Building the payload reads several previous reports from disk, so the first receipt
        // already carries history-based scores, trend and fix tracking.
        var payload = CreateChildFeedbackPayload(feedbackId, parentProcessId, windowTitle);
        var feedbackPath = GetChildFeedbackPath(feedbackId);
        Directory.CreateDirectory(Path.GetDirectoryName(feedbackPath)!);
        await WriteChildFeedbackAsync(feedbackPath, payload, cancellationToken).ConfigureAwait(false);

        // The parent learns of the confirmation only through the second receipt write.
        // WaitForParentDisplayConfirmationAsync looks for ParentDisplayConfirmed in that file.
        var parentDisplay = await WaitForParentDisplayFeedbackAsync(feedbackId, cancellationToken).ConfigureAwait(false);
        if (parentDisplay is not null)
        {
            // The payload is rebuilt from scratch rather than patched. Scores, verdict,
            // recommendations and fixes are all recomputed with confirmation true, and the
            // previous-report lookups run a second time.
            var updatedPayload = CreateChildFeedbackPayload(feedbackId, parentProcessId, windowTitle, parentDisplay);
            await WriteChildFeedbackAsync(feedbackPath, updatedPayload, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// UseShellExecute must be false for ArgumentList to be used. Each list entry is passed as its
    /// own argument, so the id needs no quoting. The caller owns the returned Process and disposes
    /// it; on a false Start it is disposed here before throwing.
    /// </summary>
    private static Process StartChildProcess(string processPath, string feedbackId)
    {
        var process = new Process();
        process.StartInfo.FileName = processPath;
        process.StartInfo.WorkingDirectory = AppContext.BaseDirectory;
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.ArgumentList.Add(FeedbackIdPrefix + feedbackId);
        process.StartInfo.ArgumentList.Add(
            ParentProcessIdPrefix + Environment.ProcessId.ToString(CultureInfo.InvariantCulture));
        if (!process.Start())
        {
            process.Dispose();
            throw new InvalidOperationException("Self-dogfood child process did not start.");
        }

        return process;
    }

    /// <summary>
    /// IsAccepted needs a non-empty id and a child-reported process id equal to the id of the
    /// process the parent launched. A receipt written by any other process under the same id is
    /// read but not accepted. The summary counts come from the receipt; for example, a confirmed
    /// receipt gives 5 check(s) and 3 recommended next step(s).
    /// </summary>
    private SelfDogfoodFeedback CreateFeedbackFromChild(
        DateTimeOffset generatedUtc,
        string processPath,
        string feedbackPath,
        int childProcessId,
        SelfDogfoodChildFeedback childFeedback)
    {
        return new SelfDogfoodFeedback
        {
            IsAccepted = childFeedback.FeedbackId.Length > 0 && childFeedback.ChildProcessId == childProcessId,
            FeedbackId = childFeedback.FeedbackId,
            GeneratedUtc = generatedUtc,
            ParentProcessId = Environment.ProcessId,
            ChildProcessId = childProcessId,
            ProcessPath = processPath,
            ChildFeedbackPath = feedbackPath,
            ChildWindowTitle = childFeedback.WindowTitle,
            ChildProcessPath = childFeedback.ProcessPath,
            ParentDisplayConfirmed = childFeedback.ParentDisplayConfirmed,
            ParentDisplayFeedbackPath = childFeedback.ParentDisplayFeedbackPath,
            ParentDisplayedStatus = childFeedback.ParentDisplayedStatus,
            Summary =
                $"GaldeVo Connect launched a second instance of itself and received a self-review with {childFeedback.Checks.Count.ToString(CultureInfo.InvariantCulture)} check(s), {childFeedback.Recommendations.Count.ToString(CultureInfo.InvariantCulture)} recommended next step(s), and parent-display confirmation {(childFeedback.ParentDisplayConfirmed ? "accepted." : "not yet confirmed.")}",
            NextAction = childFeedback.NextAction,
            Findings = BuildParentFindings(childFeedback),
            Recommendations = childFeedback.Recommendations,
            ClearerAndEasier = childFeedback.ClearerAndEasier,
            GoodToExpand = childFeedback.GoodToExpand,
            ConfusingOrNeedsFix = childFeedback.ConfusingOrNeedsFix,
            PlainLanguageScores = childFeedback.PlainLanguageScores,
            ScoreTrend = childFeedback.ScoreTrend,
            OverallVerdict = childFeedback.OverallVerdict,
            VerdictHistory = childFeedback.VerdictHistory,
            SpecificFixes = childFeedback.SpecificFixes,
            SpecificFixCompletion = childFeedback.SpecificFixCompletion,
        };
    }

    /// <summary>
    /// The derived values depend on one another in a fixed order. Scores come from confirmation and
    /// the previous disposition, the trend from the scores, the verdict from both, and the history
    /// from the verdict. The specific-fix list comes from the previous values, and its completion
    /// from that list. Each previous value is looked up on its own, so different values can come
    /// from different older reports.
    /// </summary>
    private SelfDogfoodChildFeedback CreateChildFeedbackPayload(
        string feedbackId,
        int parentProcessId,
        string windowTitle,
        ParentDisplayFeedback? parentDisplay = null)
    {
        // Confirmation means only that a display record was read; its contents are not compared
        // with anything.
        var parentDisplayConfirmed = parentDisplay is not null;
        var previousOperatorFixDisposition = ReadLatestPreviousOperatorFixDisposition(feedbackId);
        var previousOperatorImageReviewVerdict = ReadLatestPreviousOperatorImageReviewVerdict(feedbackId);
        // A default of empty string means any non-blank path in an older report counts as
        // meaningful.
        var previousReviewBundleIndexPath = ReadLatestMeaningfulPreviousReportValue(
            feedbackId,
            "reviewBundleIndexPath",
            string.Empty,
            "Previous review bundle index unavailable: ");
        var previousHumanReviewFeedback = ReadLatestMeaningfulPreviousReportValue(
            feedbackId,
            "operatorHumanReviewFeedback",
            "No human review feedback recorded.",
            "Previous human review feedback unavailable: ");
        var previousReleaseReviewSummaryPath = ReadLatestMeaningfulPreviousReportValue(
            feedbackId,
            "releaseReviewSummaryPath",
            string.Empty,
            "Previous release review summary unavailable: ");
        var plainLanguageScores = BuildPlainLanguageScores(
            parentDisplayConfirmed,
            previousOperatorFixDisposition);
        var scoreTrend = BuildScoreTrend(feedbackId, plainLanguageScores);
        var overallVerdict = BuildOverallVerdict(parentDisplayConfirmed, plainLanguageScores, scoreTrend);
        var verdictHistory = BuildVerdictHistory(feedbackId, overallVerdict);
        var specificFixes = BuildSpecificFixes(
            parentDisplayConfirmed,
            previousOperatorFixDisposition,
            previousHumanReviewFeedback,
            previousReleaseReviewSummaryPath);
        var specificFixCompletion = BuildSpecificFixCompletion(feedbackId, specificFixes);

        // GeneratedUtc is the child's own write time. The parent keeps its run timestamp
        // separately in CreateFeedbackFromChild.
        return new SelfDogfoodChildFeedback
        {
            FeedbackId = feedbackId,
            GeneratedUtc = DateTimeOffset.UtcNow.ToString("O", CultureInfo.InvariantCulture),
            ParentProcessId = parentProcessId,
            ChildProcessId = Environment.ProcessId,
            ProcessPath = GetCurrentProcessPath(),
            AppBaseDirectory = AppContext.BaseDirectory,
            WindowTitle = windowTitle,
            OpenedSelfDogfoodRoute = true,
            ParentDisplayConfirmed = parentDisplayConfirmed,
            ParentDisplayFeedbackPath = parentDisplayConfirmed ? GetParentDisplayFeedbackPath(feedbackId) : string.Empty,
            ParentDisplayedStatus = parentDisplay?.Status ?? string.Empty,
            ParentDisplayedSummary = parentDisplay?.Summary ?? string.Empty,
            ParentDisplayedNextAction = parentDisplay?.NextAction ?? string.Empty,
            PreviousOperatorFixDisposition = previousOperatorFixDisposition,
            PreviousOperatorImageReviewVerdict = previousOperatorImageReviewVerdict,
            PreviousReviewBundleIndexPath = previousReviewBundleIndexPath,
            PreviousHumanReviewFeedback = previousHumanReviewFeedback,
            PreviousReleaseReviewSummaryPath = previousReleaseReviewSummaryPath,
            SelfAssessmentSummary = parentDisplayConfirmed
                ? "The child confirmed launch, app-local feedback writing, Action Queue routing, the parent-visible status/summary/next-action handshake, plain-language scoring, previous-report score comparison, the overall verdict, recent verdict history, specific fixes for the weakest score, and fix-completion tracking."
                : "The child confirmed launch, app-local feedback writing, and Action Queue routing. It is waiting for the parent-visible display handshake.",
            NextAction = BuildNextAction(
                parentDisplayConfirmed,
                previousOperatorFixDisposition,
                previousOperatorImageReviewVerdict,
                previousReviewBundleIndexPath,
                previousHumanReviewFeedback,
                previousReleaseReviewSummaryPath),
            Checks = BuildChecks(parentDisplayConfirmed),
            Findings = BuildChildFindings(parentDisplayConfirmed),
            Recommendations = BuildRecommendations(
                parentDisplayConfirmed,
                previousOperatorFixDisposition,
                previousOperatorImageReviewVerdict,
                previousReviewBundleIndexPath,
                previousHumanReviewFeedback,
                previousReleaseReviewSummaryPath),
            ClearerAndEasier = BuildClearerAndEasier(parentDisplayConfirmed),
            GoodToExpand = BuildGoodToExpand(),
            ConfusingOrNeedsFix = BuildConfusingOrNeedsFix(
                parentDisplayConfirmed,
                previousOperatorFixDisposition,
                previousOperatorImageReviewVerdict,
                previousReviewBundleIndexPath,
                previousHumanReviewFeedback,
                previousReleaseReviewSummaryPath),
            PlainLanguageScores = plainLanguageScores,
            ScoreTrend = scoreTrend,
            OverallVerdict = overallVerdict,
            VerdictHistory = verdictHistory,
            SpecificFixes = specificFixes,
            SpecificFixCompletion = specificFixCompletion,
        };
    }

    /// <summary>
    /// Always returns five checks. Only the last one, the parent-child inspection, changes with
    /// confirmation. Its State text is what BuildParentFindings prints in brackets.
    /// </summary>
    private static IReadOnlyList<SelfDogfoodCheck> BuildChecks(bool parentConfirmed)
    {
        return
        [
            new SelfDogfoodCheck(
                "child-startup",
                "passed",
                "The child GaldeVo Connect process started from the same executable as the parent.",
                "Keep this as the minimum smoke proof for self-dogfood."),
            new SelfDogfoodCheck(
                "feedback-receipt",
                "passed",
                "The child wrote an app-local JSON receipt that the parent can read back.",
                "Attach this receipt to release evidence when self-dogfood is required."),
            new SelfDogfoodCheck(
                "action-queue-route",
                "passed",
                "The child opened the Action Queue route so the self-dogfood area is visible to an operator.",
                "Add a route-level UI assertion from inside the app, not only from external automation."),
            new SelfDogfoodCheck(
                "operator-usefulness",
                "improved",
                "The parent panel separates recommendations, clearer/easier feedback, good-to-expand feedback, and confusing/fix feedback.",
                "Keep the bucketed feedback visible before advanced evidence details."),
            new SelfDogfoodCheck(
                "parent-child-inspection",
                parentConfirmed ? "passed" : "needs-work",
                parentConfirmed
                    ? "The child confirmed the parent wrote back the status, summary, and next action displayed after reading the receipt."
                    : "The child has not yet confirmed what the parent displayed after reading the receipt.",
                parentConfirmed
                    ? "Use the previous operator fix disposition to drive the next action."
                    : "Add a bounded parent/child handshake where the child reports what the parent displayed."),
        ];
    }

    /// <summary>
    /// Returns ten findings. Six of them switch wording on confirmation; the first three and the
    /// last are fixed.
    /// </summary>
    private static IReadOnlyList<string> BuildChildFindings(bool parentConfirmed)
    {
        return
        [
            "Self-dogfood child instance started.",
            "Self-dogfood child instance recorded app-local startup feedback.",
            "Action Queue route opened for operator inspection.",
            parentConfirmed
                ? "Parent display confirmed: the parent reported the visible status, summary, and next action."
                : "Gap found: the child has not yet verified parent UI text after the parent receives feedback.",
            parentConfirmed
                ? "Plain-language score produced for next-action clarity, evidence usefulness, and confusing details."
                : "Plain-language score is available, but parent-display confirmation is still pending.",
            parentConfirmed
                ? "Previous-report score comparison produced without exposing raw prompts, generated text, window titles, or process paths."
                : "Previous-report score comparison waits for a confirmed parent display state.",
            parentConfirmed
                ? "Recent verdict history produced from app-local self-dogfood reports."
                : "Verdict history waits for a confirmed parent display state.",
            parentConfirmed
                ? "Specific fix suggestions produced for the weakest current score."
                : "Specific fix suggestions wait for a confirmed parent display state.",
            parentConfirmed
                ? "Specific fix completion status produced from the previous self-dogfood report."
                : "Specific fix completion waits for a confirmed parent display state.",
            "Feedback is display-safe and does not include prompts, generated text, window titles, or process paths outside the current executable.",
        ];
    }

    /// <summary>
    /// Picks one next action by walking a prefix tree over the previous report's values,
    /// case-insensitively. For example, "done - ui updated" with verdict "Reviewable", a bundle
    /// path, feedback "Looks clear" and a release summary path reaches the Browse Models step. An
    /// error string from a failed report read, such as "Previous operator disposition unavailable:
    /// JsonException.", starts with none of these prefixes. It therefore falls to the last branch.
    /// </summary>
    private static string BuildNextAction(
        bool parentConfirmed,
        string previousOperatorFixDisposition,
        string previousOperatorImageReviewVerdict,
        string previousReviewBundleIndexPath,
        string previousHumanReviewFeedback,
        string previousReleaseReviewSummaryPath)
    {
        if (!parentConfirmed)
        {
            return "Next: add a parent-child UI handshake so the child can confirm what the parent displayed after reading the receipt.";
        }

        // "Done" unlocks the image-review branch. Inside it, a non-blank bundle path and then
        // "Looks clear" feedback move the action forward one step at a time.
        if (previousOperatorFixDisposition.StartsWith("Done", StringComparison.OrdinalIgnoreCase))
        {
            if (previousOperatorImageReviewVerdict.StartsWith("Reviewable", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrWhiteSpace(previousReviewBundleIndexPath))
                {
                    if (previousHumanReviewFeedback.StartsWith("Looks clear", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!string.IsNullOrWhiteSpace(previousReleaseReviewSummaryPath))
                        {
                            return "Next: dogfood Browse Models results and verify local-ready selection, download approval, and selected-model status stay clear without hosted inference confusion.";
                        }

                        return "Next: prepare a compact release-review summary from the self-dogfood bundle.";
                    }

                    return previousHumanReviewFeedback.StartsWith("Needs changes", StringComparison.OrdinalIgnoreCase)
                        ? "Next: turn the human review feedback into a tracked specific fix."
                        : "Next: record human review feedback from the bundle as new specific fixes.";
                }

                return "Next: add a reviewer-ready bundle index linking the report, images, evaluation note, and verdict history.";
            }

            return previousOperatorImageReviewVerdict.StartsWith("Needs work", StringComparison.OrdinalIgnoreCase)
                ? "Next: fix the human-reported image review issue before treating the visual evidence as ready."
                : "Next: use the saved image review folder and report to collect human review feedback.";
        }

        // Anything other than "Done" or "Carry forward" ends here, including the placeholder text
        // and an empty string.
        return previousOperatorFixDisposition.StartsWith("Carry forward", StringComparison.OrdinalIgnoreCase)
            ? "Next: apply or rework the carried-forward fixes so the confusing-details score can improve."
            : "Next: let the operator mark specific fixes as Done or Carry forward.";
    }

    /// <summary>
    /// The first entry follows the same tree as BuildNextAction without the "Next:" prefix, and the
    /// carried-forward wording differs slightly. A change to one tree needs the matching change in
    /// the other, or the next action and the first recommendation will disagree. Unconfirmed runs
    /// get four fixed entries; confirmed runs get three.
    /// </summary>
    private static IReadOnlyList<string> BuildRecommendations(
        bool parentConfirmed,
        string previousOperatorFixDisposition,
        string previousOperatorImageReviewVerdict,
        string previousReviewBundleIndexPath,
        string previousHumanReviewFeedback,
        string previousReleaseReviewSummaryPath)
    {
        if (!parentConfirmed)
        {
            return
            [
                "Add a parent/child feedback handshake so the child can report what the parent displayed after the receipt was read.",
                "Use the one-click self-dogfood export once the handshake confirms what the parent displayed.",
                "Keep the plain-language score visible so the operator can see what still needs improvement.",
                "Keep advanced diagnostics available without making them the first thing a nontechnical person sees.",
            ];
        }

        return
        [
            previousOperatorFixDisposition.StartsWith("Done", StringComparison.OrdinalIgnoreCase)
                ? previousOperatorImageReviewVerdict.StartsWith("Reviewable", StringComparison.OrdinalIgnoreCase)
                    ? string.IsNullOrWhiteSpace(previousReviewBundleIndexPath)
                        ? "Create a reviewer-ready bundle index for the report, image folder, evaluation note, and verdict history."
                        : previousHumanReviewFeedback.StartsWith("Looks clear", StringComparison.OrdinalIgnoreCase)
                            ? string.IsNullOrWhiteSpace(previousReleaseReviewSummaryPath)
                                ? "Prepare a compact release-review summary from the self-dogfood bundle."
                                : "Dogfood Browse Models results and verify local-ready selection, download approval, and selected-model status stay clear without hosted inference confusion."
                        : previousHumanReviewFeedback.StartsWith("Needs changes", StringComparison.OrdinalIgnoreCase)
                            ? "Turn the human review feedback into a tracked specific fix."
                            : "Record human review feedback from the bundle as new specific fixes."
                    : previousOperatorImageReviewVerdict.StartsWith("Needs work", StringComparison.OrdinalIgnoreCase)
                        ? "Fix the human-reported image review issue before treating the visual evidence as ready."
                        : "Use the saved image review folder and report to collect human review feedback."
                : previousOperatorFixDisposition.StartsWith("Carry forward", StringComparison.OrdinalIgnoreCase)
                    ? "Apply or rework the carried-forward fixes before the next score comparison."
                    : "Let the operator mark specific fixes as Done or Carry forward.",
            "Use the one-click self-dogfood export on every loop so feedback and fixes have one report.",
            "Keep advanced diagnostics available without making them the first thing a nontechnical person sees.",
        ];
    }

    /// <summary>
    /// Eight entries; only the second depends on confirmation.
    /// </summary>
    private static IReadOnlyList<string> BuildClearerAndEasier(bool parentConfirmed)
    {
        return
        [
            "The panel now uses a plainer title and shows recommendations before advanced evidence details.",
            parentConfirmed
                ? "The next action is visible and the child confirmed the parent wrote it back."
                : "The next action is visible, but the child has not confirmed the parent wrote it back yet.",
            "The plain-language score gives a quick scan of next-action clarity, evidence usefulness, and confusing details.",
            "The score trend compares the current score with the latest previous report.",
            "The overall verdict summarizes the score trend without requiring the operator to read every line.",
            "The verdict history shows whether recent self-checks are moving in the right direction.",
            "Specific fixes tell the operator what to improve for the weakest score.",
            "Specific fix completion shows whether previous fixes were completed, carried forward, or superseded.",
        ];
    }

    /// <summary>
    /// A fixed list of ten entries that ignores all inputs.
    /// </summary>
    private static IReadOnlyList<string> BuildGoodToExpand()
    {
        return
        [
            "The live activity stream makes the parent instance feel accountable while it works.",
            "The app-local child receipt is useful evidence because it can be inspected and rerun.",
            "The self-dogfood report export groups the feedback loop into one app-local artifact.",
            "The scorecard makes the feedback easier to compare without reading every advanced detail.",
            "The score trend makes regressions visible without exposing raw desktop details.",
            "The overall verdict makes the feedback loop scannable at a glance.",
            "The verdict history is useful release evidence because it shows repeated self-check outcomes.",
            "The specific-fixes list turns weak scores or pending review steps into concrete UI work.",
            "The fix-completion list keeps repeated feedback from feeling like a reset every run.",
            "The desktop visual preview helps explain what the agent is observing and should be reused in other automated checks.",
        ];
    }

    /// <summary>
    /// Unconfirmed runs get three fixed entries; confirmed runs get exactly one. This tree does not
    /// match BuildNextAction. An empty or "No operator" disposition is tested first. Under "Done"
    /// the image verdict is only tested for empty or "No human", so a "Needs work" verdict still
    /// goes on to the bundle check. Every other disposition, "Carry forward" included, gets the
    /// last message.
    /// </summary>
    private static IReadOnlyList<string> BuildConfusingOrNeedsFix(
        bool parentConfirmed,
        string previousOperatorFixDisposition,
        string previousOperatorImageReviewVerdict,
        string previousReviewBundleIndexPath,
        string previousHumanReviewFeedback,
        string previousReleaseReviewSummaryPath)
    {
        if (!parentConfirmed)
        {
            return
            [
                "Advanced process details are now separated, but the child has not verified that the parent kept them out of the first-read path.",
                "The child still cannot verify the exact parent UI text after the parent reads the receipt.",
                "The report export is less useful until the parent-display handshake is confirmed.",
            ];
        }

        return
        [
            string.IsNullOrWhiteSpace(previousOperatorFixDisposition) || previousOperatorFixDisposition.StartsWith("No operator", StringComparison.OrdinalIgnoreCase)
                ? "Specific fix completion is inferred from repeated reports; it is not operator-confirmed yet."
                : previousOperatorFixDisposition.StartsWith("Done", StringComparison.OrdinalIgnoreCase)
                    ? string.IsNullOrWhiteSpace(previousOperatorImageReviewVerdict) || previousOperatorImageReviewVerdict.StartsWith("No human", StringComparison.OrdinalIgnoreCase)
                        ? "The app saves image review artifacts, but it cannot ingest a human image-review verdict automatically yet."
                        : string.IsNullOrWhiteSpace(previousReviewBundleIndexPath)
                            ? "The image-review verdict is recorded; the bundle still needs a single reviewer-ready index."
                            : previousHumanReviewFeedback.StartsWith("Looks clear", StringComparison.OrdinalIgnoreCase)
                                ? string.IsNullOrWhiteSpace(previousReleaseReviewSummaryPath)
                                    ? "Human review feedback is recorded; the release-review summary is not compact yet."
                                    : "No current automated confusing item detected; inspect Browse Models results and download approval next."
                                : previousHumanReviewFeedback.StartsWith("Needs changes", StringComparison.OrdinalIgnoreCase)
                                    ? "Human review feedback found an issue that is not converted into a tracked fix yet."
                                    : "The review bundle index exists; human review feedback is not recorded as structured fixes yet."
                    : "The previous operator fix disposition is recorded; the confusing-details score still needs proof it improved.",
        ];
    }

    /// <summary>
    /// Each line has the form "Label: Rating - detail", which ParseScoreRating splits to compare
    /// runs. Changing a label breaks the match with older reports, and those lines show as new
    /// instead of improved or regressed. Only the confusing-details rating depends on the
    /// disposition: Good after "Done", Fair otherwise.
    /// </summary>
    private static IReadOnlyList<string> BuildPlainLanguageScores(
        bool parentConfirmed,
        string previousOperatorFixDisposition)
    {
        if (!parentConfirmed)
        {
            return
            [
                "Next-action clarity: Fair - the next step names the missing parent-child confirmation.",
                "Evidence usefulness: Fair - the child receipt exists, but the parent-visible confirmation is incomplete.",
                "Confusing details: Needs work - the operator cannot tell whether the parent displayed the child feedback correctly yet.",
            ];
        }

        return
        [
            "Next-action clarity: Good - the next step is short, visible, and names one concrete improvement.",
            "Evidence usefulness: Good - launch proof, parent-child confirmation, feedback buckets, report export, and display-safe boundaries are included.",
            previousOperatorFixDisposition.StartsWith("Done", StringComparison.OrdinalIgnoreCase)
                ? "Confusing details: Good - operator-done fixes added a plain explanation, kept advanced evidence collapsed, and exposed Done/Carry-forward controls."
                : "Confusing details: Fair - specific fix completion is tracked, but the operator cannot mark fixes Done or Carry forward yet.",
        ];
    }

    /// <summary>
    /// Returns one entry, or three when the previous disposition is not "Done". Tracing a confirmed
    /// run with "Done" shows the order. Feedback that is neither "Needs changes" nor "Looks clear"
    /// gives the review-loop entry. "Looks clear" gives the release-summary entry, or the
    /// next-experiment entry once a summary path exists. "Needs changes" gives the final entry.
    /// </summary>
    private static IReadOnlyList<string> BuildSpecificFixes(
        bool parentConfirmed,
        string previousOperatorFixDisposition,
        string previousHumanReviewFeedback,
        string previousReleaseReviewSummaryPath)
    {
        if (!parentConfirmed)
        {
            return ["Fix parent-child confirmation first; specific UI fixes are less reliable until the child confirms what the parent displayed."];
        }

        if (!previousOperatorFixDisposition.StartsWith("Done", StringComparison.OrdinalIgnoreCase))
        {
            return
            [
                "Fix confusing details: add a plain 'What this means' line near the Fair score that explains the advanced evidence is useful but should stay in Advanced details.",
                "Fix confusing details: keep process IDs, receipt paths, and raw evidence paths collapsed by default while leaving one clear Export Report button visible.",
                "Fix confusing details: add an operator control to mark each specific fix Done or Carry forward.",
            ];
        }

        // Blank feedback and the placeholder text also land here, because neither starts with
        // either recognised prefix.
        if (!previousHumanReviewFeedback.StartsWith("Needs changes", StringComparison.OrdinalIgnoreCase)
            && !previousHumanReviewFeedback.StartsWith("Looks clear", StringComparison.OrdinalIgnoreCase))
        {
            return ["Fix human review loop: review the saved image folder and report, then record any human-visible confusion as the next specific fix."];
        }

        if (!previousHumanReviewFeedback.StartsWith("Needs changes", StringComparison.OrdinalIgnoreCase))
        {
            return string.IsNullOrWhiteSpace(previousReleaseReviewSummaryPath)
                ? ["Prepare release review: summarize the accepted self-dogfood bundle in one compact review note."]
                : ["Next dogfood experiment: dogfood Browse Models results and verify local-ready selection, download approval, and selected-model status stay clear without hosted inference confusion."];
        }

        return ["Fix human review feedback: convert the reviewer-reported bundle issue into a concrete UI or evidence change."];
    }

    /// <summary>
    /// Compares the specific-fix list of the latest previous report with the current list, by whole
    /// text and ignoring case. A previous entry found again is "Carried forward"; anything else is
    /// "Completed or superseded", so rewording an entry counts as completing it. A missing report,
    /// a missing array or an empty array each give one explanatory line.
    /// </summary>
    private IReadOnlyList<string> BuildSpecificFixCompletion(
        string feedbackId,
        IReadOnlyList<string> currentSpecificFixes)
    {
        var latestReport = GetLatestPreviousReport(feedbackId);
        if (latestReport is null)
        {
            return ["Specific fix completion: no previous specific fixes found yet."];
        }

        try
        {
            using var document = JsonDocument.Parse(File.ReadAllText(latestReport.FullName));
            var root = document.RootElement;
            if (!root.TryGetProperty("specificFixes", out var previousFixes) ||
                previousFixes.ValueKind != JsonValueKind.Array)
            {
                return ["Specific fix completion: previous report did not include specific fixes."];
            }

            var previousFixList = previousFixes.EnumerateArray()
                .Where(element => element.ValueKind == JsonValueKind.String)
                .Select(element => element.GetString() ?? string.Empty)
                .Where(fix => !string.IsNullOrWhiteSpace(fix))
                .ToArray();
            if (previousFixList.Length == 0)
            {
                return ["Specific fix completion: previous report had no specific fixes."];
            }

            var currentFixes = new HashSet<string>(currentSpecificFixes, StringComparer.OrdinalIgnoreCase);
            var result = new List<string>();
            foreach (var fix in previousFixList)
            {
                // Keeps a repeated next-experiment entry from being reported as carried forward.
                // Each such previous entry adds one monitoring line, as long as the current list
                // also holds an entry of that kind.
                if (IsStableDogfoodExperiment(fix) &&
                    currentSpecificFixes.Any(IsStableDogfoodExperiment))
                {
                    result.Add("Monitoring: stable next experiment remains active; no regressed score carried forward.");
                    continue;
                }

                result.Add(currentFixes.Contains(fix)
                    ? $"Carried forward: {fix}"
                    : $"Completed or superseded: {fix}");
            }

            return result;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            return [$"Specific fix completion: previous report could not be read safely ({exception.GetType().Name})."];
        }
    }

    /// <summary>
    /// Case-insensitive prefix test for entries that describe a steady state rather than
    /// outstanding work.
    /// </summary>
    private static bool IsStableDogfoodExperiment(string fix)
    {
        return fix.StartsWith("No specific fix is pending", StringComparison.OrdinalIgnoreCase)
            || fix.StartsWith("Next dogfood experiment:", StringComparison.OrdinalIgnoreCase);
    }

    private string ReadLatestPreviousOperatorFixDisposition(string feedbackId)
    {
        return ReadLatestMeaningfulPreviousReportValue(
            feedbackId,
            "operatorFixDisposition",
            "No operator decision recorded.",
            "Previous operator disposition unavailable: ");
    }

    private string ReadLatestPreviousOperatorImageReviewVerdict(string feedbackId)
    {
        return ReadLatestMeaningfulPreviousReportValue(
            feedbackId,
            "operatorImageReviewVerdict",
            "No human image review verdict recorded.",
            "Previous image review verdict unavailable: ");
    }

    /// <summary>
    /// Scans reports newest first by last write time, leaving out any whose file name contains the
    /// current id. It skips reports that lack the property or hold a blank or default value, and
    /// returns the first other value. A read or parse failure returns the error prefix plus the
    /// exception type name at once, without looking at older reports. It returns empty when there
    /// is no directory or no match.
    /// </summary>
    private string ReadLatestMeaningfulPreviousReportValue(
        string feedbackId,
        string propertyName,
        string defaultValue,
        string errorPrefix)
    {
        var reportsDirectory = GetReportsDirectory();
        if (!Directory.Exists(reportsDirectory))
        {
            return string.Empty;
        }

        foreach (var file in Directory.EnumerateFiles(reportsDirectory, "self-dogfood-report-*.json")
            .Select(path => new FileInfo(path))
            .Where(file => !file.Name.Contains(feedbackId, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(file => file.LastWriteTimeUtc))
        {
            try
            {
                using var document = JsonDocument.Parse(File.ReadAllText(file.FullName));
                var root = document.RootElement;
                if (!root.TryGetProperty(propertyName, out var valueElement))
                {
                    continue;
                }

                // Matching against the default is case-insensitive, so "no operator decision
                // recorded." is skipped just like the exact placeholder.
                var value = valueElement.GetString() ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(value) &&
                    !string.Equals(value, defaultValue, StringComparison.OrdinalIgnoreCase))
                {
                    return value;
                }
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
            {
                return $"{errorPrefix}{exception.GetType().Name}.";
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Only the single newest previous report is used, even when it has no scores. This differs
    /// from ReadLatestMeaningfulPreviousReportValue, which keeps looking further back. The previous
    /// feedback id, or "previous report" when absent, names the source in the first trend line.
    /// </summary>
    private IReadOnlyList<string> BuildScoreTrend(string feedbackId, IReadOnlyList<string> currentScores)
    {
        var reportsDirectory = GetReportsDirectory();
        if (!Directory.Exists(reportsDirectory))
        {
            return ["Score trend: no previous self-dogfood report found yet."];
        }

        var latestPrevious = Directory.EnumerateFiles(reportsDirectory, "self-dogfood-report-*.json")
            .Select(path => new FileInfo(path))
            .Where(file => !file.Name.Contains(feedbackId, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(file => file.LastWriteTimeUtc)
            .FirstOrDefault();
        if (latestPrevious is null)
        {
            return ["Score trend: no previous self-dogfood report found yet."];
        }

        try
        {
            using var document = JsonDocument.Parse(File.ReadAllText(latestPrevious.FullName));
            var root = document.RootElement;
            var previousFeedbackId = root.TryGetProperty("feedbackId", out var previousIdElement)
                ? previousIdElement.GetString() ?? "previous report"
                : "previous report";
            if (!root.TryGetProperty("plainLanguageScores", out var previousScoresElement) ||
                previousScoresElement.ValueKind != JsonValueKind.Array)
            {
                return ["Score trend: previous report did not include comparable plain-language scores."];
            }

            var previousScores = previousScoresElement.EnumerateArray()
                .Where(element => element.ValueKind == JsonValueKind.String)
                .Select(element => element.GetString() ?? string.Empty)
                .Where(score => !string.IsNullOrWhiteSpace(score))
                .ToArray();

            return CompareScoreCards(previousFeedbackId, previousScores, currentScores);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            return [$"Score trend: previous report could not be read safely ({exception.GetType().Name})."];
        }
    }

    /// <summary>
    /// Starts with a source line, then adds one line per parseable current score: new, improved,
    /// regressed or stayed. For example, previous "Confusing details: Fair" against current
    /// "Confusing details: Good" gives ranks 2 then 3, so it improved. Previous labels with no
    /// current match produce nothing. If only the source line remains, which happens when no
    /// current score parses, the whole result becomes one message.
    /// </summary>
    private static IReadOnlyList<string> CompareScoreCards(
        string previousFeedbackId,
        IReadOnlyList<string> previousScores,
        IReadOnlyList<string> currentScores)
    {
        var previousRatings = ParseScoreRatings(previousScores);
        var comparisons = new List<string>
        {
            $"Score trend source: compared with {previousFeedbackId}.",
        };

        foreach (var currentScore in currentScores)
        {
            var currentRating = ParseScoreRating(currentScore);
            if (currentRating is null)
            {
                continue;
            }

            if (!previousRatings.TryGetValue(currentRating.Value.Label, out var previousRating))
            {
                comparisons.Add($"Score trend: {currentRating.Value.Label} is new at {currentRating.Value.Rating}.");
                continue;
            }

            var previousRank = GetScoreRank(previousRating);
            var currentRank = GetScoreRank(currentRating.Value.Rating);
            if (currentRank > previousRank)
            {
                comparisons.Add($"Score trend: {currentRating.Value.Label} improved from {previousRating} to {currentRating.Value.Rating}.");
            }
            else if (currentRank < previousRank)
            {
                comparisons.Add($"Score trend: {currentRating.Value.Label} regressed from {previousRating} to {currentRating.Value.Rating}.");
            }
            else
            {
                comparisons.Add($"Score trend: {currentRating.Value.Label} stayed {currentRating.Value.Rating}.");
            }
        }

        return comparisons.Count == 1
            ? ["Score trend: previous report did not include comparable score lines."]
            : comparisons;
    }

    /// <summary>
    /// Labels are matched ignoring case. A repeated label keeps the rating of its last occurrence.
    /// </summary>
    private static Dictionary<string, string> ParseScoreRatings(IReadOnlyList<string> scores)
    {
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var score in scores)
        {
            var parsed = ParseScoreRating(score);
            if (parsed is not null)
            {
                result[parsed.Value.Label] = parsed.Value.Rating;
            }
        }

        return result;
    }

    /// <summary>
    /// Splits at the first colon and at the first " - " after it. "Next-action clarity: Good - the
    /// next step..." gives label "Next-action clarity" and rating "Good". The hyphen inside the
    /// label does not split it, because the search needs spaces on both sides and starts after the
    /// colon. It returns null with no colon, a leading colon, or a blank label or rating.
    /// </summary>
    private static (string Label, string Rating)? ParseScoreRating(string score)
    {
        var separator = score.IndexOf(':', StringComparison.Ordinal);
        if (separator <= 0)
        {
            return null;
        }

        var detailsSeparator = score.IndexOf(" - ", separator + 1, StringComparison.Ordinal);
        var label = score[..separator].Trim();
        var rating = detailsSeparator > separator
            ? score[(separator + 1)..detailsSeparator].Trim()
            : score[(separator + 1)..].Trim();
        return string.IsNullOrWhiteSpace(label) || string.IsNullOrWhiteSpace(rating)
            ? null
            : (label, rating);
    }

    /// <summary>
    /// Unknown ratings rank the same as Fair. A change from "Excellent" to "Fair" therefore reads
    /// as stayed rather than regressed.
    /// </summary>
    private static int GetScoreRank(string rating)
    {
        return rating.Trim().ToLowerInvariant() switch
        {
            "blocked" => 0,
            "needs work" => 1,
            "fair" => 2,
            "good" => 3,
            _ => 2,
        };
    }

    /// <summary>
    /// Checks trend lines in a fixed priority order: any "regressed", then any "improved", then any
    /// "stayed". Each is a substring test on the whole line. Without confirmation the result is
    /// always the needs-attention verdict. When no line matches, as with no previous report, the
    /// result depends only on whether every current rating is Good. BuildVerdictHistory, the report
    /// and the catalog all show this text.
    /// </summary>
    private static string BuildOverallVerdict(
        bool parentConfirmed,
        IReadOnlyList<string> plainLanguageScores,
        IReadOnlyList<string> scoreTrend)
    {
        if (!parentConfirmed)
        {
            return "Needs attention - parent-child display confirmation has not completed.";
        }

        var currentRatings = ParseScoreRatings(plainLanguageScores).Values.ToArray();
        // An empty rating set never counts as all Good, because All over nothing would be true.
        var allScoresAreGood = currentRatings.Length > 0 &&
            currentRatings.All(rating => GetScoreRank(rating) >= GetScoreRank("good"));
        var anyScoreNeedsWork = currentRatings.Any(rating => GetScoreRank(rating) < GetScoreRank("good"));
        if (scoreTrend.Any(item => item.Contains("regressed", StringComparison.OrdinalIgnoreCase)))
        {
            return "Needs attention - at least one score regressed from the previous report.";
        }

        if (scoreTrend.Any(item => item.Contains("improved", StringComparison.OrdinalIgnoreCase)))
        {
            return "Improved - at least one score improved and no scores regressed.";
        }

        if (scoreTrend.Any(item => item.Contains("stayed", StringComparison.OrdinalIgnoreCase)))
        {
            if (allScoresAreGood)
            {
                return "Stable - all current automated scores are Good; run the next human walkthrough to keep learning.";
            }

            return anyScoreNeedsWork
                ? "Same - current scores matched the previous report; keep improving scores below Good."
                : "Same - current scores matched the previous report; keep reviewing the next specific fix.";
        }

        return allScoresAreGood
            ? "Ready for review - current scores are Good; use the next report to compare trend."
            : "Needs attention - no comparable previous score trend was available.";
    }

    /// <summary>
    /// The first line is always the current verdict. Up to four previous reports follow, newest
    /// first, so there are at most five lines. An unreadable report adds a line naming the
    /// exception type and does not stop the rest.
    /// </summary>
    private IReadOnlyList<string> BuildVerdictHistory(string feedbackId, string currentVerdict)
    {
        var history = new List<string>
        {
            $"Current verdict: {currentVerdict}",
        };

        var reportsDirectory = GetReportsDirectory();
        if (!Directory.Exists(reportsDirectory))
        {
            history.Add("Verdict history: no previous self-dogfood report found yet.");
            return history;
        }

        var previousReports = Directory.EnumerateFiles(reportsDirectory, "self-dogfood-report-*.json")
            .Select(path => new FileInfo(path))
            .Where(file => !file.Name.Contains(feedbackId, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(file => file.LastWriteTimeUtc)
            .Take(4)
            .ToArray();
        if (previousReports.Length == 0)
        {
            history.Add("Verdict history: no previous self-dogfood report found yet.");
            return history;
        }

        foreach (var report in previousReports)
        {
            try
            {
                using var document = JsonDocument.Parse(File.ReadAllText(report.FullName));
                var root = document.RootElement;
                var previousFeedbackId = root.TryGetProperty("feedbackId", out var previousIdElement)
                    ? previousIdElement.GetString() ?? "previous report"
                    : "previous report";
                var previousVerdict = root.TryGetProperty("overallVerdict", out var verdictElement)
                    ? verdictElement.GetString() ?? "not recorded"
                    : "not recorded";
                history.Add($"Previous verdict: {previousVerdict} ({previousFeedbackId}).");
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
            {
                history.Add($"Previous verdict: unreadable report ({exception.GetType().Name}).");
            }
        }

        return history;
    }

    /// <summary>
    /// Candidates are the given preview path first, then retained observation PNGs, oldest first.
    /// Each must pass IsReviewableImagePath. Duplicates by full path keep their first entry, so a
    /// preview that also sits in the observation folder keeps its latest-desktop-preview kind.
    /// Copies are numbered 01-, 02- and so on, and overwrite earlier copies under the same id. A
    /// JPEG is copied but marked NeedsReview, because only PNG headers yield dimensions.
    /// </summary>
    private IReadOnlyList<SelfDogfoodImageArtifact> CopyImageReviewArtifacts(
        string feedbackId,
        string desktopPreviewPath)
    {
        var candidates = new List<(string Path, string Kind)>();
        if (IsReviewableImagePath(desktopPreviewPath))
        {
            candidates.Add((desktopPreviewPath, "latest-desktop-preview"));
        }

        var observationDirectory = GetVisualObservationDirectory();
        if (Directory.Exists(observationDirectory))
        {
            // Only files named desktop-observation-*.png in the observation folder are gathered
            // here. Other files there are ignored.
            candidates.AddRange(Directory.EnumerateFiles(observationDirectory, "desktop-observation-*.png")
                .Select(path => new FileInfo(path))
                .OrderBy(file => file.LastWriteTimeUtc)
                .Select(file => (file.FullName, "retained-desktop-preview")));
        }

        var uniqueCandidates = candidates
            .Where(candidate => IsReviewableImagePath(candidate.Path))
            .GroupBy(candidate => Path.GetFullPath(candidate.Path), StringComparer.OrdinalIgnoreCase)
            .Select(group => group.First())
            .ToArray();
        if (uniqueCandidates.Length == 0)
        {
            return [];
        }

        var destinationDirectory = GetImageReviewDirectory(feedbackId);
        Directory.CreateDirectory(destinationDirectory);

        var artifacts = new List<SelfDogfoodImageArtifact>();
        for (var index = 0; index < uniqueCandidates.Length; index++)
        {
            var candidate = uniqueCandidates[index];
            var source = new FileInfo(candidate.Path);
            // D2 pads to two digits, so 01 through 99; a hundredth copy would become "100-" and
            // sort out of order by name.
            var fileName = $"{(index + 1).ToString("D2", CultureInfo.InvariantCulture)}-{source.Name}";
            var destinationPath = Path.Combine(destinationDirectory, fileName);
            File.Copy(source.FullName, destinationPath, overwrite: true);

            var destination = new FileInfo(destinationPath);
            var imageDimensions = ReadPngDimensions(destination.FullName);
            // Passing needs a non-empty copy with positive width and height read from the copy,
            // not from the source.
            var evaluationPassed = destination.Length > 0 && imageDimensions.Width > 0 && imageDimensions.Height > 0;
            var evaluationState = evaluationPassed ? "Evaluated" : "NeedsReview";
            var evaluationSummary = evaluationPassed
                ? $"Automated image check passed: valid PNG {imageDimensions.Width.ToString(CultureInfo.InvariantCulture)}x{imageDimensions.Height.ToString(CultureInfo.InvariantCulture)}, {destination.Length.ToString(CultureInfo.InvariantCulture)} bytes, redacted desktop preview copied for review."
                : "Automated image check needs review: copied file did not expose valid PNG dimensions.";
            artifacts.Add(new SelfDogfoodImageArtifact(
                candidate.Kind,
                fileName,
                destinationPath,
                destination.Length,
                destination.LastWriteTimeUtc.ToString("O", CultureInfo.InvariantCulture),
                evaluationState,
                evaluationSummary,
                imageDimensions.Width,
                imageDimensions.Height));
        }

        return artifacts;
    }

    /// <summary>
    /// Reads the first 24 bytes. Per the PNG standard these hold the 8-byte signature, the first
    /// chunk's length, the "IHDR" type at offsets 12 to 15, then width and height as big-endian
    /// 32-bit values. It returns (0, 0) when the file is shorter, unreadable, not a PNG, or reports
    /// a non-positive size.
    /// </summary>
    private static (int Width, int Height) ReadPngDimensions(string path)
    {
        Span<byte> header = stackalloc byte[24];
        try
        {
            using var stream = File.OpenRead(path);
            if (stream.Read(header) < header.Length)
            {
                return (0, 0);
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return (0, 0);
        }

        var hasPngSignature =
            header[0] == 0x89 &&
            header[1] == 0x50 &&
            header[2] == 0x4E &&
            header[3] == 0x47 &&
            header[4] == 0x0D &&
            header[5] == 0x0A &&
            header[6] == 0x1A &&
            header[7] == 0x0A &&
            header[12] == (byte)'I' &&
            header[13] == (byte)'H' &&
            header[14] == (byte)'D' &&
            header[15] == (byte)'R';
        if (!hasPngSignature)
        {
            return (0, 0);
        }

        var width = ReadInt32BigEndian(header, 16);
        var height = ReadInt32BigEndian(header, 20);
        return width <= 0 || height <= 0
            ? (0, 0)
            : (width, height);
    }

    /// <summary>
    /// Assembles four bytes with the most significant first. For example, 00 00 05 00 gives 1280. A
    /// first byte with its high bit set yields a negative int, which ReadPngDimensions then treats
    /// as invalid.
    /// </summary>
    private static int ReadInt32BigEndian(ReadOnlySpan<byte> bytes, int offset)
    {
        return (bytes[offset] << 24)
            | (bytes[offset + 1] << 16)
            | (bytes[offset + 2] << 8)
            | bytes[offset + 3];
    }

    /// <summary>
    /// All copied images Evaluated gives "Evaluated". One or more failures give "NeedsReview", and
    /// none at all gives "NoImagesAvailable".
    /// </summary>
    private static string BuildImageReviewEvaluationState(IReadOnlyList<SelfDogfoodImageArtifact> imageReviewArtifacts)
    {
        if (imageReviewArtifacts.Count == 0)
        {
            return "NoImagesAvailable";
        }

        return imageReviewArtifacts.All(artifact =>
            artifact.EvaluationState.Equals("Evaluated", StringComparison.OrdinalIgnoreCase))
            ? "Evaluated"
            : "NeedsReview";
    }

    /// <summary>
    /// Reports how many images passed, for example "2 of 3 copied ... passed".
    /// </summary>
    private static string BuildImageReviewEvaluationSummary(IReadOnlyList<SelfDogfoodImageArtifact> imageReviewArtifacts)
    {
        if (imageReviewArtifacts.Count == 0)
        {
            return "No desktop preview images were available to copy into the image review folder.";
        }

        var evaluatedCount = imageReviewArtifacts.Count(artifact =>
            artifact.EvaluationState.Equals("Evaluated", StringComparison.OrdinalIgnoreCase));
        return $"{evaluatedCount.ToString(CultureInfo.InvariantCulture)} of {imageReviewArtifacts.Count.ToString(CultureInfo.InvariantCulture)} copied redacted desktop preview image(s) passed automated PNG validation.";
    }

    /// <summary>
    /// Image links are bare file names because the note is written into the same folder as the
    /// copied images. The needs-review line appears only when at least one image failed validation.
    /// </summary>
    private static string BuildImageEvaluationNote(
        string feedbackId,
        IReadOnlyList<SelfDogfoodImageArtifact> imageReviewArtifacts)
    {
        var evaluatedCount = imageReviewArtifacts.Count(artifact =>
            artifact.EvaluationState.Equals("Evaluated", StringComparison.OrdinalIgnoreCase));
        var needsReviewCount = imageReviewArtifacts.Count - evaluatedCount;

        var stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("# Image Evaluation");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine($"Dogfood run: `{feedbackId}`");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine("## Findings");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine($"- {imageReviewArtifacts.Count.ToString(CultureInfo.InvariantCulture)} copied image artifact(s) are present for review.");
        stringBuilder.AppendLine($"- Automated PNG validation passed for {evaluatedCount.ToString(CultureInfo.InvariantCulture)} copied image artifact(s).");
        if (needsReviewCount > 0)
        {
            stringBuilder.AppendLine($"- {needsReviewCount.ToString(CultureInfo.InvariantCulture)} copied image artifact(s) need manual review because the PNG dimensions could not be validated.");
        }

        stringBuilder.AppendLine("- Redacted window-map previews show visible-window count and abstract blocks without titles or process paths.");
        stringBuilder.AppendLine("- Redacted pixel previews are suitable for layout-level inspection, not text extraction.");
        stringBuilder.AppendLine("- Raw screenshots, prompt text, generated text, window titles, and process paths are not copied by this export.");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine("## Images");
        stringBuilder.AppendLine();

        foreach (var artifact in imageReviewArtifacts)
        {
            var dimensions = artifact.Width > 0 && artifact.Height > 0
                ? $"{artifact.Width.ToString(CultureInfo.InvariantCulture)}x{artifact.Height.ToString(CultureInfo.InvariantCulture)}"
                : "unknown dimensions";
            stringBuilder.AppendLine($"- {BuildMarkdownLink(artifact.FileName, artifact.FileName)} - {artifact.EvaluationState} - {dimensions} - {artifact.EvaluationSummary}");
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Embeds each image by relative file name, so the gallery only renders when it stays beside
    /// the copies. Width and height show as "unknown dimensions" when either is zero.
    /// </summary>
    private static string BuildImageGallery(
        string feedbackId,
        IReadOnlyList<SelfDogfoodImageArtifact> imageReviewArtifacts,
        string imageEvaluationState,
        string imageEvaluationSummary)
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("# Image Gallery");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine($"Dogfood run: `{feedbackId}`");
        stringBuilder.AppendLine($"Image evaluation: {imageEvaluationState} - {imageEvaluationSummary}");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine("## Redacted Previews");
        stringBuilder.AppendLine();

        foreach (var artifact in imageReviewArtifacts)
        {
            var dimensions = artifact.Width > 0 && artifact.Height > 0
                ? $"{artifact.Width.ToString(CultureInfo.InvariantCulture)}x{artifact.Height.ToString(CultureInfo.InvariantCulture)}"
                : "unknown dimensions";
            stringBuilder.AppendLine($"### {artifact.FileName}");
            stringBuilder.AppendLine();
            stringBuilder.AppendLine($"![{EscapeMarkdownImageAlt(artifact.FileName)}]({EscapeMarkdownLinkTarget(artifact.FileName)})");
            stringBuilder.AppendLine();
            stringBuilder.AppendLine($"- State: {artifact.EvaluationState}");
            stringBuilder.AppendLine($"- Dimensions: {dimensions}");
            stringBuilder.AppendLine($"- Bytes: {artifact.Length.ToString(CultureInfo.InvariantCulture)}");
            stringBuilder.AppendLine($"- Summary: {artifact.EvaluationSummary}");
            stringBuilder.AppendLine();
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Absolute paths are shown in backticks for reference. The clickable links are relative: the
    /// per-run files sit beside this index and the catalog files sit one folder up, matching the
    /// ImageReview layout. The boundary section can say redacted images were copied as a flat true
    /// because this index is written only when images exist.
    /// </summary>
    private static string BuildReviewBundleIndex(
        SelfDogfoodFeedback feedback,
        string reportPath,
        string reviewReportCopyPath,
        string imageReviewFolder,
        string imageEvaluationNotePath,
        string imageGalleryPath,
        string releaseReviewSummaryPath,
        string imageReviewCatalogPath,
        string imageReviewCatalogJsonPath,
        string imageEvaluationState,
        string imageEvaluationSummary,
        IReadOnlyList<SelfDogfoodImageArtifact> imageReviewArtifacts,
        string status,
        string summary,
        string nextAction,
        string operatorFixDisposition,
        string operatorImageReviewVerdict,
        string operatorHumanReviewFeedback)
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("# Self-Dogfood Review Bundle");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine($"Feedback ID: `{feedback.FeedbackId}`");
        stringBuilder.AppendLine($"Status: {status}");
        stringBuilder.AppendLine($"Overall verdict: {feedback.OverallVerdict}");
        stringBuilder.AppendLine($"Report: `{reportPath}`");
        stringBuilder.AppendLine($"Portable report copy: `{reviewReportCopyPath}`");
        stringBuilder.AppendLine($"Image review folder: `{imageReviewFolder}`");
        stringBuilder.AppendLine($"Image evaluation note: `{imageEvaluationNotePath}`");
        stringBuilder.AppendLine($"Image gallery: `{imageGalleryPath}`");
        stringBuilder.AppendLine($"Release review summary: `{releaseReviewSummaryPath}`");
        stringBuilder.AppendLine($"Image review catalog: `{imageReviewCatalogPath}`");
        stringBuilder.AppendLine($"Image review catalog JSON: `{imageReviewCatalogJsonPath}`");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine("## Open Review Files");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine($"- {BuildMarkdownLink("Report JSON", "self-dogfood-report.json")}");
        stringBuilder.AppendLine($"- {BuildMarkdownLink("Release review summary", "release-review-summary.md")}");
        stringBuilder.AppendLine($"- {BuildMarkdownLink("Image gallery", "image-gallery.md")}");
        stringBuilder.AppendLine($"- {BuildMarkdownLink("Image evaluation note", "image-evaluation.md")}");
        stringBuilder.AppendLine($"- {BuildMarkdownLink("Image review catalog", "../review-catalog.md")}");
        stringBuilder.AppendLine($"- {BuildMarkdownLink("Image review catalog JSON", "../review-catalog.json")}");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine("## Review Order");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine("- Start with this bundle index for the verdict, scores, images, and display-safe boundary.");
        stringBuilder.AppendLine("- Open the release review summary for the short human-readable release note.");
        stringBuilder.AppendLine("- Open the image gallery to scan the saved redacted previews inline.");
        stringBuilder.AppendLine("- Open the image evaluation note when image dimensions or per-file validation matter.");
        stringBuilder.AppendLine("- Use the image review catalog to compare this bundle with previous dogfood runs.");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine("## Summary");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine(summary);
        stringBuilder.AppendLine();
        stringBuilder.AppendLine($"Next action: {nextAction}");
        // Repeats the placeholder substitution used in the report, so the index and the JSON show
        // the same wording for blank operator input.
        stringBuilder.AppendLine($"Fix disposition: {(string.IsNullOrWhiteSpace(operatorFixDisposition) ? "No operator decision recorded." : operatorFixDisposition.Trim())}");
        stringBuilder.AppendLine($"Image review verdict: {(string.IsNullOrWhiteSpace(operatorImageReviewVerdict) ? "No human image review verdict recorded." : operatorImageReviewVerdict.Trim())}");
        stringBuilder.AppendLine($"Human review feedback: {(string.IsNullOrWhiteSpace(operatorHumanReviewFeedback) ? "No human review feedback recorded." : operatorHumanReviewFeedback.Trim())}");
        stringBuilder.AppendLine($"Image evaluation: {imageEvaluationState} - {imageEvaluationSummary}");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine("## Score");
        stringBuilder.AppendLine();
        foreach (var scoreLine in feedback.PlainLanguageScores)
        {
            stringBuilder.AppendLine($"- {scoreLine}");
        }

        stringBuilder.AppendLine();
        stringBuilder.AppendLine("## Verdict History");
        stringBuilder.AppendLine();
        foreach (var historyLine in feedback.VerdictHistory)
        {
            stringBuilder.AppendLine($"- {historyLine}");
        }

        stringBuilder.AppendLine();
        stringBuilder.AppendLine("## Images");
        stringBuilder.AppendLine();
        foreach (var artifact in imageReviewArtifacts)
        {
            stringBuilder.AppendLine($"- {BuildMarkdownLink(artifact.FileName, artifact.FileName)} - {artifact.EvaluationState} - {artifact.EvaluationSummary}");
        }

        stringBuilder.AppendLine();
        stringBuilder.AppendLine("## Display-Safe Boundary");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine("- Provider APIs used: false");
        stringBuilder.AppendLine("- Network dispatch used: false");
        stringBuilder.AppendLine("- Raw screenshots copied for review: false");
        stringBuilder.AppendLine("- Redacted images copied for review: true");
        stringBuilder.AppendLine("- Prompt text, generated text, raw window titles, and raw process paths exported: false");
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Regroups the feedback buckets under release-facing headings. Good-to-expand items come
    /// first, then clearer-and-easier items, then confusing-or-needs-fix items as things to watch,
    /// and finally the score lines.
    /// </summary>
    private static string BuildReleaseReviewSummary(
        SelfDogfoodFeedback feedback,
        string reportPath,
        string reviewReportCopyPath,
        string reviewBundleIndexPath,
        string imageReviewFolder,
        string imageEvaluationNotePath,
        string imageGalleryPath,
        string imageEvaluationState,
        string imageEvaluationSummary,
        string operatorHumanReviewFeedback)
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("# Release Review Summary");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine($"Feedback ID: `{feedback.FeedbackId}`");
        stringBuilder.AppendLine($"Overall verdict: {feedback.OverallVerdict}");
        stringBuilder.AppendLine($"Human review feedback: {(string.IsNullOrWhiteSpace(operatorHumanReviewFeedback) ? "No human review feedback recorded." : operatorHumanReviewFeedback.Trim())}");
        stringBuilder.AppendLine($"Report: `{reportPath}`");
        stringBuilder.AppendLine($"Portable report copy: `{reviewReportCopyPath}`");
        stringBuilder.AppendLine($"Review bundle index: `{reviewBundleIndexPath}`");
        stringBuilder.AppendLine($"Image folder: `{imageReviewFolder}`");
        stringBuilder.AppendLine($"Image evaluation note: `{imageEvaluationNotePath}`");
        stringBuilder.AppendLine($"Image gallery: `{imageGalleryPath}`");
        stringBuilder.AppendLine($"Image evaluation: {imageEvaluationState} - {imageEvaluationSummary}");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine("## Image Evidence");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine($"- {imageEvaluationState} - {imageEvaluationSummary}");
        stringBuilder.AppendLine($"- Image gallery: `{imageGalleryPath}`");
        stringBuilder.AppendLine($"- Image note: `{imageEvaluationNotePath}`");
        stringBuilder.AppendLine($"- Image folder: `{imageReviewFolder}`");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine("## What Is Good");
        stringBuilder.AppendLine();
        foreach (var item in feedback.GoodToExpand)
        {
            stringBuilder.AppendLine($"- {item}");
        }

        stringBuilder.AppendLine();
        stringBuilder.AppendLine("## What Became Clearer");
        stringBuilder.AppendLine();
        foreach (var item in feedback.ClearerAndEasier)
        {
            stringBuilder.AppendLine($"- {item}");
        }

        stringBuilder.AppendLine();
        stringBuilder.AppendLine("## What To Watch Next");
        stringBuilder.AppendLine();
        foreach (var item in feedback.ConfusingOrNeedsFix)
        {
            stringBuilder.AppendLine($"- {item}");
        }

        stringBuilder.AppendLine();
        stringBuilder.AppendLine("## Score");
        stringBuilder.AppendLine();
        foreach (var scoreLine in feedback.PlainLanguageScores)
        {
            stringBuilder.AppendLine($"- {scoreLine}");
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Merges three sources in order: entries discovered from reports, entries in the existing
    /// catalog JSON, then the current run. Later sources overwrite earlier ones with the same id,
    /// ignoring case, so stored catalog entries win over rediscovered reports and the current run
    /// wins over both. Entries with a blank id are dropped. The rest are ordered by their
    /// GeneratedUtc text, newest first, and cut to 50. Older runs fall out of both the JSON and the
    /// Markdown.
    /// </summary>
    private async Task WriteImageReviewCatalogAsync(
        string feedbackId,
        string reportPath,
        string imageReviewFolder,
        string reviewBundleIndexPath,
        string imageEvaluationNotePath,
        string releaseReviewSummaryPath,
        string imageReviewCatalogPath,
        string imageReviewCatalogJsonPath,
        string imageEvaluationState,
        string imageEvaluationSummary,
        string overallVerdict,
        string nextAction,
        int imageArtifactCount,
        string imageGalleryPath,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(GetImageReviewRootDirectory());
        var currentEntry = new ImageReviewCatalogEntry(
            feedbackId,
            generatedUtc.ToString("O", CultureInfo.InvariantCulture),
            overallVerdict,
            nextAction,
            imageArtifactCount,
            imageEvaluationState,
            imageEvaluationSummary,
            imageGalleryPath,
            reportPath,
            imageReviewFolder,
            reviewBundleIndexPath,
            imageEvaluationNotePath,
            releaseReviewSummaryPath);
        var entriesById = new Dictionary<string, ImageReviewCatalogEntry>(StringComparer.OrdinalIgnoreCase);
        foreach (var discoveredEntry in DiscoverImageReviewCatalogEntries()
                     .Concat(LoadImageReviewCatalogEntries(imageReviewCatalogJsonPath))
                     .Concat([currentEntry]))
        {
            if (!string.IsNullOrWhiteSpace(discoveredEntry.FeedbackId))
            {
                entriesById[discoveredEntry.FeedbackId] = discoveredEntry;
            }
        }

        var entries = entriesById.Values
            .OrderByDescending(entry => entry.GeneratedUtc)
            .Take(50)
            .ToArray();
        var catalog = new
        {
            Schema = "galdevo.connect.self-dogfood.image-review-catalog.v1",
            GeneratedUtc = generatedUtc.ToString("O", CultureInfo.InvariantCulture),
            CurrentFeedbackId = feedbackId,
            EntryCount = entries.Length,
            Entries = entries,
        };
        var json = JsonSerializer.Serialize(catalog, JsonOptions) + Environment.NewLine;
        await File.WriteAllTextAsync(imageReviewCatalogJsonPath, json, cancellationToken).ConfigureAwait(false);
        await File.WriteAllTextAsync(
            imageReviewCatalogPath,
            BuildImageReviewCatalogMarkdown(entries, generatedUtc),
            cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Reads back the camel-case keys the catalog serializer wrote for ImageReviewCatalogEntry. A
    /// missing file, a missing entries array or any read or parse failure yields an empty list, and
    /// the catalog is then rebuilt from discovery and the current run.
    /// </summary>
    private static IReadOnlyList<ImageReviewCatalogEntry> LoadImageReviewCatalogEntries(string catalogJsonPath)
    {
        if (string.IsNullOrWhiteSpace(catalogJsonPath) || !File.Exists(catalogJsonPath))
        {
            return [];
        }

        try
        {
            using var document = JsonDocument.Parse(File.ReadAllText(catalogJsonPath));
            var root = document.RootElement;
            if (!root.TryGetProperty("entries", out var entriesElement) ||
                entriesElement.ValueKind != JsonValueKind.Array)
            {
                return [];
            }

            var entries = new List<ImageReviewCatalogEntry>();
            foreach (var element in entriesElement.EnumerateArray())
            {
                entries.Add(new ImageReviewCatalogEntry(
                    ReadJsonString(element, "feedbackId"),
                    ReadJsonString(element, "generatedUtc"),
                    ReadJsonString(element, "overallVerdict"),
                    ReadJsonString(element, "nextAction"),
                    ReadJsonInt(element, "imageArtifactCount"),
                    ReadJsonString(element, "imageEvaluationState"),
                    ReadJsonString(element, "imageEvaluationSummary"),
                    ReadJsonString(element, "imageGalleryPath"),
                    ReadJsonString(element, "reportPath"),
                    ReadJsonString(element, "imageReviewFolder"),
                    ReadJsonString(element, "reviewBundleIndexPath"),
                    ReadJsonString(element, "imageEvaluationNotePath"),
                    ReadJsonString(element, "releaseReviewSummaryPath")));
            }

            return entries;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            return [];
        }
    }

    /// <summary>
    /// Turns every readable report with a non-blank imageReviewFolder into an entry. The image
    /// count comes from the length of its artifact array, and the report path from where the file
    /// actually sits. Unreadable reports are skipped without a trace.
    /// </summary>
    private IReadOnlyList<ImageReviewCatalogEntry> DiscoverImageReviewCatalogEntries()
    {
        var reportsDirectory = GetReportsDirectory();
        if (!Directory.Exists(reportsDirectory))
        {
            return [];
        }

        var entries = new List<ImageReviewCatalogEntry>();
        foreach (var file in Directory.EnumerateFiles(reportsDirectory, "self-dogfood-report-*.json")
                     .Select(path => new FileInfo(path))
                     .OrderByDescending(file => file.LastWriteTimeUtc))
        {
            try
            {
                using var document = JsonDocument.Parse(File.ReadAllText(file.FullName));
                var root = document.RootElement;
                var imageReviewFolder = ReadJsonString(root, "imageReviewFolder");
                if (string.IsNullOrWhiteSpace(imageReviewFolder))
                {
                    continue;
                }

                entries.Add(new ImageReviewCatalogEntry(
                    ReadJsonString(root, "feedbackId"),
                    ReadJsonString(root, "generatedUtc"),
                    ReadJsonString(root, "overallVerdict"),
                    ReadJsonString(root, "nextAction"),
                    ReadJsonArrayLength(root, "imageReviewArtifacts"),
                    ReadNestedJsonString(root, "imageReviewEvaluation", "state"),
                    ReadNestedJsonString(root, "imageReviewEvaluation", "summary"),
                    ReadJsonString(root, "imageGalleryPath"),
                    file.FullName,
                    imageReviewFolder,
                    ReadJsonString(root, "reviewBundleIndexPath"),
                    ReadJsonString(root, "imageEvaluationNotePath"),
                    ReadJsonString(root, "releaseReviewSummaryPath")));
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
            {
                continue;
            }
        }

        return entries;
    }

    /// <summary>
    /// One table row per entry. Verdict, evaluation and next action are escaped so pipes and line
    /// breaks cannot split a row. Gallery and bundle links are relative to the catalog folder. The
    /// report path is printed unescaped inside backticks.
    /// </summary>
    private static string BuildImageReviewCatalogMarkdown(
        IReadOnlyList<ImageReviewCatalogEntry> entries,
        DateTimeOffset generatedUtc)
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("# Self-Dogfood Image Review Catalog");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine($"Generated UTC: `{generatedUtc.ToString("O", CultureInfo.InvariantCulture)}`");
        stringBuilder.AppendLine($"Bundle count: {entries.Count.ToString(CultureInfo.InvariantCulture)}");
        stringBuilder.AppendLine();
        stringBuilder.AppendLine("| Generated UTC | Verdict | Images | Image Evaluation | Next Action | Gallery | Bundle | Report |");
        stringBuilder.AppendLine("| --- | --- | ---: | --- | --- | --- | --- | --- |");
        foreach (var entry in entries)
        {
            stringBuilder
                .Append("| `").Append(entry.GeneratedUtc).Append("` ")
                .Append("| ").Append(EscapeMarkdownTable(entry.OverallVerdict)).Append(' ')
                .Append("| ").Append(entry.ImageArtifactCount.ToString(CultureInfo.InvariantCulture)).Append(' ')
                .Append("| ").Append(EscapeMarkdownTable(BuildCatalogEvaluationCell(entry))).Append(' ')
                .Append("| ").Append(EscapeMarkdownTable(entry.NextAction)).Append(' ')
                .Append("| ").Append(BuildCatalogGalleryLink(entry)).Append(' ')
                .Append("| ").Append(BuildCatalogBundleLink(entry)).Append(' ')
                .Append("| `").Append(entry.ReportPath).AppendLine("` |");
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// The link is built from the feedback id, not from the stored absolute path, so it resolves to
    /// the per-run folder beside the catalog. It is empty when either value is blank.
    /// </summary>
    private static string BuildCatalogBundleLink(ImageReviewCatalogEntry entry)
    {
        return string.IsNullOrWhiteSpace(entry.ReviewBundleIndexPath)
            ? string.Empty
            : string.IsNullOrWhiteSpace(entry.FeedbackId)
                ? string.Empty
                : BuildMarkdownLink("bundle", $"{entry.FeedbackId}/review-bundle-index.md");
    }

    private static string BuildCatalogGalleryLink(ImageReviewCatalogEntry entry)
    {
        return string.IsNullOrWhiteSpace(entry.ImageGalleryPath)
            ? string.Empty
            : string.IsNullOrWhiteSpace(entry.FeedbackId)
                ? string.Empty
                : BuildMarkdownLink("gallery", $"{entry.FeedbackId}/image-gallery.md");
    }

    /// <summary>
    /// Combines state and summary as "State - Summary". It falls back to whichever one is present,
    /// or to "Not recorded" when both are blank.
    /// </summary>
    private static string BuildCatalogEvaluationCell(ImageReviewCatalogEntry entry)
    {
        if (string.IsNullOrWhiteSpace(entry.ImageEvaluationState) &&
            string.IsNullOrWhiteSpace(entry.ImageEvaluationSummary))
        {
            return "Not recorded";
        }

        if (string.IsNullOrWhiteSpace(entry.ImageEvaluationSummary))
        {
            return entry.ImageEvaluationState;
        }

        if (string.IsNullOrWhiteSpace(entry.ImageEvaluationState))
        {
            return entry.ImageEvaluationSummary;
        }

        return $"{entry.ImageEvaluationState} - {entry.ImageEvaluationSummary}";
    }

    /// <summary>
    /// Gives empty string when the property is missing or not a JSON string, so catalog rows never
    /// hold null.
    /// </summary>
    private static string ReadJsonString(JsonElement element, string propertyName)
    {
        return element.TryGetProperty(propertyName, out var valueElement) &&
            valueElement.ValueKind == JsonValueKind.String
                ? valueElement.GetString() ?? string.Empty
                : string.Empty;
    }

    private static string ReadNestedJsonString(JsonElement element, string parentPropertyName, string propertyName)
    {
        return element.TryGetProperty(parentPropertyName, out var parentElement) &&
            parentElement.ValueKind == JsonValueKind.Object
                ? ReadJsonString(parentElement, propertyName)
                : string.Empty;
    }

    /// <summary>
    /// Gives 0 when the property is missing, not a number, or outside the int range.
    /// </summary>
    private static int ReadJsonInt(JsonElement element, string propertyName)
    {
        return element.TryGetProperty(propertyName, out var valueElement) &&
            valueElement.TryGetInt32(out var value)
                ? value
                : 0;
    }

    private static int ReadJsonArrayLength(JsonElement element, string propertyName)
    {
        return element.TryGetProperty(propertyName, out var valueElement) &&
            valueElement.ValueKind == JsonValueKind.Array
                ? valueElement.GetArrayLength()
                : 0;
    }

    /// <summary>
    /// Escapes pipes and turns every line ending into a space, so the value stays inside one table
    /// cell. Blank input becomes empty.
    /// </summary>
    private static string EscapeMarkdownTable(string value)
    {
        return string.IsNullOrWhiteSpace(value)
            ? string.Empty
            : value.Replace("|", "\\|", StringComparison.Ordinal).ReplaceLineEndings(" ");
    }

    /// <summary>
    /// Returns empty when either part is blank, which leaves an empty cell or list item rather than
    /// a broken link. Square brackets in the label are escaped so they cannot end the link text.
    /// </summary>
    private static string BuildMarkdownLink(string label, string target)
    {
        if (string.IsNullOrWhiteSpace(label) || string.IsNullOrWhiteSpace(target))
        {
            return string.Empty;
        }

        var escapedLabel = label
            .Replace("[", "\\[", StringComparison.Ordinal)
            .Replace("]", "\\]", StringComparison.Ordinal);
        return $"[{escapedLabel}]({EscapeMarkdownLinkTarget(target)})";
    }

    /// <summary>
    /// Switches backslashes to forward slashes and encodes spaces and closing parentheses, which
    /// would otherwise end the link early. For example, "01-a b).png" becomes "01-a%20b%29.png".
    /// </summary>
    private static string EscapeMarkdownLinkTarget(string target)
    {
        return target
            .Replace("\\", "/", StringComparison.Ordinal)
            .Replace(" ", "%20", StringComparison.Ordinal)
            .Replace(")", "%29", StringComparison.Ordinal);
    }

    private static string EscapeMarkdownImageAlt(string altText)
    {
        return altText
            .Replace("[", "\\[", StringComparison.Ordinal)
            .Replace("]", "\\]", StringComparison.Ordinal);
    }

    /// <summary>
    /// Uses the same selection as BuildScoreTrend: the newest report by write time whose name does
    /// not contain the current id.
    /// </summary>
    private FileInfo? GetLatestPreviousReport(string feedbackId)
    {
        var reportsDirectory = GetReportsDirectory();
        if (!Directory.Exists(reportsDirectory))
        {
            return null;
        }

        return Directory.EnumerateFiles(reportsDirectory, "self-dogfood-report-*.json")
            .Select(path => new FileInfo(path))
            .Where(file => !file.Name.Contains(feedbackId, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(file => file.LastWriteTimeUtc)
            .FirstOrDefault();
    }

    /// <summary>
    /// Accepts a path only when all of these hold: it is non-blank, it does not start with "No ",
    /// it has a png, jpg or jpeg extension, its full path lies inside the app-data root, and the
    /// file exists. The separator appended to the root stops a sibling folder whose name merely
    /// starts with the root's name from passing. Path or access errors give false instead of
    /// throwing.
    /// </summary>
    private bool IsReviewableImagePath(string imagePath)
    {
        if (string.IsNullOrWhiteSpace(imagePath) || imagePath.StartsWith("No ", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var extension = Path.GetExtension(imagePath);
        if (!string.Equals(extension, ".png", StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(extension, ".jpg", StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(extension, ".jpeg", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        try
        {
            var fullPath = Path.GetFullPath(imagePath);
            var rootPath = Path.GetFullPath(pathProvider.GetRootDirectory()).TrimEnd(
                Path.DirectorySeparatorChar,
                Path.AltDirectorySeparatorChar);
            return fullPath.StartsWith(rootPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) &&
                File.Exists(fullPath);
        }
        catch (Exception exception) when (exception is ArgumentException or NotSupportedException or IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>
    /// The file is checked before the exit state, so a child that wrote its receipt and then exited
    /// still counts. Cancellation is checked each round and also ends the delay.
    /// </summary>
    private static async Task<SelfDogfoodChildFeedback?> WaitForChildFeedbackAsync(
        string feedbackPath,
        Process child,
        CancellationToken cancellationToken)
    {
        var deadline = DateTimeOffset.UtcNow.AddMilliseconds(ChildFeedbackWaitMilliseconds);
        while (DateTimeOffset.UtcNow < deadline)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (File.Exists(feedbackPath))
            {
                var feedback = await TryReadJsonFileAsync<SelfDogfoodChildFeedback>(feedbackPath, cancellationToken)
                    .ConfigureAwait(false);
                if (feedback is not null)
                {
                    return feedback;
                }
            }

            child.Refresh();
            if (child.HasExited)
            {
                return null;
            }

            await Task.Delay(250, cancellationToken).ConfigureAwait(false);
        }

        return null;
    }

    /// <summary>
    /// Runs in the child and polls only for a parseable display file. It does not check whether the
    /// parent process is still alive.
    /// </summary>
    private async Task<ParentDisplayFeedback?> WaitForParentDisplayFeedbackAsync(
        string feedbackId,
        CancellationToken cancellationToken)
    {
        var parentDisplayPath = GetParentDisplayFeedbackPath(feedbackId);
        var deadline = DateTimeOffset.UtcNow.AddMilliseconds(ParentDisplayHandshakeWaitMilliseconds);
        while (DateTimeOffset.UtcNow < deadline)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (File.Exists(parentDisplayPath))
            {
                var feedback = await TryReadJsonFileAsync<ParentDisplayFeedback>(parentDisplayPath, cancellationToken)
                    .ConfigureAwait(false);
                if (feedback is not null)
                {
                    return feedback;
                }
            }

            await Task.Delay(250, cancellationToken).ConfigureAwait(false);
        }

        return null;
    }

    /// <summary>
    /// The unconfirmed receipt already on disk parses fine but does not end the wait. Only a
    /// receipt with ParentDisplayConfirmed set does.
    /// </summary>
    private static async Task<SelfDogfoodChildFeedback?> WaitForParentDisplayConfirmationAsync(
        string feedbackPath,
        CancellationToken cancellationToken)
    {
        var deadline = DateTimeOffset.UtcNow.AddMilliseconds(ParentDisplayHandshakeWaitMilliseconds);
        while (DateTimeOffset.UtcNow < deadline)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (File.Exists(feedbackPath))
            {
                var feedback = await TryReadJsonFileAsync<SelfDogfoodChildFeedback>(feedbackPath, cancellationToken)
                    .ConfigureAwait(false);
                if (feedback?.ParentDisplayConfirmed == true)
                {
                    return feedback;
                }
            }

            await Task.Delay(250, cancellationToken).ConfigureAwait(false);
        }

        return null;
    }

    private static async Task WriteChildFeedbackAsync(
        string feedbackPath,
        SelfDogfoodChildFeedback payload,
        CancellationToken cancellationToken)
    {
        var json = JsonSerializer.Serialize(payload, JsonOptions) + Environment.NewLine;
        await WriteTextAtomicallyAsync(feedbackPath, json, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns null for blank text, an I/O or access failure such as a file locked mid-replace, or
    /// malformed JSON. The polling loops then simply try again on the next round.
    /// </summary>
    private static async Task<T?> TryReadJsonFileAsync<T>(string path, CancellationToken cancellationToken)
        where T : class
    {
        try
        {
            var json = await File.ReadAllTextAsync(path, cancellationToken).ConfigureAwait(false);
            return string.IsNullOrWhiteSpace(json)
                ? null
                : JsonSerializer.Deserialize<T>(json, JsonOptions);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// The temporary name adds a random GUID beside the target, so the final move or replace stays
    /// in one directory. The finally block deletes the temporary file whenever the move or replace
    /// left it behind or threw.
    /// </summary>
    private static async Task WriteTextAtomicallyAsync(
        string targetPath,
        string text,
        CancellationToken cancellationToken)
    {
        var directory = Path.GetDirectoryName(targetPath);
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }

        var temporaryPath = $"{targetPath}.{Guid.NewGuid():N}.tmp";
        await File.WriteAllTextAsync(temporaryPath, text, cancellationToken).ConfigureAwait(false);
        try
        {
            ReplaceOrMoveTemporaryFile(temporaryPath, targetPath);
        }
        finally
        {
            if (File.Exists(temporaryPath))
            {
                File.Delete(temporaryPath);
            }
        }
    }

    /// <summary>
    /// Replaces the target when it exists and moves into place otherwise. If the move fails because
    /// another process created the target in the meantime, the replace is used instead. Other I/O
    /// errors propagate to the caller.
    /// </summary>
    private static void ReplaceOrMoveTemporaryFile(string temporaryPath, string targetPath)
    {
        if (File.Exists(targetPath))
        {
            File.Replace(temporaryPath, targetPath, destinationBackupFileName: null);
            return;
        }

        try
        {
            File.Move(temporaryPath, targetPath);
        }
        catch (IOException) when (File.Exists(targetPath))
        {
            File.Replace(temporaryPath, targetPath, destinationBackupFileName: null);
        }
    }

    /// <summary>
    /// The first argument with the prefix wins, matched ignoring case, and its value is trimmed. It
    /// returns empty string when none matches.
    /// </summary>
    private static string ReadArgumentValue(IReadOnlyList<string> args, string prefix)
    {
        foreach (var arg in args)
        {
            if (arg.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return arg[prefix.Length..].Trim();
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Falls back to the main module's file name when Environment.ProcessPath is blank. It gives
    /// empty string when both fail, which RunAsync treats as a blocked launch.
    /// </summary>
    private static string GetCurrentProcessPath()
    {
        if (!string.IsNullOrWhiteSpace(Environment.ProcessPath))
        {
            return Environment.ProcessPath;
        }

        using var currentProcess = Process.GetCurrentProcess();
        return currentProcess.MainModule?.FileName ?? string.Empty;
    }

    /// <summary>
    /// Starts with five fixed lines and the child's self-assessment. Each non-blank previous value
    /// follows, then one line per check, such as "Check child-startup [passed]: ...". With the five
    /// standard checks there are always at least ten findings.
    /// </summary>
    private static IReadOnlyList<string> BuildParentFindings(SelfDogfoodChildFeedback childFeedback)
    {
        var findings = new List<string>
        {
            "Parent instance launched the current GaldeVo executable.",
            "Child instance wrote an app-local startup feedback receipt.",
            "Child instance opened the self-dogfood route for operator inspection.",
            $"Child self-assessment: {childFeedback.SelfAssessmentSummary}",
            "No provider API, network dispatch, telemetry, shell text, prompt text, generated text, window titles, or process paths were exported.",
        };
        if (!string.IsNullOrWhiteSpace(childFeedback.PreviousOperatorFixDisposition))
        {
            findings.Add($"Previous operator disposition: {childFeedback.PreviousOperatorFixDisposition}");
        }

        if (!string.IsNullOrWhiteSpace(childFeedback.PreviousOperatorImageReviewVerdict))
        {
            findings.Add($"Previous image review verdict: {childFeedback.PreviousOperatorImageReviewVerdict}");
        }

        if (!string.IsNullOrWhiteSpace(childFeedback.PreviousReviewBundleIndexPath))
        {
            findings.Add($"Previous review bundle index: {childFeedback.PreviousReviewBundleIndexPath}");
        }

        if (!string.IsNullOrWhiteSpace(childFeedback.PreviousHumanReviewFeedback))
        {
            findings.Add($"Previous human review feedback: {childFeedback.PreviousHumanReviewFeedback}");
        }

        if (!string.IsNullOrWhiteSpace(childFeedback.PreviousReleaseReviewSummaryPath))
        {
            findings.Add($"Previous release review summary: {childFeedback.PreviousReleaseReviewSummaryPath}");
        }

        foreach (var check in childFeedback.Checks)
        {
            findings.Add($"Check {check.CheckKey} [{check.State}]: {check.Feedback}");
        }

        return findings;
    }

    /// <summary>
    /// Lays out the app-data tree used throughout. Receipts and display files sit in
    /// ActionQueue/SelfDogfood. Reports are in its Reports subfolder, and per-run image folders and
    /// the shared catalog are in Reports/ImageReview. Observations are read from
    /// ActionQueue/VisualObservation.
    /// </summary>
    private string GetChildFeedbackPath(string feedbackId)
    {
        return Path.Combine(pathProvider.GetRootDirectory(), "ActionQueue", "SelfDogfood", $"{feedbackId}.json");
    }

    /// <summary>
    /// Sits beside the receipt under a different suffix, outside the Reports folder, so report
    /// enumeration never sees it.
    /// </summary>
    private string GetParentDisplayFeedbackPath(string feedbackId)
    {
        return Path.Combine(pathProvider.GetRootDirectory(), "ActionQueue", "SelfDogfood", $"{feedbackId}.parent-display.json");
    }

    private string GetReportsDirectory()
    {
        return Path.Combine(pathProvider.GetRootDirectory(), "ActionQueue", "SelfDogfood", "Reports");
    }

    private string GetImageReviewDirectory(string feedbackId)
    {
        return Path.Combine(GetImageReviewRootDirectory(), feedbackId);
    }

    private string GetImageReviewRootDirectory()
    {
        return Path.Combine(GetReportsDirectory(), "ImageReview");
    }

    private string GetVisualObservationDirectory()
    {
        return Path.Combine(pathProvider.GetRootDirectory(), "ActionQueue", "VisualObservation");
    }

    /// <summary>
    /// Formats the UTC instant to milliseconds with a Z suffix, then the process id. The offset of
    /// the input does not change the result. Two calls in the same millisecond in the same process
    /// give the same id.
    /// </summary>
    private static string CreateFeedbackId(DateTimeOffset generatedUtc)
    {
        return $"self-dogfood-{generatedUtc.UtcDateTime.ToString("yyyyMMddTHHmmssfffZ", CultureInfo.InvariantCulture)}-{Environment.ProcessId.ToString(CultureInfo.InvariantCulture)}";
    }

    /// <summary>
    /// The receipt the child writes and the parent reads, serialized with camel-case keys. The
    /// defaults mean a property missing from the JSON reads back as empty text or an empty list
    /// rather than null.
    /// </summary>
    private sealed record SelfDogfoodChildFeedback
    {
        public string Schema { get; init; } = "galdevo.connect.self-dogfood.child-feedback.v1";

        public string FeedbackId { get; init; } = string.Empty;

        public string GeneratedUtc { get; init; } = string.Empty;

        public int ParentProcessId { get; init; }

        public int ChildProcessId { get; init; }

        public string ProcessPath { get; init; } = string.Empty;

        public string AppBaseDirectory { get; init; } = string.Empty;

        public string WindowTitle { get; init; } = string.Empty;

        public bool OpenedSelfDogfoodRoute { get; init; }

        public bool ParentDisplayConfirmed { get; init; }

        public string ParentDisplayFeedbackPath { get; init; } = string.Empty;

        public string ParentDisplayedStatus { get; init; } = string.Empty;

        public string ParentDisplayedSummary { get; init; } = string.Empty;

        public string ParentDisplayedNextAction { get; init; } = string.Empty;

        public string PreviousOperatorFixDisposition { get; init; } = string.Empty;

        public string PreviousOperatorImageReviewVerdict { get; init; } = string.Empty;

        public string PreviousReviewBundleIndexPath { get; init; } = string.Empty;

        public string PreviousHumanReviewFeedback { get; init; } = string.Empty;

        public string PreviousReleaseReviewSummaryPath { get; init; } = string.Empty;

        public string SelfAssessmentSummary { get; init; } = string.Empty;

        public string NextAction { get; init; } = string.Empty;

        public IReadOnlyList<SelfDogfoodCheck> Checks { get; init; } = [];

        public IReadOnlyList<string> Findings { get; init; } = [];

        public IReadOnlyList<string> Recommendations { get; init; } = [];

        public IReadOnlyList<string> ClearerAndEasier { get; init; } = [];

        public IReadOnlyList<string> GoodToExpand { get; init; } = [];

        public IReadOnlyList<string> ConfusingOrNeedsFix { get; init; } = [];

        public IReadOnlyList<string> PlainLanguageScores { get; init; } = [];

        public IReadOnlyList<string> ScoreTrend { get; init; } = [];

        public string OverallVerdict { get; init; } = string.Empty;

        public IReadOnlyList<string> VerdictHistory { get; init; } = [];

        public IReadOnlyList<string> SpecificFixes { get; init; } = [];

        public IReadOnlyList<string> SpecificFixCompletion { get; init; } = [];
    }

    /// <summary>
    /// One self-check line. State is free text such as passed, improved or needs-work, printed as
    /// written.
    /// </summary>
    private sealed record SelfDogfoodCheck(
        string CheckKey,
        string State,
        string Feedback,
        string RecommendedNextAction);

    /// <summary>
    /// One copied image. It is serialized into the report's imageReviewArtifacts array, whose
    /// length catalog discovery takes as the image count.
    /// </summary>
    private sealed record SelfDogfoodImageArtifact(
        string SourceKind,
        string FileName,
        string ReviewPath,
        long Length,
        string LastWriteUtc,
        string EvaluationState,
        string EvaluationSummary,
        int Width,
        int Height);

    /// <summary>
    /// One catalog row. Its positional properties serialize to the camel-case keys that
    /// LoadImageReviewCatalogEntries reads back, so they must be renamed together.
    /// </summary>
    private sealed record ImageReviewCatalogEntry(
        string FeedbackId,
        string GeneratedUtc,
        string OverallVerdict,
        string NextAction,
        int ImageArtifactCount,
        string ImageEvaluationState,
        string ImageEvaluationSummary,
        string ImageGalleryPath,
        string ReportPath,
        string ImageReviewFolder,
        string ReviewBundleIndexPath,
        string ImageEvaluationNotePath,
        string ReleaseReviewSummaryPath);

    /// <summary>
    /// What the parent reports having shown, written for the child to pick up. Receiving any
    /// parseable instance is what the child treats as confirmation.
    /// </summary>
    private sealed record ParentDisplayFeedback
    {
        public string Schema { get; init; } = "galdevo.connect.self-dogfood.parent-display.v1";

        public string FeedbackId { get; init; } = string.Empty;

        public string GeneratedUtc { get; init; } = string.Empty;

        public int ParentProcessId { get; init; }

        public int ChildProcessId { get; init; }

        public string Status { get; init; } = string.Empty;

        public string Summary { get; init; } = string.Empty;

        public string NextAction { get; init; } = string.Empty;
    }
}
