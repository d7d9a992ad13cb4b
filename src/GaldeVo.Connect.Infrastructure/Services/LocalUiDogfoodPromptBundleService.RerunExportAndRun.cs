/*
 * Turns a completed prompt run into a bundle that re-queues only its failed prompts, writes
 * bundles to disk, runs a bundle into a report plus run artifacts, and turns one prompt's
 * structured JSON reply, or a failure, into a per-prompt result. The rerun builder matches run
 * results to the source bundle's queue and to the current shell route catalog, then renumbers the
 * kept prompts from 1 and links each to the next through nextPromptId. Export and run each
 * serialize text, hash its exact UTF-8 bytes with SHA-256, write it to a GUID-suffixed temporary
 * file, and atomically move it into place under the root directory's UxDogfood folder. Every
 * timestamp comes from the injected clock and must carry a zero offset.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Builds, exports, and runs a queue of local UI dogfood prompts.
/// </summary>
public sealed partial class LocalUiDogfoodPromptBundleService : ILocalUiDogfoodPromptBundleService
{
    /// <summary>
    /// Builds the rerun bundle from the source bundle and its run result. The source bundle must
    /// hold every prompt that failed, and every route those prompts use must still be registered in
    /// the shell catalog. If either condition is broken, it throws before returning anything, so
    /// there is never a partial bundle.
    /// </summary>
    public LocalUiDogfoodPromptBundleSnapshot BuildFailedPromptRerunBundle(
        LocalUiDogfoodPromptBundleSnapshot sourceSnapshot,
        LocalUiDogfoodPromptBundleRunResult runResult)
    {
        // The source queue is needed to recover each failed prompt's persona, task, route and
        // expected signals, because a run result carries only the prompt id and the lane outcomes.
        if (sourceSnapshot.PromptCount == 0)
        {
            throw new ArgumentException("A failed-prompt rerun bundle requires a source prompt bundle.", nameof(sourceSnapshot));
        }

        // Both counts are checked: a result with a nonzero PromptCount but an empty PromptResults
        // list is still rejected, since there would be nothing to filter.
        if (runResult.PromptCount == 0 || runResult.PromptResults.Count == 0)
        {
            throw new ArgumentException("A failed-prompt rerun bundle requires a completed prompt run.", nameof(runResult));
        }

        // This single clock reading drives the report file date, the bundle id and GeneratedUtc,
        // so all three agree.
        var generatedUtc = clock.UtcNow();
        // A nonzero offset makes the call throw instead of quietly converting the time. This keeps
        // the formatted id and file name identical to the stored GeneratedUtc.
        if (generatedUtc.Offset != TimeSpan.Zero)
        {
            throw new InvalidOperationException("UI dogfood prompt rerun bundle timestamps must use UTC offsets.");
        }

        // Keeps only the results for which HasFailedLane returns true, ordered by their original
        // queue position. This order fixes the new positions: failures at source positions 3 and 7
        // become rerun positions 1 and 2.
        var failedResults = runResult.PromptResults
            .Where(HasFailedLane)
            .OrderBy(result => result.QueuePosition)
            .ToList();
        // The date has day precision only, so every rerun generated on the same UTC day names the
        // same report file.
        var bundleDate = generatedUtc.UtcDateTime
            .ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        var resultReportFileName = "report-rerun-" + bundleDate + ".txt";
        // When nothing failed, the method still returns a valid bundle, with an empty queue and a
        // contract hash computed over an empty list. Unlike the normal path, ExpectedRouteCount is
        // copied from the source bundle, because the shell catalog is never read here.
        if (failedResults.Count == 0)
        {
            return new LocalUiDogfoodPromptBundleSnapshot
            {
                PromptBundleId = "galdevo.ui-dogfood.prompt-rerun." + generatedUtc.UtcDateTime
                    .ToString("yyyyMMddTHHmmssZ", CultureInfo.InvariantCulture),
                PromptContractSha256 = ComputePromptContractSha256(Array.Empty<LocalUiDogfoodPromptQueueItem>()),
                PromptBundleVersion = "1.1",
                BundleKind = "failed-prompt-rerun",
                SourceRunId = runResult.RunId,
                GeneratedUtc = generatedUtc,
                RequestedPromptCount = 0,
                ExpectedRouteCount = sourceSnapshot.ExpectedRouteCount,
                ResultReportFileName = resultReportFileName,
                PromptQueue = Array.Empty<LocalUiDogfoodPromptQueueItem>(),
                PromptReadinessChecks = Array.Empty<LocalUiDogfoodPromptReadinessItem>(),
                PromptRouteCoverage = Array.Empty<LocalUiDogfoodPromptCoverageItem>(),
                PromptExperienceCoverage = Array.Empty<LocalUiDogfoodPromptCoverageItem>()
            };
        }

        // ToDictionary throws if two source prompts share a PromptId, or if two catalog routes
        // share a RouteKey. Lookups use ordinal comparison, so ids that differ only in case are
        // distinct.
        var sourcePromptsById = sourceSnapshot.PromptQueue
            .ToDictionary(prompt => prompt.PromptId, StringComparer.Ordinal);
        // Routes come from the live shell catalog rather than the source bundle. A route removed
        // since the source run therefore stops the rebuild.
        var shellSnapshot = shellCatalogService.GetSnapshot();
        var routesByKey = shellSnapshot.Routes.ToDictionary(route => route.RouteKey, StringComparer.Ordinal);
        var prompts = new List<LocalUiDogfoodPromptQueueItem>(failedResults.Count);
        for (var index = 0; index < failedResults.Count; index++)
        {
            var result = failedResults[index];
            if (!sourcePromptsById.TryGetValue(result.PromptId, out var sourcePrompt))
            {
                throw new InvalidOperationException(
                    "Failed-prompt rerun source bundle is missing prompt '" + result.PromptId + "'.");
            }

            if (!routesByKey.TryGetValue(sourcePrompt.RouteKey, out var route))
            {
                throw new InvalidOperationException(
                    "Failed-prompt rerun route is no longer registered: '" + sourcePrompt.RouteKey + "'.");
            }

            // Positions are 1-based and contiguous, whatever gaps the failed prompts had in the
            // source queue.
            var queuePosition = index + 1;
            var promptId = CreateRerunPromptId(queuePosition, sourcePrompt.PromptId);
            // The next id is built with the same function and the arguments the next iteration
            // will use (position index + 2 and that result's source id), so the chain always
            // links. For example, with two failures the first points to CreateRerunPromptId(2,
            // secondId) and the second gets "END".
            var nextPromptId = index + 1 == failedResults.Count
                ? "END"
                : CreateRerunPromptId(index + 2, failedResults[index + 1].PromptId);
            // The template is rebuilt from the source prompt's own fields. Only its identifier is
            // new: it is "rerun-" plus the sanitized experience area, and the last argument is
            // empty.
            var template = new DogfoodPromptTemplate(
                "rerun-" + Sanitize(sourcePrompt.ExperienceArea),
                sourcePrompt.Persona,
                sourcePrompt.ExperienceArea,
                sourcePrompt.Task,
                sourcePrompt.ExpectedAction,
                sourcePrompt.RequiresPlainLanguage,
                string.Empty);
            var prompt = BuildPrompt(
                queuePosition,
                promptId,
                nextPromptId,
                resultReportFileName,
                route,
                template);
            // The with-expression keeps BuildPrompt's structural fields but replaces the expected
            // signals, evidence targets, prompt text, response contract and response template. As
            // a result, the rerun checks the same UI signals and evidence as the original prompt,
            // and its text can include the earlier failure from result.
            prompts.Add(prompt with
            {
                ExpectedUiSignals = sourcePrompt.ExpectedUiSignals,
                ExpectedUiEvidenceTargets = sourcePrompt.ExpectedUiEvidenceTargets,
                PromptText = BuildRerunPromptText(
                    promptId,
                    nextPromptId,
                    resultReportFileName,
                    sourcePrompt,
                    result),
                RequiredResponseContract =
                    "Re-run failed prompt '" + result.PromptId + "', return one JSON object matching StructuredResponseSchemaJson, " +
                    "and append one line to " + resultReportFileName + " with promptId, functionalityPass, functionalityIssues, clarityPass, clarityIssues, easyToFindPass, easyToFindIssues, easyToUnderstandPass, easyToUnderstandIssues, easyToDoPass, easyToDoIssues, " +
                    "observedUiSignals, missingUiSignals, observedUiEvidenceTargets, missingUiEvidenceTargets, fixRecommendations, and nextPromptId. " +
                    "For any failed lane, issue text must name the concrete problem and must not be none, n/a, ok, passed, or blank.",
                StructuredResponseTemplateJson = BuildStructuredResponseTemplateJson(
                    promptId,
                    nextPromptId,
                    sourcePrompt.ExpectedUiSignals,
                    sourcePrompt.ExpectedUiEvidenceTargets)
            });
        }

        // The contract hash is computed over the final prompts after the with-overrides, so it
        // covers the rerun-specific text and templates.
        return new LocalUiDogfoodPromptBundleSnapshot
        {
            PromptBundleId = "galdevo.ui-dogfood.prompt-rerun." + generatedUtc.UtcDateTime
                .ToString("yyyyMMddTHHmmssZ", CultureInfo.InvariantCulture),
            PromptContractSha256 = ComputePromptContractSha256(prompts),
            PromptBundleVersion = "1.1",
            BundleKind = "failed-prompt-rerun",
            SourceRunId = runResult.RunId,
            GeneratedUtc = generatedUtc,
            RequestedPromptCount = prompts.Count,
            ExpectedRouteCount = routesByKey.Count,
            ResultReportFileName = resultReportFileName,
            PromptQueue = prompts,
            PromptReadinessChecks = BuildPromptReadinessChecks(
                prompts,
                prompts.Count,
                routesByKey.Count,
                "failed-prompt-rerun"),
            PromptRouteCoverage = BuildPromptRouteCoverage(prompts),
            PromptExperienceCoverage = BuildPromptExperienceCoverage(prompts)
        };
    }

    /// <summary>
    /// Returns true only when the schema text contains all ten lane field names, a pass flag and an
    /// issues field for each of the five lanes. It is a plain ordinal substring test on the JSON
    /// string and does not parse it.
    /// </summary>
    private static bool PromptHasFiveLaneContract(LocalUiDogfoodPromptQueueItem prompt)
    {
        return prompt.StructuredResponseSchemaJson.Contains("functionalityPass", StringComparison.Ordinal)
            && prompt.StructuredResponseSchemaJson.Contains("functionalityIssues", StringComparison.Ordinal)
            && prompt.StructuredResponseSchemaJson.Contains("clarityPass", StringComparison.Ordinal)
            && prompt.StructuredResponseSchemaJson.Contains("clarityIssues", StringComparison.Ordinal)
            && prompt.StructuredResponseSchemaJson.Contains("easyToFindPass", StringComparison.Ordinal)
            && prompt.StructuredResponseSchemaJson.Contains("easyToFindIssues", StringComparison.Ordinal)
            && prompt.StructuredResponseSchemaJson.Contains("easyToUnderstandPass", StringComparison.Ordinal)
            && prompt.StructuredResponseSchemaJson.Contains("easyToUnderstandIssues", StringComparison.Ordinal)
            && prompt.StructuredResponseSchemaJson.Contains("easyToDoPass", StringComparison.Ordinal)
            && prompt.StructuredResponseSchemaJson.Contains("easyToDoIssues", StringComparison.Ordinal);
    }

    /// <summary>
    /// Writes the snapshot as indented or compact JSON, depending on the shared JsonOptions, to
    /// UxDogfood/PromptBundles under the root directory. It returns the final path, the file name
    /// and a hash of the written bytes.
    /// </summary>
    public async Task<LocalUiDogfoodPromptBundleExportResult> ExportPromptBundleAsync(
        LocalUiDogfoodPromptBundleSnapshot snapshot,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // An empty bundle is refused, even though BuildFailedPromptRerunBundle can return one when
        // no prompt failed.
        if (snapshot.PromptCount == 0)
        {
            throw new ArgumentException("A UI dogfood prompt bundle export requires at least one queued prompt.", nameof(snapshot));
        }

        var directory = Path.Combine(pathProvider.GetRootDirectory(), "UxDogfood", "PromptBundles");
        fileSystem.CreateDirectory(directory);
        // The file name comes from the snapshot's GeneratedUtc, not from the current time.
        // Exporting the same snapshot twice therefore targets the same path and replaces the
        // earlier file.
        var timestamp = snapshot.GeneratedUtc.UtcDateTime
            .ToString("yyyyMMddTHHmmssZ", CultureInfo.InvariantCulture);
        var bundleFileName = "local-ui-dogfood-prompt-bundle-" + timestamp + ".json";
        var bundlePath = Path.Combine(directory, bundleFileName);
        // The temporary file sits in the same directory as the target, with a random GUID suffix,
        // so concurrent exports never write the same temporary file.
        var temporaryPath = bundlePath + "." + Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture) + ".tmp";
        // The trailing newline is part of the hashed text. BundleSha256 is computed over exactly
        // the bytes written to disk, so it matches a hash of the final file.
        var json = JsonSerializer.Serialize(snapshot, JsonOptions) + Environment.NewLine;
        var sha256 = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(json))).ToLowerInvariant();

        // The await using block closes the stream before AtomicReplaceAsync runs, so the
        // replacement sees a fully written file. If the write throws or is cancelled, the target
        // is left untouched.
        await using (var stream = fileSystem.OpenCreate(temporaryPath))
        {
            var bytes = Encoding.UTF8.GetBytes(json);
            await stream.WriteAsync(bytes, cancellationToken).ConfigureAwait(false);
        }

        await fileSystem.AtomicReplaceAsync(temporaryPath, bundlePath, cancellationToken)
            .ConfigureAwait(false);

        return new LocalUiDogfoodPromptBundleExportResult
        {
            BundlePath = bundlePath,
            BundleFileName = bundleFileName,
            BundleSha256 = sha256,
            Snapshot = snapshot
        };
    }

    /// <summary>
    /// Produces a preview run from the snapshot's queue. It writes the report text under
    /// UxDogfood/PromptReports, builds counts, a fix queue, intake checks and scorecards, and
    /// returns whatever PersistRunArtifactsAsync returns for the assembled result.
    /// </summary>
    public async Task<LocalUiDogfoodPromptBundleRunResult> RunPromptBundleAsync(
        LocalUiDogfoodPromptBundleSnapshot snapshot,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (snapshot.PromptCount == 0)
        {
            throw new ArgumentException("A UI dogfood prompt bundle run requires at least one queued prompt.", nameof(snapshot));
        }

        var startedUtc = clock.UtcNow();
        if (startedUtc.Offset != TimeSpan.Zero)
        {
            throw new InvalidOperationException("UI dogfood prompt bundle run timestamps must use UTC offsets.");
        }

        var runTimestamp = startedUtc.UtcDateTime
            .ToString("yyyyMMddTHHmmssZ", CultureInfo.InvariantCulture);
        // GetFileName removes any directory part from the snapshot's report name, so the report
        // always lands inside PromptReports. A blank result falls back to a report name dated with
        // the run's start day.
        var reportFileName = Path.GetFileName(snapshot.ResultReportFileName);
        if (string.IsNullOrWhiteSpace(reportFileName))
        {
            reportFileName = "report-" + startedUtc.UtcDateTime
                .ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".txt";
        }

        // Results are built in queue-position order, so the report lines, the fix queue and the
        // scorecards all follow the same order.
        var results = snapshot.PromptQueue
            .OrderBy(prompt => prompt.QueuePosition)
            .Select(BuildPromptRunResult)
            .ToList();
        var fixQueue = BuildFixQueue(results, reportFileName);
        // The report holds one line per prompt joined with the platform newline, plus a trailing
        // newline. The SHA-256 is taken over those exact UTF-8 bytes, which are also the bytes
        // written.
        var reportText = string.Join(
            Environment.NewLine,
            results.Select(result => result.ReportLine)) + Environment.NewLine;
        var reportSha256 = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(reportText))).ToLowerInvariant();
        var reportDirectory = Path.Combine(pathProvider.GetRootDirectory(), "UxDogfood", "PromptReports");
        fileSystem.CreateDirectory(reportDirectory);
        var reportPath = Path.Combine(reportDirectory, reportFileName);
        var temporaryPath = reportPath + "." + Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture) + ".tmp";
        await using (var stream = fileSystem.OpenCreate(temporaryPath))
        {
            var bytes = Encoding.UTF8.GetBytes(reportText);
            await stream.WriteAsync(bytes, cancellationToken).ConfigureAwait(false);
        }

        await fileSystem.AtomicReplaceAsync(temporaryPath, reportPath, cancellationToken)
            .ConfigureAwait(false);
        // The completion time is read after the report is on disk, so the span from StartedUtc to
        // CompletedUtc includes the write. The offset check is repeated because it is a separate
        // clock reading.
        var completedUtc = clock.UtcNow();
        if (completedUtc.Offset != TimeSpan.Zero)
        {
            throw new InvalidOperationException("UI dogfood prompt bundle run timestamps must use UTC offsets.");
        }

        var result = new LocalUiDogfoodPromptBundleRunResult
        {
            PromptBundleId = snapshot.PromptBundleId,
            RunId = "galdevo.ui-dogfood.prompt-run." + runTimestamp,
            RunKind = "preview-report",
            StartedUtc = startedUtc,
            CompletedUtc = completedUtc,
            PromptCount = results.Count,
            FunctionalityPassedCount = results.Count(result => result.FunctionalityPass),
            ClarityPassedCount = results.Count(result => result.ClarityPass),
            EasyToFindPassedCount = results.Count(result => result.EasyToFindPass),
            EasyToUnderstandPassedCount = results.Count(result => result.EasyToUnderstandPass),
            EasyToDoPassedCount = results.Count(result => result.EasyToDoPass),
            FailedPromptCount = results.Count(HasFailedLane),
            ReportFileName = reportFileName,
            ReportPath = reportPath,
            ReportSha256 = reportSha256,
            PromptResults = results,
            FixQueue = fixQueue,
            ResultIntakeChecks = BuildResultIntakeChecks(
                snapshot,
                results,
                fixQueue,
                reportFileName,
                reportSha256,
                "preview-report"),
            RouteScorecards = BuildRouteScorecards(results, fixQueue),
            LaneScorecards = BuildLaneScorecards(results, fixQueue)
        };

        return await PersistRunArtifactsAsync(
            result,
            "local-ui-dogfood-prompt-run-" + runTimestamp + ".json",
            "local-ui-dogfood-fix-handoff-" + runTimestamp + ".md",
            "local-ui-dogfood-codex-intake-" + runTimestamp + ".md",
            cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Validates one structured reply against its queued prompt and converts it into a run result.
    /// Checks run in a fixed order, and the first failure decides the exception: ArgumentException
    /// for blank input, FormatException for shape or content problems, and
    /// InvalidOperationException for id mismatches.
    /// </summary>
    public LocalUiDogfoodPromptRunItemResult CreatePromptRunResultFromStructuredResponse(
        LocalUiDogfoodPromptQueueItem prompt,
        string responseJson)
    {
        ArgumentNullException.ThrowIfNull(prompt);
        if (string.IsNullOrWhiteSpace(responseJson))
        {
            throw new ArgumentException("A structured UI dogfood prompt response is required.", nameof(responseJson));
        }

        // JsonDocument.Parse throws on malformed JSON before any field is read. The document is
        // disposed at the end of the method, after all values have been copied out.
        using var document = JsonDocument.Parse(responseJson);
        if (document.RootElement.ValueKind != JsonValueKind.Object)
        {
            throw new FormatException("A structured UI dogfood prompt response must be a JSON object.");
        }

        var root = document.RootElement;
        // The property set is validated before any value is read, so an unexpected or missing
        // property is caught ahead of the individual field reads.
        ValidateStructuredResponsePropertySet(root);
        var responsePromptId = ReadRequiredString(root, "promptId");
        // Both ids must match the queued prompt exactly (ordinal). A reply to a different prompt,
        // or one that breaks the nextPromptId chain, is rejected instead of being recorded.
        if (!string.Equals(responsePromptId, prompt.PromptId, StringComparison.Ordinal))
        {
            throw new InvalidOperationException(
                "Structured UI dogfood response promptId did not match the queued prompt.");
        }

        var nextPromptId = ReadRequiredString(root, "nextPromptId");
        if (!string.Equals(nextPromptId, prompt.NextPromptId, StringComparison.Ordinal))
        {
            throw new InvalidOperationException(
                "Structured UI dogfood response nextPromptId did not match the queued prompt.");
        }

        var functionalityPass = ReadRequiredBool(root, "functionalityPass");
        var clarityPass = ReadRequiredBool(root, "clarityPass");
        var easyToFindPass = ReadRequiredBool(root, "easyToFindPass");
        var easyToUnderstandPass = ReadRequiredBool(root, "easyToUnderstandPass");
        var easyToDoPass = ReadRequiredBool(root, "easyToDoPass");
        var functionalityIssues = ReadRequiredString(root, "functionalityIssues");
        var clarityIssues = ReadRequiredString(root, "clarityIssues");
        var easyToFindIssues = ReadRequiredString(root, "easyToFindIssues");
        var easyToUnderstandIssues = ReadRequiredString(root, "easyToUnderstandIssues");
        var easyToDoIssues = ReadRequiredString(root, "easyToDoIssues");
        // Each lane has a pass flag and an issue text. Issue text is checked only for lanes whose
        // flag is false, so a passing lane can carry any text.
        if (!AllFailedLanesHaveActionableIssues(
                functionalityPass,
                functionalityIssues,
                clarityPass,
                clarityIssues,
                easyToFindPass,
                easyToFindIssues,
                easyToUnderstandPass,
                easyToUnderstandIssues,
                easyToDoPass,
                easyToDoIssues))
        {
            throw new FormatException(
                "Structured UI dogfood response failed lanes must include actionable issue text.");
        }

        var observedUiSignals = ReadRequiredStringArray(root, "observedUiSignals");
        var missingUiSignals = ReadRequiredStringArray(root, "missingUiSignals");
        var observedUiEvidenceTargets = ReadRequiredStringArray(root, "observedUiEvidenceTargets");
        var missingUiEvidenceTargets = ReadRequiredStringArray(root, "missingUiEvidenceTargets");
        // The expected signals and the evidence targets come from the queued prompt, not from the
        // reply. Both reported lists are checked against the prompt's expectations by
        // ResultCoversExpectedItems.
        if (!ResultCoversExpectedItems(prompt.ExpectedUiSignals, observedUiSignals, missingUiSignals))
        {
            throw new FormatException(
                "Structured UI dogfood response must classify every expected UI signal as observed or missing, not both.");
        }

        if (!ResultCoversExpectedItems(
                prompt.ExpectedUiEvidenceTargets,
                observedUiEvidenceTargets,
                missingUiEvidenceTargets))
        {
            throw new FormatException(
                "Structured UI dogfood response must classify every expected UI evidence target as observed or missing, not both.");
        }

        var fixRecommendations = ReadRequiredStringArray(root, "fixRecommendations");
        // An empty recommendation array is rejected even when all five lanes pass.
        if (fixRecommendations.Count == 0)
        {
            throw new FormatException(
                "Structured UI dogfood response must include at least one fix recommendation.");
        }

        // The final false marks a result that came from a parsed reply;
        // CreatePromptRunResultFromFailure passes true at the same position.
        return CreatePromptRunResult(
            prompt,
            functionalityPass,
            functionalityIssues,
            clarityPass,
            clarityIssues,
            easyToFindPass,
            easyToFindIssues,
            easyToUnderstandPass,
            easyToUnderstandIssues,
            easyToDoPass,
            easyToDoIssues,
            observedUiSignals,
            missingUiSignals,
            observedUiEvidenceTargets,
            missingUiEvidenceTargets,
            fixRecommendations,
            nextPromptId,
            false);
    }

    /// <summary>
    /// Builds a result for a prompt whose reply could not be used. All five lanes are marked
    /// failed, no signals or evidence targets are observed, and every expected signal and target is
    /// reported missing.
    /// </summary>
    public LocalUiDogfoodPromptRunItemResult CreatePromptRunResultFromFailure(
        LocalUiDogfoodPromptQueueItem prompt,
        string? functionalityIssue,
        string? clarityIssue,
        IReadOnlyList<string>? fixRecommendations)
    {
        ArgumentNullException.ThrowIfNull(prompt);
        var effectiveFunctionalityIssue = string.IsNullOrWhiteSpace(functionalityIssue)
            ? "The local model provider did not complete this dogfood prompt."
            : functionalityIssue;
        var effectiveClarityIssue = string.IsNullOrWhiteSpace(clarityIssue)
            ? "The result was not clear enough to score ease-of-use."
            : clarityIssue;
        // The caller supplies only a functionality issue and a clarity issue. A non-blank
        // clarityIssue is reused as the issue text for the find, understand and do lanes, and each
        // of those lanes has its own default only when clarityIssue is blank.
        var effectiveEasyToFindIssue = string.IsNullOrWhiteSpace(clarityIssue)
            ? "The result did not prove the action was easy to find."
            : clarityIssue;
        var effectiveEasyToUnderstandIssue = string.IsNullOrWhiteSpace(clarityIssue)
            ? "The result did not prove the action was easy to understand."
            : clarityIssue;
        var effectiveEasyToDoIssue = string.IsNullOrWhiteSpace(clarityIssue)
            ? "The result did not prove the action was easy to do."
            : clarityIssue;
        // A null or empty list falls back to a single default recommendation, so a failure result
        // always carries at least one, as the structured path also requires.
        var effectiveFixRecommendations = fixRecommendations is { Count: > 0 }
            ? fixRecommendations
            : new[] { "Repair the UI route so this dogfood prompt passes on the next full run." };
        return CreatePromptRunResult(
            prompt,
            false,
            effectiveFunctionalityIssue,
            false,
            effectiveClarityIssue,
            false,
            effectiveEasyToFindIssue,
            false,
            effectiveEasyToUnderstandIssue,
            false,
            effectiveEasyToDoIssue,
            Array.Empty<string>(),
            prompt.ExpectedUiSignals,
            Array.Empty<string>(),
            prompt.ExpectedUiEvidenceTargets,
            effectiveFixRecommendations,
            prompt.NextPromptId,
            true);
    }
}
