/*
 * Drives two batch passes over the dogfood prompt queue for the smoke-test view model. The first
 * is a parallel preflight that sends every prompt through local chat turn preparation and tallies
 * ready, approval-required and blocked outcomes. The second is a sequential full-model run over
 * one chunk of the queue, sized by FullModelPromptStartPosition and FullModelPromptRunLimit.
 * RunFullDogfoodSuiteAsync sets that chunk to the whole queue, while
 * ResumePromptBundleFromCheckpointAsync sets it from a saved checkpoint whose app version and
 * prompt contract hash match. Both passes build the full prompt bundle first when none is loaded,
 * and the run writes checkpoints through the prompt bundle service before persisting its results,
 * with IsFullModelDogfoodRunning keeping a second run from starting while one is active.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using GaldeVo.Connect.Core;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using Microsoft.Extensions.Hosting;

namespace GaldeVo.Connect.App.ViewModels;

public sealed partial class UxSmokeTestViewModel : ViewModelBase
{
    /// <summary>
    /// Pushes the rerunnable dogfood prompt queue through the same local chat preparation, gate,
    /// prompt-envelope, retrieval-reference, and tool-gateway path used by real chat.
    /// </summary>
    public async Task PrepareFullPromptBundleChatGateAsync()
    {
        // Builds the full bundle on demand so the preflight always has a queue to work through; an
        // already loaded bundle of any size is reused as is.
        if (latestPromptBundle.PromptCount == 0)
        {
            ApplyPromptBundle(promptBundleService.BuildFullPromptBundle(FullModelPromptRunLimitMaximum));
        }

        // All tallies and result rows are cleared first, so the summary reports only this pass
        // instead of adding to a previous one.
        ChatGatePreparedPromptCount = 0;
        ChatGateReadyPromptCount = 0;
        ChatGateApprovalRequiredPromptCount = 0;
        ChatGateBlockedPromptCount = 0;
        PromptChatGateResults.Clear();
        PromptBundleNextAction = "Preparing the full AI prompt queue through the local chat gate. Keep this window open until every prompt has an outcome.";

        // The queue is copied to a list so the preflight works on a fixed snapshot of the items
        // present when it starts.
        List<LocalUiDogfoodPromptQueueItem> prompts = PromptQueue.ToList();
        using SemaphoreSlim chatGateSemaphore = new(DogfoodChatGatePreflightParallelism);
        // Every preparation task is started at once, but each waits on the shared semaphore, so at
        // most DogfoodChatGatePreflightParallelism turns are prepared concurrently while the rest
        // wait their turn.
        List<Task<DogfoodChatGatePromptResult>> pendingPromptPreparations = prompts
            .Select(prompt => PrepareDogfoodChatGatePromptAsync(prompt, chatGateSemaphore))
            .ToList();

        // Results are applied in completion order, not queue order, so rows in
        // PromptChatGateResults may be out of sequence. The loop awaits every task before leaving
        // the using scope, so the semaphore is disposed only after each task has released it.
        while (pendingPromptPreparations.Count > 0)
        {
            Task<DogfoodChatGatePromptResult> completedTask = await Task.WhenAny(pendingPromptPreparations).ConfigureAwait(true);
            pendingPromptPreparations.Remove(completedTask);
            // Resuming with ConfigureAwait(true) returns to the captured context before counters
            // and rows change; exceptions raised while preparing a turn arrive here as Blocked
            // results rather than as a faulted task.
            DogfoodChatGatePromptResult result = await completedTask.ConfigureAwait(true);
            ApplyDogfoodChatGatePromptResult(result);
        }

        // For example, 1000 prepared prompts with 990 ready, 6 approval-required and 4 blocked
        // read "1000 dogfood prompts prepared through the local chat gate; ready 990, legacy gate
        // 6, blocked 4." Approval-required outcomes appear under the legacy gate label.
        PromptBundleChatGateSummary =
            ChatGatePreparedPromptCount.ToString(CultureInfo.InvariantCulture) +
            " dogfood prompts prepared through the local chat gate; ready " +
            ChatGateReadyPromptCount.ToString(CultureInfo.InvariantCulture) +
            ", legacy gate " +
            ChatGateApprovalRequiredPromptCount.ToString(CultureInfo.InvariantCulture) +
            ", blocked " +
            ChatGateBlockedPromptCount.ToString(CultureInfo.InvariantCulture) +
            ".";
        PromptBundleStatus = PromptBundleChatGateSummary;
        // The next action is chosen on the blocked count alone; prompts that need runtime approval
        // do not change it.
        PromptBundleNextAction =
            ChatGateBlockedPromptCount == 0
            ? "Local chat gate is prepared. Run the full prompt suite through local models."
            : "Resolve blocked or legacy-gated chat items, then rerun local chat preparation before the full-model dogfood run.";
        RefreshGoalCoverageChecklist();
    }

    /// <summary>
    /// Prepares one chat turn for a queue item while holding a slot in the shared semaphore, and
    /// reduces the outcome to a record carrying the prompt, outcome, a prompt hash and an optional
    /// finding.
    /// </summary>
    private async Task<DogfoodChatGatePromptResult> PrepareDogfoodChatGatePromptAsync(LocalUiDogfoodPromptQueueItem prompt, SemaphoreSlim chatGateSemaphore)
    {
        // The slot is taken before the try so that the Release in the finally block runs only for
        // a slot that was actually acquired.
        await chatGateSemaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            // Passing CancellationToken.None means a preparation cannot be stopped from the view;
            // each turn runs until the chat session service returns or throws.
            LocalChatTurnResult result = await chatSessionService.PrepareTurnAsync(
                CreateDogfoodChatTurnRequest(prompt),
                clock.UtcNow(),
                CancellationToken.None).ConfigureAwait(false);

            // The hash prefers the worker turn envelope, falls back to the assembled prompt hash,
            // and ends as an empty string when neither exists, in which case the result row omits
            // the promptSha256 field.
            string promptSha256 = result.WorkerTurnEnvelope?.PromptSha256 ?? result.PromptAssembly?.AssembledPromptSha256 ?? string.Empty;
            return new DogfoodChatGatePromptResult(prompt, result.Outcome, promptSha256, string.Empty);
        }
        catch (Exception ex)
        {
            // Any failure becomes a Blocked outcome with the exception message as its finding, so
            // one bad prompt is counted and listed instead of ending the whole preflight.
            return new DogfoodChatGatePromptResult(
                prompt,
                LocalChatTurnOutcome.Blocked,
                string.Empty,
                "Chat gate preflight failed: " + ex.Message);
        }
        finally
        {
            // Releasing in finally frees the slot on success and failure alike, letting the next
            // waiting prompt start.
            chatGateSemaphore.Release();
        }
    }

    /// <summary>
    /// Counts one finished preparation into exactly one of three tallies: ReadyForWorker is ready,
    /// RuntimeApprovalRequired is the approval tally, and every other outcome counts as blocked, so
    /// the prepared count equals the sum of the three.
    /// </summary>
    private void ApplyDogfoodChatGatePromptResult(DogfoodChatGatePromptResult result)
    {
        ChatGatePreparedPromptCount++;
        if (result.Outcome == LocalChatTurnOutcome.ReadyForWorker)
        {
            ChatGateReadyPromptCount++;
        }
        else if (result.Outcome == LocalChatTurnOutcome.RuntimeApprovalRequired)
        {
            ChatGateApprovalRequiredPromptCount++;
        }
        else
        {
            ChatGateBlockedPromptCount++;
        }

        // Each row is the zero-padded queue position, route name and outcome, with hash and
        // finding appended only when present; queue position 7 with a ready outcome and no hash
        // gives "0007 <route>: ReadyForWorker".
        PromptChatGateResults.Add(
            result.Prompt.QueuePosition.ToString("0000", CultureInfo.InvariantCulture) +
            " " +
            result.Prompt.RouteDisplayName +
            ": " +
            result.Outcome +
            (string.IsNullOrWhiteSpace(result.PromptSha256) ? string.Empty : " promptSha256=" + result.PromptSha256) +
            (string.IsNullOrWhiteSpace(result.Finding) ? string.Empty : " finding=" + result.Finding));
    }

    /// <summary>
    /// Runs the complete rerunnable dogfood prompt queue through each dogfood AI prompt row.
    /// </summary>
    public async Task RunFullDogfoodSuiteAsync()
    {
        // The full suite only runs against a full bundle holding exactly
        // FullModelPromptRunLimitMaximum prompts; a partial or differently sized bundle only sets
        // guidance text and returns.
        if (!latestPromptBundle.IsFullBundle || latestPromptBundle.PromptCount != FullModelPromptRunLimitMaximum)
        {
            PromptBundleFullModelRunStatus = "Generate the full 1000-prompt queue before running the full local-model dogfood suite.";
            PromptBundleStatus = PromptBundleFullModelRunStatus;
            PromptBundleNextAction = "Use Generate 1000 prompts, then run the full 1000 prompt suite through full local models.";
            return;
        }

        // Forcing the start to 1 and the limit to the maximum makes the shared run method cover
        // the whole queue in one chunk, overriding whatever a previous resume had set.
        FullModelPromptRunLimit = FullModelPromptRunLimitMaximum;
        FullModelPromptStartPosition = 1;
        await RunPromptBundleThroughFullModelAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Loads the persisted full-run checkpoint and points the next run start at the first missing prompt.
    /// The run still executes the loaded source queue locally; this only avoids losing completed results
    /// when a full dogfood run exceeds one UI session or reaches a model timeout boundary.
    /// </summary>
    public async Task ResumePromptBundleFromCheckpointAsync()
    {
        if (latestPromptBundle.PromptCount == 0)
        {
            // The bundle is built before the checkpoint is checked because the contract hash
            // comparison and the resume clamp below both read latestPromptBundle.
            ApplyPromptBundle(promptBundleService.BuildFullPromptBundle(FullModelPromptRunLimitMaximum));
        }

        // Only checkpoints stored under the "model-run" label are loaded; checkpoints a cancelled
        // run saved under "model-run-cancelled" are not considered here.
        LocalUiDogfoodPromptRunCheckpoint? checkpoint = await promptBundleService
            .LoadPromptRunCheckpointAsync("model-run", CancellationToken.None)
            .ConfigureAwait(true);
        if (checkpoint is null)
        {
            PromptBundleCheckpointStatus = "No model-run checkpoint was found. Start at prompt 0001 or run a bounded chunk first.";
            PromptBundleNextAction = "Run a small prompt limit to create checkpoint evidence, then resume from checkpoint for the next chunk.";
            return;
        }

        // The checks run in order: missing app version, different app version, missing prompt
        // contract hash, then different contract hash. Each rejection resets the start to 1 and
        // shows the checkpoint path and hash, but does not apply the checkpoint's summary or
        // positions.
        if (string.IsNullOrWhiteSpace(checkpoint.AppVersion))
        {
            FullModelPromptStartPosition = 1;
            PromptBundleCheckpointPath = checkpoint.CheckpointPath;
            PromptBundleCheckpointSha256 = checkpoint.CheckpointSha256;
            PromptBundleCheckpointStatus = "Existing model-run checkpoint was written before app-version binding. Start at prompt 0001 to create evidence for Connect 0.2.242.0.";
            PromptBundleFullModelRunStatus = PromptBundleCheckpointStatus;
            PromptBundleStatus = PromptBundleCheckpointStatus;
            PromptBundleNextAction = "Run prompt limit with model from prompt 0001. The stale checkpoint will not be merged into this Connect build's evidence.";
            return;
        }

        // The comparison is ordinal and exact against the version literal this code expects, so
        // any other string, even a differently formatted one, is treated as another build.
        if (!string.Equals(checkpoint.AppVersion, "0.2.242.0", StringComparison.Ordinal))
        {
            FullModelPromptStartPosition = 1;
            PromptBundleCheckpointPath = checkpoint.CheckpointPath;
            PromptBundleCheckpointSha256 = checkpoint.CheckpointSha256;
            PromptBundleCheckpointStatus = "Existing model-run checkpoint belongs to Connect " + checkpoint.AppVersion + "; this app is Connect 0.2.242.0. Start at prompt 0001 to rebuild package-specific evidence.";
            PromptBundleFullModelRunStatus = PromptBundleCheckpointStatus;
            PromptBundleStatus = PromptBundleCheckpointStatus;
            PromptBundleNextAction = "Run prompt limit with model from prompt 0001 so only this Connect build owns the cumulative checkpoint.";
            return;
        }

        if (string.IsNullOrWhiteSpace(checkpoint.PromptContractSha256))
        {
            FullModelPromptStartPosition = 1;
            PromptBundleCheckpointPath = checkpoint.CheckpointPath;
            PromptBundleCheckpointSha256 = checkpoint.CheckpointSha256;
            PromptBundleCheckpointStatus = "Existing model-run checkpoint was written before prompt-contract hashing. Start at prompt 0001 to rebuild compatible evidence.";
            PromptBundleFullModelRunStatus = PromptBundleCheckpointStatus;
            PromptBundleStatus = PromptBundleCheckpointStatus;
            PromptBundleNextAction = "Run prompt limit with model from prompt 0001. The stale checkpoint will be ignored when new compatible evidence is written.";
            return;
        }

        // The mismatch check is skipped when the loaded bundle has no contract hash, so any
        // checkpoint that passed the earlier checks is then accepted.
        if (!string.IsNullOrWhiteSpace(latestPromptBundle.PromptContractSha256) &&
            !string.Equals(checkpoint.PromptContractSha256, latestPromptBundle.PromptContractSha256, StringComparison.Ordinal))
        {
            FullModelPromptStartPosition = 1;
            PromptBundleCheckpointPath = checkpoint.CheckpointPath;
            PromptBundleCheckpointSha256 = checkpoint.CheckpointSha256;
            PromptBundleCheckpointStatus = "Existing model-run checkpoint uses a different prompt contract. Start at prompt 0001 to rebuild compatible evidence.";
            PromptBundleFullModelRunStatus = PromptBundleCheckpointStatus;
            PromptBundleStatus = PromptBundleCheckpointStatus;
            PromptBundleNextAction = "Run prompt limit with model from prompt 0001 so the new prompt contract owns the cumulative checkpoint.";
            return;
        }

        ApplyFullModelRunCheckpoint(checkpoint);
        // The resume point is the first missing queue position when the checkpoint records one;
        // otherwise it is the position after the last saved prompt, clamped into the queue. With
        // 1000 prompts, last position 1000 and nothing missing give clamp(1001, 1, 1000) = 1000.
        int resumeStartPosition = checkpoint.FirstMissingQueuePosition > 0
            ? checkpoint.FirstMissingQueuePosition
            : Math.Clamp(checkpoint.LastQueuePosition + 1, 1, Math.Max(1, latestPromptBundle.PromptCount));
        FullModelPromptStartPosition = resumeStartPosition;
        // The existing run limit is kept but cut to the prompts left from the resume point:
        // resuming at 995 of 1000 leaves 6, so a limit of 50 becomes 6, and Math.Max keeps that
        // bound at least 1.
        int maxChunkLength = Math.Max(1, latestPromptBundle.PromptCount - resumeStartPosition + 1);
        FullModelPromptRunLimit = Math.Clamp(FullModelPromptRunLimit, 1, maxChunkLength);
        PromptBundleFullModelRunStatus =
            "Loaded model-run checkpoint at prompt " +
            checkpoint.LastQueuePosition.ToString("0000", CultureInfo.InvariantCulture) +
            "; next chunk starts at prompt " +
            resumeStartPosition.ToString("0000", CultureInfo.InvariantCulture) +
            ".";
        PromptBundleStatus = PromptBundleFullModelRunStatus;
        PromptBundleNextAction = "Run prompt limit with model to continue from the checkpointed queue position.";
    }

    /// <summary>
    /// Runs queued beta dogfood prompts in source queue order.
    /// </summary>
    public async Task RunPromptBundleThroughFullModelAsync()
    {
        // Reentrancy guard: the flag is set only after both preflights pass and is cleared in the
        // finally block, so a second call during an active run just reports that and returns.
        if (IsFullModelDogfoodRunning)
        {
            PromptBundleFullModelRunStatus = "A full-model dogfood run is already active.";
            PromptBundleStatus = PromptBundleFullModelRunStatus;
            PromptBundleNextAction = "Wait for the active dogfood run to finish or cancel it before starting another full-model run.";
            return;
        }

        if (latestPromptBundle.PromptCount == 0)
        {
            ApplyPromptBundle(promptBundleService.BuildFullPromptBundle(FullModelPromptRunLimitMaximum));
        }

        // The local chat memory profile must load before any prompt runs; a failure returns before
        // the running flag, counters or result rows are touched.
        SolveliaMemoryPackageOperationResult providerPreflight = await memoryPackageService.EnsureBuiltInLocalChatProfileLoadedAsync(
            clock.UtcNow(),
            appInstanceContext.CurrentAppInstanceId).ConfigureAwait(true);
        if (providerPreflight.Outcome != SolveliaMemoryPackageOutcome.Success)
        {
            PromptBundleFullModelRunStatus = "Full-model dogfood blocked before provider start: " + providerPreflight.Message;
            PromptBundleStatus = PromptBundleFullModelRunStatus;
            PromptBundleNextAction = "Repair local chat memory setup, then run dogfood prompts through full local models.";
            FullModelCurrentPromptStatus = PromptBundleFullModelRunStatus;
            return;
        }

        // A lane that is not ready is persisted as an infrastructure blocker against the lowest
        // queue position prompt, so the failure leaves a saved record although no prompt ran.
        DogfoodModelLaneSelection dogfoodLane = await EnsureDogfoodModelLaneAsync(CancellationToken.None).ConfigureAwait(true);
        if (!dogfoodLane.Ready)
        {
            PromptBundleFullModelRunStatus = "Full-model dogfood blocked before provider start: " + dogfoodLane.Summary;
            PromptBundleStatus = PromptBundleFullModelRunStatus;
            PromptBundleNextAction = dogfoodLane.NextAction;
            FullModelCurrentPromptStatus = PromptBundleFullModelRunStatus;
            await PersistPrePromptInfrastructureBlockerAsync(
                latestPromptBundle.PromptQueue.OrderBy(item => item.QueuePosition).First(),
                "model-run-dogfood-lane-blocked",
                PromptBundleFullModelRunStatus,
                dogfoodLane.NextAction,
                "Codex-ready for model-readiness repair: no compatible dogfood model lane could be selected; not full-suite UI dogfood evidence.",
                dogfoodLane.Summary,
                "Provider/runtime repair diagnosis: " + dogfoodLane.Summary,
                "Dogfood model lane was not ready.",
                "Full-model dogfood could not select a compatible verified local GGUF before provider start.",
                dogfoodLane.Findings,
                CancellationToken.None).ConfigureAwait(true);
            return;
        }

        // From here the run owns a fresh cancellation source; the finally block below disposes it
        // and clears the running flag on every exit from the try, including early returns and
        // exceptions.
        CancellationTokenSource? runCancellation = ResetFullModelDogfoodCancellation();
        IsFullModelDogfoodRunning = true;
        FullModelDogfoodCancellationRequested = false;
        // The start is clamped into the queue and the limit into what remains from it: with 1000
        // prompts, start 995 and limit 50 give maxChunkLength 6 and runLimit 6. Both clamped
        // values are written back so the view shows the chunk that actually runs.
        int runStartPosition = Math.Clamp(FullModelPromptStartPosition, 1, latestPromptBundle.PromptCount);
        FullModelPromptStartPosition = runStartPosition;
        int maxChunkLength = latestPromptBundle.PromptCount - runStartPosition + 1;
        int runLimit = Math.Clamp(FullModelPromptRunLimit, 1, maxChunkLength);
        FullModelPromptRunLimit = runLimit;
        // Per-run counters and result rows are reset so the final summary describes this chunk
        // only; within this method only FullModelFailedPromptCount is incremented.
        FullModelStartedPromptCount = 0;
        FullModelStreamingReadyPromptCount = 0;
        FullModelCompletedPromptCount = 0;
        FullModelStructuredValidPromptCount = 0;
        FullModelFailedPromptCount = 0;
        FullModelCurrentPromptId = string.Empty;
        FullModelCurrentRoute = string.Empty;
        UpdateFullModelPromptProgress(0, runLimit);
        PromptFullModelResults.Clear();
        FullModelCurrentPromptId = string.Empty;
        FullModelCurrentRoute = "Queued dogfood prompt readiness";
        FullModelCurrentPromptStatus =
            "Starting queued dogfood prompts at prompt " +
            runStartPosition.ToString("0000", CultureInfo.InvariantCulture) +
            "; each prompt must return a result row.";
        PromptBundleModelScoringCalibrationStatus = "Separate model scoring calibration prompt skipped: the first queued dogfood AI prompt is the readiness gate and returned-result row.";
        PromptBundleDogfoodModelSuitabilityStatus = "Separate dogfood suitability probe skipped: prompt 0001 stays in the rerunnable AI prompt queue and proves suitability by returning compact scoring JSON.";
        PromptBundleFullModelRunStatus =
            "Running " +
            runLimit.ToString(CultureInfo.InvariantCulture) +
            " queued dogfood prompt(s) through the full local model route starting at prompt " +
            runStartPosition.ToString("0000", CultureInfo.InvariantCulture) +
            ". " +
            dogfoodLane.Summary;
        PromptBundleStatus = PromptBundleFullModelRunStatus;
        PromptBundleNextAction = "Full-model dogfood is running from the prompt queue. Provider/runtime failures will be returned as prompt rows for Codex repair instead of blocking before the queue.";
        // results holds this chunk's rows in run order, while latestRunCheckpoint tracks the most
        // recent checkpoint written, which later decides which result list is persisted.
        List<LocalUiDogfoodPromptRunItemResult> results = new(runLimit);
        LocalUiDogfoodPromptRunCheckpoint? latestRunCheckpoint = null;
        bool cancelled = false;
        try
        {
            FullModelCurrentPromptStatus =
                "Starting " +
                runLimit.ToString(CultureInfo.InvariantCulture) +
                " queued dogfood prompt(s) at prompt " +
                runStartPosition.ToString("0000", CultureInfo.InvariantCulture) +
                ".";
            PromptBundleFullModelRunStatus =
                "Running " +
                runLimit.ToString(CultureInfo.InvariantCulture) +
                " dogfood prompt(s) through the full local model route starting at prompt " +
                runStartPosition.ToString("0000", CultureInfo.InvariantCulture) +
                ". " +
                dogfoodLane.Summary;
            PromptBundleStatus = PromptBundleFullModelRunStatus;
            PromptBundleNextAction = "Full-model dogfood is running. Cancellation saves completed prompt results before the run stops.";
            // Prompts are ordered by queue position and then skipped by count, so start 5 with
            // limit 3 takes the fifth to seventh items in that order.
            List<LocalUiDogfoodPromptQueueItem> runPrompts = PromptQueue
                .OrderBy(item => item.QueuePosition)
                .Skip(runStartPosition - 1)
                .Take(runLimit)
                .ToList();
            foreach (LocalUiDogfoodPromptQueueItem prompt in runPrompts)
            {
                // Cancellation is checked before each prompt. A requested stop ends the loop here,
                // so the completed results are still checkpointed and saved below.
                if (runCancellation!.Token.IsCancellationRequested)
                {
                    cancelled = true;
                    break;
                }

                // The progress display uses the one-based index within this chunk, not the
                // prompt's queue position.
                SetFullModelCurrentPrompt(prompt, results.Count + 1, runLimit);
                LocalUiDogfoodPromptRunItemResult result;
                try
                {
                    // An OperationCanceledException counts as a stop only when this run's token
                    // was cancelled; any other exception leaves through the finally block without
                    // reaching the final save below.
                    result = await RunDogfoodPromptThroughFullModelAsync(prompt, runCancellation.Token).ConfigureAwait(true);
                }
                catch (OperationCanceledException) when (runCancellation.IsCancellationRequested)
                {
                    cancelled = true;
                    break;
                }

                results.Add(result);
                UpdateFullModelPromptProgress(results.Count, runLimit);
                FullModelCurrentPromptStatus =
                    "Completed prompt " +
                    results.Count.ToString("0000", CultureInfo.InvariantCulture) +
                    " of " +
                    runLimit.ToString(CultureInfo.InvariantCulture) +
                    " in this chunk: " +
                    prompt.RouteDisplayName +
                    ".";
                // A failed lane is counted but still adds its row, and the chunk continues with
                // the next prompt.
                if (HasFailedDogfoodLane(result))
                {
                    FullModelFailedPromptCount++;
                }

                // Each checkpoint is persisted with the whole results list so far under the
                // model-run label, then shown in the checkpoint display.
                if (ShouldPersistFullModelRunCheckpoint(results.Count, runLimit))
                {
                    LocalUiDogfoodPromptRunCheckpoint checkpoint = await promptBundleService.PersistPromptRunCheckpointAsync(
                        latestPromptBundle,
                        results,
                        "model-run",
                        runLimit,
                        CancellationToken.None).ConfigureAwait(true);
                    latestRunCheckpoint = checkpoint;
                    ApplyFullModelRunCheckpoint(checkpoint);
                    FullModelCurrentPromptStatus += " Checkpoint saved.";
                }
            }

            // With no results nothing is persisted; the return still passes through the finally
            // block, which clears the running flag.
            if (results.Count == 0)
            {
                PromptBundleFullModelRunStatus = cancelled
                    ? "Full-model dogfood run was cancelled before any prompt result was produced."
                    : "Full-model dogfood run did not produce prompt results.";
                FullModelCurrentPromptId = string.Empty;
                FullModelCurrentRoute = string.Empty;
                FullModelCurrentPromptStatus = PromptBundleFullModelRunStatus;
                PromptBundleStatus = PromptBundleFullModelRunStatus;
                PromptBundleNextAction = "Verify local model runtime readiness, then restart with a smaller prompt limit to isolate startup failures.";
                return;
            }

            if (cancelled)
            {
                // A cancelled chunk gets its own checkpoint under the model-run-cancelled label,
                // which the resume method does not load.
                LocalUiDogfoodPromptRunCheckpoint checkpoint = await promptBundleService.PersistPromptRunCheckpointAsync(
                    latestPromptBundle,
                    results,
                    "model-run-cancelled",
                    runLimit,
                    CancellationToken.None).ConfigureAwait(true);
                latestRunCheckpoint = checkpoint;
                ApplyFullModelRunCheckpoint(checkpoint);
            }

            // After a normal finish the run saves the PromptResults of the latest checkpoint
            // returned by the service; a cancelled run, or one that wrote no checkpoint, saves
            // this chunk's results list instead.
            IReadOnlyList<LocalUiDogfoodPromptRunItemResult> resultsToPersist =
                cancelled || latestRunCheckpoint is null
                    ? results
                    : latestRunCheckpoint.PromptResults;
            LocalUiDogfoodPromptBundleRunResult saved = await promptBundleService.PersistPromptRunResultsAsync(
                latestPromptBundle,
                resultsToPersist,
                cancelled ? "model-run-cancelled" : "model-run",
                CancellationToken.None).ConfigureAwait(true);
            ApplyPromptBundleRunResult(saved);
            // The suffix ranks cancellation first, then provider or runtime failures reported by
            // the saved result, then a plain completion.
            string savedSuffix = cancelled
                ? "saved from a cancelled partial local-model dogfood run; streaming ready "
                : saved.InfrastructureFailureCount > 0
                    ? "saved with provider/runtime failures that are not UI dogfood findings; streaming ready "
                : "ran through full local models; streaming ready ";
            // saved.PromptCount is the count the persisted result reports, which can differ from
            // this chunk's results.Count; the status below shows both, as chunk count out of
            // runLimit and cumulative count out of the bundle size.
            PromptBundleFullModelRunStatus =
                saved.PromptCount.ToString(CultureInfo.InvariantCulture) +
                " dogfood prompt(s) " + savedSuffix +
                FullModelStreamingReadyPromptCount.ToString(CultureInfo.InvariantCulture) +
                ", completed " +
                FullModelCompletedPromptCount.ToString(CultureInfo.InvariantCulture) +
                ", structured valid " +
                FullModelStructuredValidPromptCount.ToString(CultureInfo.InvariantCulture) +
                ", failed " +
                FullModelFailedPromptCount.ToString(CultureInfo.InvariantCulture) +
                ". " +
                dogfoodLane.Summary;
            FullModelCurrentPromptId = string.Empty;
            FullModelCurrentRoute = cancelled ? "Cancelled run" : "Completed run";
            FullModelCurrentPromptStatus =
                "Saved " +
                results.Count.ToString(CultureInfo.InvariantCulture) +
                " of " +
                runLimit.ToString(CultureInfo.InvariantCulture) +
                " full-model dogfood prompt result(s) in this chunk from start prompt " +
                runStartPosition.ToString("0000", CultureInfo.InvariantCulture) +
                " to " +
                saved.ReportFileName +
                "; cumulative local-model results " +
                saved.PromptCount.ToString(CultureInfo.InvariantCulture) +
                "/" +
                latestPromptBundle.PromptCount.ToString(CultureInfo.InvariantCulture) +
                ".";
            PromptBundleStatus = PromptBundleFullModelRunStatus;
            // Only a cancelled run sets the next action here; a completed run leaves it unchanged
            // in this method.
            if (cancelled)
            {
                PromptBundleNextAction = "Open the saved partial report, inspect failed lanes, then restart the full prompt suite after fixes.";
            }
        }
        finally
        {
            // Runs on every exit from the try, clearing the flag the reentrancy guard checks and
            // disposing the run's cancellation source.
            IsFullModelDogfoodRunning = false;
            DisposeFullModelDogfoodCancellation(runCancellation!);
        }
    }

    /// <summary>
    /// A checkpoint is due after the first prompt, after the last prompt of the chunk, and at every
    /// multiple of FullModelCheckpointPromptInterval; for an interval of N and a limit of 2N + 1
    /// that is after prompts 1, N, 2N and 2N + 1.
    /// </summary>
    private static bool ShouldPersistFullModelRunCheckpoint(int completedPromptCount, int runTargetCount)
    {
        return completedPromptCount == 1 ||
               completedPromptCount >= runTargetCount ||
               completedPromptCount % FullModelCheckpointPromptInterval == 0;
    }

    /// <summary>
    /// Builds the checkpoint status from the summary, app version, last saved position and either
    /// the first missing position or a note that the whole queue is covered; last position 250 with
    /// first missing 251 ends "Last saved prompt 0250. First missing prompt 0251.".
    /// </summary>
    private void ApplyFullModelRunCheckpoint(LocalUiDogfoodPromptRunCheckpoint checkpoint)
    {
        PromptBundleCheckpointStatus = checkpoint.Summary +
                                      " Connect " + checkpoint.AppVersion + "." +
                                      " Last saved prompt " +
                                      checkpoint.LastQueuePosition.ToString("0000", CultureInfo.InvariantCulture) +
                                      ". " +
                                      (checkpoint.FirstMissingQueuePosition > 0
                                          ? "First missing prompt " +
                                            checkpoint.FirstMissingQueuePosition.ToString("0000", CultureInfo.InvariantCulture) +
                                            "."
                                          : "Full source prompt queue checkpointed.");
        PromptBundleCheckpointPath = checkpoint.CheckpointPath;
        PromptBundleCheckpointSha256 = checkpoint.CheckpointSha256;
    }
}
