/*
 * Saves and imports the results of UI dogfood prompt runs under the app root's UxDogfood folder.
 * PersistPromptRunResultsAsync checks provider results against the snapshot's prompt queue, writes
 * a text report and builds a run result. ImportPromptReportAsync reads a returned report from an
 * app-local path and parses it into the same run result shape. Both pass that result to
 * PersistRunArtifactsAsync, which writes a fix handoff, the run JSON and an intake packet, each
 * through a temporary file and an atomic replace, and records a SHA-256 of each. The checkpoint
 * methods save and reload the cumulative results of a partial run, keyed by the sanitized run
 * kind, and both read from the shared clock, fileSystem and pathProvider.
 */
using System.Globalization;
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed partial class LocalUiDogfoodPromptBundleService : ILocalUiDogfoodPromptBundleService
{
    /// <summary>
    /// Each result must name a prompt from the snapshot queue, and no prompt may appear twice, but
    /// a queued prompt may have no result. Results are sorted by QueuePosition before the report,
    /// counts and scorecards are built, so everything downstream follows queue order rather than
    /// input order.
    /// </summary>
    public async Task<LocalUiDogfoodPromptBundleRunResult> PersistPromptRunResultsAsync(
        LocalUiDogfoodPromptBundleSnapshot snapshot,
        IReadOnlyList<LocalUiDogfoodPromptRunItemResult> results,
        string runKind,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (snapshot.PromptCount == 0)
        {
            throw new ArgumentException(
                "A UI dogfood provider run requires a source prompt bundle.",
                nameof(snapshot));
        }

        if (results.Count == 0)
        {
            throw new ArgumentException(
                "A UI dogfood provider run requires at least one prompt result.",
                nameof(results));
        }

        // The comparison is ordinal, so prompt IDs that differ only in letter case count as
        // different prompts.
        var knownPromptIds = snapshot.PromptQueue
            .Select(prompt => prompt.PromptId)
            .ToHashSet(StringComparer.Ordinal);
        var acceptedPromptIds = new HashSet<string>(StringComparer.Ordinal);
        foreach (var result in results)
        {
            if (!knownPromptIds.Contains(result.PromptId))
            {
                throw new InvalidOperationException(
                    $"UI dogfood provider run result includes unknown prompt '{result.PromptId}'.");
            }

            // HashSet.Add returns false on the second sighting of an ID, which is how duplicates
            // are detected after the unknown-ID check has passed.
            if (!acceptedPromptIds.Add(result.PromptId))
            {
                throw new InvalidOperationException(
                    $"UI dogfood provider run result includes duplicate prompt '{result.PromptId}'.");
            }
        }

        // A non-zero offset is rejected rather than converted, so the StartedUtc stored in the
        // result always carries a zero offset.
        var startedUtc = clock.UtcNow();
        if (startedUtc.Offset != TimeSpan.Zero)
        {
            throw new InvalidOperationException(
                "UI dogfood provider run timestamps must use UTC offsets.");
        }

        // The stamp has one-second resolution, so two runs of the same kind started in the same
        // second get the same RunId and the same artifact file names.
        var runTimestamp = startedUtc.UtcDateTime.ToString(
            "yyyyMMddTHHmmssZ",
            CultureInfo.InvariantCulture);
        // A blank run kind falls back to "model-run" here, while the checkpoint methods fall back
        // to "unknown".
        var safeRunKind = string.IsNullOrWhiteSpace(runKind)
            ? "model-run"
            : Sanitize(runKind); 
        // Path.GetFileName drops any directory part of the snapshot's name, so the report lands
        // directly in PromptReports. The fallback name holds only the UTC date, so runs on the
        // same day without a report name write to one file, and the later run replaces the earlier
        // one.
        var reportFileName = Path.GetFileName(snapshot.ResultReportFileName);
        if (string.IsNullOrWhiteSpace(reportFileName))
        {
            reportFileName =
                "report-" + startedUtc.UtcDateTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".txt";
        }
        // Each sorted result is passed through StampPromptRunKind with the sanitized kind before
        // any count or report line is taken from it.
        var orderedResults = results
            .OrderBy(result => result.QueuePosition)
            .Select(result => StampPromptRunKind(result, safeRunKind))
            .ToList();
        // The one fix queue built here is reused by the intake checks and by both scorecard
        // builders.
        var fixQueue = BuildFixQueue(orderedResults, reportFileName);
        // The report is one ReportLine per result, in queue order, with a trailing newline. For
        // example, two results give line1, NewLine, line2, NewLine. The hash is taken over the
        // UTF-8 bytes of this exact string, so it matches the bytes written below.
        var reportContent = string.Join(Environment.NewLine, orderedResults.Select(result => result.ReportLine)) + Environment.NewLine;
        var reportSha256 = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(reportContent))).ToLowerInvariant();
        var directory = Path.Combine(
            pathProvider.GetRootDirectory(),
            "UxDogfood",
            "PromptReports");
        fileSystem.CreateDirectory(directory);

        var reportPath = Path.Combine(directory, reportFileName);
        // The temporary name adds a 32-digit GUID in "N" format beside the target, so writers
        // running at the same time do not share a temporary file.
        var temporaryPath =
            reportPath + "." + Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture) + ".tmp";
        // The stream is disposed when this block ends, so all bytes are written and the file is
        // closed before AtomicReplaceAsync moves it into place.
        await using (var stream = fileSystem.OpenCreate(temporaryPath))
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(reportContent);
            await stream.WriteAsync(bytes, cancellationToken).ConfigureAwait(false);
        }

        await fileSystem.AtomicReplaceAsync(temporaryPath, reportPath, cancellationToken)
            .ConfigureAwait(false);

        // The completion time is read after the report is in place. If this offset check throws,
        // the report file stays on disk but no run artifacts are written.
        var completedUtc = clock.UtcNow();
        if (completedUtc.Offset != TimeSpan.Zero)
        {
            throw new InvalidOperationException(
                "UI dogfood provider run completion timestamps must use UTC offsets.");
        }

        // The lane pass counts are independent, so a result can count toward several of them.
        // FailedPromptCount counts results for which HasFailedLane is true.
        var runResult = new LocalUiDogfoodPromptBundleRunResult
        {
            PromptBundleId = snapshot.PromptBundleId,
            RunId = "galdevo.ui-dogfood.prompt-" + safeRunKind + "." + runTimestamp,
            RunKind = safeRunKind,
            StartedUtc = startedUtc,
            CompletedUtc = completedUtc,
            PromptCount = orderedResults.Count,
            FunctionalityPassedCount = orderedResults.Count(result => result.FunctionalityPass),
            ClarityPassedCount = orderedResults.Count(result => result.ClarityPass),
            EasyToFindPassedCount = orderedResults.Count(result => result.EasyToFindPass),
            EasyToUnderstandPassedCount = orderedResults.Count(result => result.EasyToUnderstandPass),
            EasyToDoPassedCount = orderedResults.Count(result => result.EasyToDoPass),
            FailedPromptCount = orderedResults.Count(HasFailedLane),
            ReportFileName = reportFileName,
            ReportPath = reportPath,
            ReportSha256 = reportSha256
,
            PromptResults = orderedResults,
            FixQueue = fixQueue,
            ResultIntakeChecks = BuildResultIntakeChecks(
                snapshot,
                orderedResults,
                fixQueue,
                reportFileName,
                reportSha256,
                safeRunKind),
            RouteScorecards = BuildRouteScorecards(orderedResults, fixQueue),
            LaneScorecards = BuildLaneScorecards(orderedResults, fixQueue)
        };
        // All three artifact names carry the same run kind and timestamp, so the files of one run
        // can be matched to each other.
        return await PersistRunArtifactsAsync(
            runResult,
            "local-ui-dogfood-prompt-" + safeRunKind + "-" + runTimestamp + ".json",
            "local-ui-dogfood-fix-handoff-" + safeRunKind + "-" + runTimestamp + ".md",
            "local-ui-dogfood-codex-intake-" + safeRunKind + "-" + runTimestamp + ".md",
            cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Merges this chunk of results with the results already saved for the same run kind, then
    /// rewrites the single checkpoint file for that kind.
    /// </summary>
    public async Task<LocalUiDogfoodPromptRunCheckpoint> PersistPromptRunCheckpointAsync(
        LocalUiDogfoodPromptBundleSnapshot snapshot,
        IReadOnlyList<LocalUiDogfoodPromptRunItemResult> results,
        string runKind,
        int runTargetCount,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        ArgumentNullException.ThrowIfNull(results);
        cancellationToken.ThrowIfCancellationRequested();

        if (snapshot.PromptCount == 0)
        {
            throw new ArgumentException(
                "A prompt run checkpoint requires a source prompt bundle.",
                nameof(snapshot));
        }

        // Sorting by QueuePosition happens before the empty check and before the merge, so the
        // chunk reaches the merge in queue order.
        var orderedResults = results.OrderBy(result => result.QueuePosition).ToList();
        if (orderedResults.Count == 0)
        {
            throw new ArgumentException(
                "A prompt run checkpoint requires at least one completed prompt result.",
                nameof(results));
        }

        var safeRunKind = string.IsNullOrWhiteSpace(runKind)
            ? "unknown"
            : Sanitize(runKind);
        var directory = GetPromptRunCheckpointDirectory();
        fileSystem.CreateDirectory(directory);
        var checkpointPath = GetPromptRunCheckpointPath(safeRunKind);
        // The cumulative list comes from the file at checkpointPath together with this chunk. An
        // empty outcome throws below, which leaves the existing checkpoint file untouched.
        var cumulativeResults = await BuildCumulativeCheckpointResultsAsync(
            snapshot,
            orderedResults,
            safeRunKind,
            checkpointPath,
            cancellationToken).ConfigureAwait(false);
        if (cumulativeResults.Count == 0)
        {
            throw new InvalidOperationException(
                "Prompt run checkpoint did not contain any results compatible with the current prompt contract.");
        }

        // A return of zero is read as "nothing missing". The formula treats queue positions as
        // 1-based. For example, positions 1, 2 and 4 out of 5 prompts give first missing 3, so 2
        // contiguous prompts. If first missing is 1, the result is 0, and Math.Max keeps it from
        // going below zero.
        var firstMissingQueuePosition = FindFirstMissingQueuePosition(cumulativeResults, snapshot.PromptCount);
        var contiguousCompletedPromptCount = firstMissingQueuePosition == 0
            ? snapshot.PromptCount
            : Math.Max(0, firstMissingQueuePosition - 1);
        // The requested target is held between this chunk's size and the bundle size. For example,
        // with 3 results and 5 prompts, a target of 10 becomes 5 and a target of 1 becomes 3.
        // Math.Clamp throws if the chunk holds more results than the bundle has prompts.
        var checkpointRunTargetCount = Math.Clamp(
            runTargetCount,
            orderedResults.Count,
            snapshot.PromptCount);

        // The range fields come from the first and last entries of the cumulative list, which is
        // non-empty because of the check above.
        var lastResult = cumulativeResults[^1];
        var promptContractSha256 = ResolvePromptContractSha256(snapshot);
        // RunTargetCount is always the full prompt count, while the clamped request is stored as
        // ChunkTargetCount.
        var candidate = new LocalUiDogfoodPromptRunCheckpoint
        {
            GeneratedUtc = clock.UtcNow(),
            PromptBundleId = snapshot.PromptBundleId,
            PromptContractSha256 = promptContractSha256,
            AppVersion = appVersion,
            RunKind = safeRunKind,
            SourcePromptCount = snapshot.PromptCount,
            RunTargetCount = snapshot.PromptCount,
            ChunkTargetCount = checkpointRunTargetCount,
            ChunkCompletedPromptCount = orderedResults.Count,
            CompletedPromptCount = cumulativeResults.Count,
            LastPromptId = lastResult.PromptId,
            LastQueuePosition = lastResult.QueuePosition,
            FirstQueuePosition = cumulativeResults[0].QueuePosition,
            FirstMissingQueuePosition = firstMissingQueuePosition,
            ContiguousCompletedPromptCount = contiguousCompletedPromptCount,
            CheckpointPath = checkpointPath,
            PromptResults = cumulativeResults
        };
        // The hash covers the serialized JSON plus its trailing newline, which are the exact bytes
        // written. CheckpointSha256 is set only on the returned copy after serialization, so the
        // file does not contain its own hash.
        var content = JsonSerializer.Serialize(candidate, JsonOptions) + Environment.NewLine;
        var checkpointSha256 = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(content))).ToLowerInvariant();
        var temporaryPath =
            checkpointPath + "." + Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture) + ".tmp";
        await using (var stream = fileSystem.OpenCreate(temporaryPath))
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(content);
            await stream.WriteAsync(bytes, cancellationToken).ConfigureAwait(false);
        }

        await fileSystem.AtomicReplaceAsync(temporaryPath, checkpointPath, cancellationToken)
            .ConfigureAwait(false);

        return candidate with { CheckpointSha256 = checkpointSha256 };
    }

    public async Task<LocalUiDogfoodPromptRunCheckpoint?> LoadPromptRunCheckpointAsync(
        string runKind,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The same sanitizing and "unknown" fallback as the save path are used, so both resolve to
        // the same checkpoint path for a given run kind.
        var safeRunKind = string.IsNullOrWhiteSpace(runKind)
            ? "unknown"
            : Sanitize(runKind);
        var checkpointPath = GetPromptRunCheckpointPath(safeRunKind);
        // A missing file and a JSON null both return null. Malformed JSON makes
        // JsonSerializer.Deserialize throw a JsonException instead.
        if (!fileSystem.FileExists(checkpointPath))
        {
            return null;
        }

        var content = await fileSystem.ReadAllTextAsync(checkpointPath, cancellationToken)
            .ConfigureAwait(false);
        var checkpoint = JsonSerializer.Deserialize<LocalUiDogfoodPromptRunCheckpoint>(content, JsonOptions);
        if (checkpoint is null)
        {
            return null;
        }

        // The hash is taken over the text as read, encoded again as UTF-8. For an unchanged file
        // it equals the value returned when the checkpoint was saved.
        var checkpointSha256 = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(content)))
            .ToLowerInvariant();
        // The path and hash come from the file actually read, replacing whatever values the stored
        // JSON held.
        return checkpoint with
        {
            CheckpointPath = checkpointPath,
            CheckpointSha256 = checkpointSha256
        };
    }

    /// <summary>
    /// Unlike a provider run, an import takes its results from the text of a returned report file
    /// instead of from a results list.
    /// </summary>
    public async Task<LocalUiDogfoodPromptBundleRunResult> ImportPromptReportAsync(
        LocalUiDogfoodPromptBundleSnapshot snapshot,
        string reportPath,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (snapshot.PromptCount == 0)
        {
            throw new ArgumentException(
                "A returned UI dogfood prompt report import requires a source prompt bundle.",
                nameof(snapshot));
        }

        if (string.IsNullOrWhiteSpace(reportPath))
        {
            throw new ArgumentException(
                "A returned UI dogfood prompt report path is required.",
                nameof(reportPath));
        }

        // GetFullPath resolves a relative path against the current directory and collapses any
        // relative segments before the app-local check runs on the result.
        var normalizedReportPath = Path.GetFullPath(reportPath);
        EnsureAppLocalPath(normalizedReportPath);
        if (!fileSystem.FileExists(normalizedReportPath))
        {
            throw new FileNotFoundException(
                "Returned UI dogfood prompt report was not found.",
                normalizedReportPath);
        }

        var importedUtc = clock.UtcNow();
        if (importedUtc.Offset != TimeSpan.Zero)
        {
            throw new InvalidOperationException(
                "UI dogfood prompt report import timestamps must use UTC offsets.");
        }

        var reportContent = await fileSystem.ReadAllTextAsync(normalizedReportPath, cancellationToken)
            .ConfigureAwait(false);
        var reportSha256 = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(reportContent))).ToLowerInvariant();
        var reportFileName = Path.GetFileName(normalizedReportPath);
        // ToDictionary throws an ArgumentException if the snapshot queue holds the same prompt ID
        // twice.
        var knownPromptIds = snapshot.PromptQueue
            .ToDictionary(prompt => prompt.PromptId, StringComparer.Ordinal);
        var importedResults = ParseReturnedPromptReport(reportContent, knownPromptIds);

        // The "model-run-import" kind needs at least one parsed result, and every result's RunKind
        // must satisfy RunKindProvesFullLocalModel. The Count check is needed because All returns
        // true on an empty list, so an empty parse gives "report-import".
        var runKind = importedResults.Count > 0 && importedResults.All(result => RunKindProvesFullLocalModel(result.RunKind))
            ? "model-run-import"
            : "report-import";
        var fixQueue = BuildFixQueue(importedResults, reportFileName);
        var timestamp = importedUtc.UtcDateTime.ToString(
            "yyyyMMddTHHmmssZ",
            CultureInfo.InvariantCulture);
        // StartedUtc and CompletedUtc are both the import time. PromptCount is the number of
        // parsed results, not the size of the bundle.
        var runResult = new LocalUiDogfoodPromptBundleRunResult
        {
            PromptBundleId = snapshot.PromptBundleId,
            RunId = "galdevo.ui-dogfood.prompt-report-import." + timestamp,
            RunKind = runKind,
            StartedUtc = importedUtc,
            CompletedUtc = importedUtc,
            PromptCount = importedResults.Count,
            FunctionalityPassedCount = importedResults.Count(result => result.FunctionalityPass),
            ClarityPassedCount = importedResults.Count(result => result.ClarityPass),
            EasyToFindPassedCount = importedResults.Count(result => result.EasyToFindPass),
            EasyToUnderstandPassedCount = importedResults.Count(result => result.EasyToUnderstandPass),
            EasyToDoPassedCount = importedResults.Count(result => result.EasyToDoPass),
            FailedPromptCount = importedResults.Count(HasFailedLane),
            ReportFileName = reportFileName,
            ReportPath = normalizedReportPath,
            ReportSha256 = reportSha256,
            PromptResults = importedResults,
            FixQueue = fixQueue,
            ResultIntakeChecks = BuildResultIntakeChecks(
                snapshot,
                importedResults,
                fixQueue,
                reportFileName,
                reportSha256,
                runKind),
            RouteScorecards = BuildRouteScorecards(importedResults, fixQueue),
            LaneScorecards = BuildLaneScorecards(importedResults, fixQueue)
        };

        // Import artifact names carry only the timestamp, so two imports in the same second share
        // file names.
        return await PersistRunArtifactsAsync(
            runResult,
            "local-ui-dogfood-prompt-report-import-" + timestamp + ".json",
            "local-ui-dogfood-fix-handoff-" + timestamp + ".md",
            "local-ui-dogfood-codex-intake-" + timestamp + ".md",
            cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Writes the three artifacts in a fixed order: fix handoff, then run JSON, then intake packet.
    /// Each file's hash is added to the record only after that file is written. As a result, the
    /// JSON on disk holds FixHandoffSha256 but neither its own hash nor the packet hash, and only
    /// the returned record carries all three hashes.
    /// </summary>
    private async Task<LocalUiDogfoodPromptBundleRunResult> PersistRunArtifactsAsync(
        LocalUiDogfoodPromptBundleRunResult runResult,
        string runJsonFileName,
        string fixHandoffFileName,
        string codexIntakePacketFileName,
        CancellationToken cancellationToken)
    {
        var runJsonDirectory = Path.Combine(
            pathProvider.GetRootDirectory(),
            "UxDogfood",
            "PromptRuns");
        fileSystem.CreateDirectory(runJsonDirectory);
        var runJsonPath = Path.Combine(runJsonDirectory, runJsonFileName);

        var fixHandoffDirectory = Path.Combine(
            pathProvider.GetRootDirectory(),
            "UxDogfood",
            "FixHandoffs");
        fileSystem.CreateDirectory(fixHandoffDirectory);
        var fixHandoffPath = Path.Combine(fixHandoffDirectory, fixHandoffFileName);

        var codexIntakeDirectory = Path.Combine(
            pathProvider.GetRootDirectory(),
            "UxDogfood",
            "CodexIntakePackets");
        fileSystem.CreateDirectory(codexIntakeDirectory);
        var codexIntakePath = Path.Combine(codexIntakeDirectory, codexIntakePacketFileName);

        // File names and paths are set before any content is built, so the handoff, the JSON and
        // the packet can all refer to them.
        runResult = runResult with
        {
            ResultJsonFileName = runJsonFileName,
            ResultJsonPath = runJsonPath,
            FixHandoffFileName = fixHandoffFileName,
            FixHandoffPath = fixHandoffPath,
            CodexIntakePacketFileName = codexIntakePacketFileName,
            CodexIntakePacketPath = codexIntakePath
        };

        // The handoff is built before any hash exists, so its content carries none of the three
        // artifact hashes.
        var fixHandoffContent = BuildFixHandoff(runResult);
        var fixHandoffSha256 = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(fixHandoffContent))).ToLowerInvariant();
        var fixHandoffTemporaryPath =
            fixHandoffPath + "." + Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture) + ".tmp";
        await using (var stream = fileSystem.OpenCreate(fixHandoffTemporaryPath))
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(fixHandoffContent);
            await stream.WriteAsync(bytes, cancellationToken).ConfigureAwait(false);
        }

        await fileSystem.AtomicReplaceAsync(fixHandoffTemporaryPath, fixHandoffPath, cancellationToken)
            .ConfigureAwait(false);

        runResult = runResult with
        {
            FixHandoffSha256 = fixHandoffSha256
        };

        // The JSON is serialized after FixHandoffSha256 is added but before its own hash exists.
        var runJsonContent = JsonSerializer.Serialize(
            runResult,
            JsonOptions) + Environment.NewLine;
        var runJsonSha256 = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(runJsonContent))).ToLowerInvariant();
        var runJsonTemporaryPath =
            runJsonPath + "." + Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture) + ".tmp";
        await using (var stream = fileSystem.OpenCreate(runJsonTemporaryPath))
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(runJsonContent);
            await stream.WriteAsync(bytes, cancellationToken).ConfigureAwait(false);
        }

        await fileSystem.AtomicReplaceAsync(runJsonTemporaryPath, runJsonPath, cancellationToken)
            .ConfigureAwait(false);

        runResult = runResult with
        {
            ResultJsonSha256 = runJsonSha256
        };

        // The packet is built from the record that already holds both the handoff hash and the run
        // JSON hash.
        var codexIntakePacketContent = BuildCodexIntakePacket(runResult);
        var codexIntakeSha256 = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(codexIntakePacketContent))).ToLowerInvariant();
        var codexIntakeTemporaryPath =
            codexIntakePath + "." + Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture) + ".tmp";
        await using (var stream = fileSystem.OpenCreate(codexIntakeTemporaryPath))
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(codexIntakePacketContent);
            await stream.WriteAsync(bytes, cancellationToken).ConfigureAwait(false);
        }

        await fileSystem.AtomicReplaceAsync(codexIntakeTemporaryPath, codexIntakePath, cancellationToken)
            .ConfigureAwait(false);

        // The packet hash exists only on this returned record and is not written to any of the
        // three files.
        return runResult with
        {
            CodexIntakePacketSha256 = codexIntakeSha256
        };
    }
}
