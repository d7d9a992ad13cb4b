/*
 * Holds the bindable state and the async entry points that push dogfood prompt bundles through
 * generation, export, running, report import and the local chat gate. Most properties are set
 * privately through SetProperty, which raises change notification only when the stored value
 * actually differs. A few inputs are user-settable and clamp what they receive: the import report
 * path, run limit, start position and timeout. The entry points share latestPromptBundle and
 * latestPromptBundleRunResult. Building a bundle goes through ApplyPromptBundle and running or
 * importing goes through ApplyPromptBundleRunResult, so each later action works on whatever was
 * applied last. Running, importing and preparing a selected prompt build the full bundle on demand
 * when none is loaded.
 */
using System.ComponentModel.DataAnnotations;
using System.Threading;

namespace GaldeVo.Connect.App.ViewModels;

public sealed partial class UxSmokeTestViewModel : ViewModelBase
{
    /// <summary>
    /// Read-only to the view like most properties below; only code inside the class can change it,
    /// and an unchanged value raises no notification.
    /// </summary>
    [Display(Name = "Prompt Bundle Codex Intake Packet Sha256")]
    public string PromptBundleCodexIntakePacketSha256
    {
        get => promptBundleCodexIntakePacketSha256;
        private set => SetProperty(ref promptBundleCodexIntakePacketSha256, value);
    }

    [Display(Name = "Prompt Bundle Codex Handoff Checklist")]
    public string PromptBundleCodexHandoffChecklist
    {
        get => promptBundleCodexHandoffChecklist;
        private set => SetProperty(ref promptBundleCodexHandoffChecklist, value);
    }

    /// <summary>
    /// This path has a public setter because the user types or pastes it.
    /// ImportReturnedPromptReportAsync treats blank text, or the exact placeholder "Run or paste
    /// returned report path." compared ordinally, as no path.
    /// </summary>
    [Display(Name = "Prompt Bundle Import Report Path")]
    public string PromptBundleImportReportPath
    {
        get => promptBundleImportReportPath;
        set => SetProperty(ref promptBundleImportReportPath, value);
    }

    [Display(Name = "Prompt Bundle Run Summary")]
    public string PromptBundleRunSummary
    {
        get => promptBundleRunSummary;
        private set => SetProperty(ref promptBundleRunSummary, value);
    }

    [Display(Name = "Prompt Fix Queue Summary")]
    public string PromptFixQueueSummary
    {
        get => promptFixQueueSummary;
        private set => SetProperty(ref promptFixQueueSummary, value);
    }

    [Display(Name = "Prompt Bundle Fix Intake Summary")]
    public string PromptBundleFixIntakeSummary
    {
        get => promptBundleFixIntakeSummary;
        private set => SetProperty(ref promptBundleFixIntakeSummary, value);
    }

    [Display(Name = "Prompt Bundle Result Intake Summary")]
    public string PromptBundleResultIntakeSummary
    {
        get => promptBundleResultIntakeSummary;
        private set => SetProperty(ref promptBundleResultIntakeSummary, value);
    }

    [Display(Name = "Prompt Bundle Codex Readiness Status")]
    public string PromptBundleCodexReadinessStatus
    {
        get => promptBundleCodexReadinessStatus;
        private set => SetProperty(ref promptBundleCodexReadinessStatus, value);
    }

    [Display(Name = "Prompt Bundle Codex Readiness Detail")]
    public string PromptBundleCodexReadinessDetail
    {
        get => promptBundleCodexReadinessDetail;
        private set => SetProperty(ref promptBundleCodexReadinessDetail, value);
    }

    [Display(Name = "Prompt Bundle Provider Runtime Repair Diagnosis")]
    public string PromptBundleProviderRuntimeRepairDiagnosis
    {
        get => promptBundleProviderRuntimeRepairDiagnosis;
        private set => SetProperty(ref promptBundleProviderRuntimeRepairDiagnosis, value);
    }

    [Display(Name = "Prompt Bundle Model Scoring Calibration Status")]
    public string PromptBundleModelScoringCalibrationStatus
    {
        get => promptBundleModelScoringCalibrationStatus;
        private set => SetProperty(ref promptBundleModelScoringCalibrationStatus, value);
    }

    [Display(Name = "Prompt Bundle Dogfood Model Suitability Status")]
    public string PromptBundleDogfoodModelSuitabilityStatus
    {
        get => promptBundleDogfoodModelSuitabilityStatus;
        private set => SetProperty(ref promptBundleDogfoodModelSuitabilityStatus, value);
    }

    [Display(Name = "Prompt Bundle Codex Repair Prompt")]
    public string PromptBundleCodexRepairPrompt
    {
        get => promptBundleCodexRepairPrompt;
        private set => SetProperty(ref promptBundleCodexRepairPrompt, value);
    }

    [Display(Name = "Prompt Bundle Codex Intake Packet")]
    public string PromptBundleCodexIntakePacket
    {
        get => promptBundleCodexIntakePacket;
        private set => SetProperty(ref promptBundleCodexIntakePacket, value);
    }

    [Display(Name = "Selected Prompt Turn Status")]
    public string SelectedPromptTurnStatus
    {
        get => selectedPromptTurnStatus;
        private set => SetProperty(ref selectedPromptTurnStatus, value);
    }

    [Display(Name = "Selected Prompt Turn Outcome")]
    public string SelectedPromptTurnOutcome
    {
        get => selectedPromptTurnOutcome;
        private set => SetProperty(ref selectedPromptTurnOutcome, value);
    }

    [Display(Name = "Selected Prompt Turn Prompt Sha256")]
    public string SelectedPromptTurnPromptSha256
    {
        get => selectedPromptTurnPromptSha256;
        private set => SetProperty(ref selectedPromptTurnPromptSha256, value);
    }

    [Display(Name = "Selected Prompt Turn Schema Sha256")]
    public string SelectedPromptTurnSchemaSha256
    {
        get => selectedPromptTurnSchemaSha256;
        private set => SetProperty(ref selectedPromptTurnSchemaSha256, value);
    }

    [Display(Name = "Prompt Bundle Chat Gate Summary")]
    public string PromptBundleChatGateSummary
    {
        get => promptBundleChatGateSummary;
        private set => SetProperty(ref promptBundleChatGateSummary, value);
    }

    [Display(Name = "Prompt Bundle Full Model Run Status")]
    public string PromptBundleFullModelRunStatus
    {
        get => promptBundleFullModelRunStatus;
        private set => SetProperty(ref promptBundleFullModelRunStatus, value);
    }

    [Display(Name = "Prompt Bundle Checkpoint Status")]
    public string PromptBundleCheckpointStatus
    {
        get => promptBundleCheckpointStatus;
        private set => SetProperty(ref promptBundleCheckpointStatus, value);
    }

    [Display(Name = "Prompt Bundle Checkpoint Path")]
    public string PromptBundleCheckpointPath
    {
        get => promptBundleCheckpointPath;
        private set => SetProperty(ref promptBundleCheckpointPath, value);
    }

    [Display(Name = "Prompt Bundle Checkpoint Sha256")]
    public string PromptBundleCheckpointSha256
    {
        get => promptBundleCheckpointSha256;
        private set => SetProperty(ref promptBundleCheckpointSha256, value);
    }

    /// <summary>
    /// The Can* properties below are computed from this flag and have no setters of their own. They
    /// can only change when this flag or the cancellation flag changes.
    /// </summary>
    [Display(Name = "Is Full Model Dogfood Running")]
    public bool IsFullModelDogfoodRunning
    {
        get => isFullModelDogfoodRunning;
        private set
        {
            // SetProperty returns true only on a real change, so the command-state refresh runs on
            // transitions and not on repeated assignments of the same value.
            if (SetProperty(ref isFullModelDogfoodRunning, value))
            {
                NotifyFullModelDogfoodCommandStates();
            }
        }
    }

    /// <summary>
    /// Turning this on makes CanCancelFullModelDogfood false while the run continues, so a second
    /// cancel cannot be issued until the flag is cleared.
    /// </summary>
    [Display(Name = "Full Model Dogfood Cancellation Requested")]
    public bool FullModelDogfoodCancellationRequested
    {
        get => fullModelDogfoodCancellationRequested;
        private set
        {
            if (SetProperty(ref fullModelDogfoodCancellationRequested, value))
            {
                // CanCancelFullModelDogfood has no backing field, so its change has to be raised
                // by hand here. The cancel command is then asked to re-query whether it can
                // execute.
                OnPropertyChanged(nameof(CanCancelFullModelDogfood));
                CancelFullModelDogfoodCommand.NotifyCanExecuteChanged();
            }
        }
    }

    [Display(Name = "Can Run Full Model Dogfood")]
    public bool CanRunFullModelDogfood => !IsFullModelDogfoodRunning;

    /// <summary>
    /// Requires the loaded bundle to be a full bundle with exactly FullModelPromptRunLimitMaximum
    /// prompts. A failed-prompt rerun bundle with, say, 12 prompts leaves this false even when no
    /// run is in progress.
    /// </summary>
    [Display(Name = "Can Run Full Dogfood Suite")]
    public bool CanRunFullDogfoodSuite =>
        CanRunFullModelDogfood &&
        latestPromptBundle.IsFullBundle &&
        latestPromptBundle.PromptCount == FullModelPromptRunLimitMaximum;

    /// <summary>
    /// Unlike the full-suite check, any non-empty bundle qualifies here, including a one-prompt
    /// owner-feedback bundle.
    /// </summary>
    [Display(Name = "Can Run Prompt Bundle Through Full Model")]
    public bool CanRunPromptBundleThroughFullModel => CanRunFullModelDogfood && latestPromptBundle.PromptCount > 0;

    [Display(Name = "Can Cancel Full Model Dogfood")]
    public bool CanCancelFullModelDogfood => IsFullModelDogfoodRunning && !FullModelDogfoodCancellationRequested;

    [Display(Name = "Full Model Current Prompt Status")]
    public string FullModelCurrentPromptStatus
    {
        get => fullModelCurrentPromptStatus;
        private set => SetProperty(ref fullModelCurrentPromptStatus, value);
    }

    [Display(Name = "Full Model Current Prompt Id")]
    public string FullModelCurrentPromptId
    {
        get => fullModelCurrentPromptId;
        private set => SetProperty(ref fullModelCurrentPromptId, value);
    }

    [Display(Name = "Full Model Current Route")]
    public string FullModelCurrentRoute
    {
        get => fullModelCurrentRoute;
        private set => SetProperty(ref fullModelCurrentRoute, value);
    }

    [Display(Name = "Prompt Count")]
    public int PromptCount
    {
        get => promptCount;
        private set => SetProperty(ref promptCount, value);
    }

    [Display(Name = "Functionality Passed Count")]
    public int FunctionalityPassedCount
    {
        get => functionalityPassedCount;
        private set => SetProperty(ref functionalityPassedCount, value);
    }

    [Display(Name = "Clarity Passed Count")]
    public int ClarityPassedCount
    {
        get => clarityPassedCount;
        private set => SetProperty(ref clarityPassedCount, value);
    }

    [Display(Name = "Easy To Find Passed Count")]
    public int EasyToFindPassedCount
    {
        get => easyToFindPassedCount;
        private set => SetProperty(ref easyToFindPassedCount, value);
    }

    [Display(Name = "Easy To Understand Passed Count")]
    public int EasyToUnderstandPassedCount
    {
        get => easyToUnderstandPassedCount;
        private set => SetProperty(ref easyToUnderstandPassedCount, value);
    }

    [Display(Name = "Easy To Do Passed Count")]
    public int EasyToDoPassedCount
    {
        get => easyToDoPassedCount;
        private set => SetProperty(ref easyToDoPassedCount, value);
    }

    [Display(Name = "Failed Prompt Count")]
    public int FailedPromptCount
    {
        get => failedPromptCount;
        private set => SetProperty(ref failedPromptCount, value);
    }

    [Display(Name = "Prompt Fix Item Count")]
    public int PromptFixItemCount
    {
        get => promptFixItemCount;
        private set => SetProperty(ref promptFixItemCount, value);
    }

    [Display(Name = "Functionality Fix Item Count")]
    public int FunctionalityFixItemCount
    {
        get => functionalityFixItemCount;
        private set => SetProperty(ref functionalityFixItemCount, value);
    }

    [Display(Name = "Clarity Fix Item Count")]
    public int ClarityFixItemCount
    {
        get => clarityFixItemCount;
        private set => SetProperty(ref clarityFixItemCount, value);
    }

    [Display(Name = "Easy To Find Fix Item Count")]
    public int EasyToFindFixItemCount
    {
        get => easyToFindFixItemCount;
        private set => SetProperty(ref easyToFindFixItemCount, value);
    }

    [Display(Name = "Easy To Understand Fix Item Count")]
    public int EasyToUnderstandFixItemCount
    {
        get => easyToUnderstandFixItemCount;
        private set => SetProperty(ref easyToUnderstandFixItemCount, value);
    }

    [Display(Name = "Easy To Do Fix Item Count")]
    public int EasyToDoFixItemCount
    {
        get => easyToDoFixItemCount;
        private set => SetProperty(ref easyToDoFixItemCount, value);
    }

    [Display(Name = "Chat Gate Prepared Prompt Count")]
    public int ChatGatePreparedPromptCount
    {
        get => chatGatePreparedPromptCount;
        private set => SetProperty(ref chatGatePreparedPromptCount, value);
    }

    [Display(Name = "Chat Gate Ready Prompt Count")]
    public int ChatGateReadyPromptCount
    {
        get => chatGateReadyPromptCount;
        private set => SetProperty(ref chatGateReadyPromptCount, value);
    }

    [Display(Name = "Chat Gate Approval Required Prompt Count")]
    public int ChatGateApprovalRequiredPromptCount
    {
        get => chatGateApprovalRequiredPromptCount;
        private set => SetProperty(ref chatGateApprovalRequiredPromptCount, value);
    }

    [Display(Name = "Chat Gate Blocked Prompt Count")]
    public int ChatGateBlockedPromptCount
    {
        get => chatGateBlockedPromptCount;
        private set => SetProperty(ref chatGateBlockedPromptCount, value);
    }

    [Display(Name = "Full Model Prompt Run Limit")]
    public int FullModelPromptRunLimit
    {
        get => fullModelPromptRunLimit;
        set
        {
            // Out-of-range input is clamped, not rejected: 0 or a negative number becomes 1, and
            // anything above the maximum becomes the maximum.
            var clamped = Math.Clamp(value, 1, FullModelPromptRunLimitMaximum);
            // If the clamped value equals the stored one, nothing is raised and the run-mode
            // summary is not rebuilt. For example, typing a larger number while already at the
            // maximum has no effect.
            if (SetProperty(ref fullModelPromptRunLimit, clamped))
            {
                UpdateFullModelPromptRunModeSummary();
            }
        }
    }

    [Display(Name = "Full Model Prompt Start Position")]
    public int FullModelPromptStartPosition
    {
        get => fullModelPromptStartPosition;
        set
        {
            // Uses the same 1-to-maximum range as the run limit, but clamps independently. This
            // setter does not compare start position and run limit against each other.
            var clamped = Math.Clamp(value, 1, FullModelPromptRunLimitMaximum);
            if (SetProperty(ref fullModelPromptStartPosition, clamped))
            {
                UpdateFullModelPromptRunModeSummary();
            }
        }
    }

    [Display(Name = "Full Model Prompt Run Mode Summary")]
    public string FullModelPromptRunModeSummary
    {
        get => fullModelPromptRunModeSummary;
        private set => SetProperty(ref fullModelPromptRunModeSummary, value);
    }

    [Display(Name = "Full Model Prompt Run Target Count")]
    public int FullModelPromptRunTargetCount
    {
        get => fullModelPromptRunTargetCount;
        private set => SetProperty(ref fullModelPromptRunTargetCount, value);
    }

    [Display(Name = "Full Model Prompt Run Remaining Count")]
    public int FullModelPromptRunRemainingCount
    {
        get => fullModelPromptRunRemainingCount;
        private set => SetProperty(ref fullModelPromptRunRemainingCount, value);
    }

    /// <summary>
    /// Stored as a double so the progress value is not truncated to whole percents.
    /// </summary>
    [Display(Name = "Full Model Prompt Run Progress Percent")]
    public double FullModelPromptRunProgressPercent
    {
        get => fullModelPromptRunProgressPercent;
        private set => SetProperty(ref fullModelPromptRunProgressPercent, value);
    }

    [Display(Name = "Full Model Started Prompt Count")]
    public int FullModelStartedPromptCount
    {
        get => fullModelStartedPromptCount;
        private set => SetProperty(ref fullModelStartedPromptCount, value);
    }

    [Display(Name = "Full Model Streaming Ready Prompt Count")]
    public int FullModelStreamingReadyPromptCount
    {
        get => fullModelStreamingReadyPromptCount;
        private set => SetProperty(ref fullModelStreamingReadyPromptCount, value);
    }

    [Display(Name = "Full Model Completed Prompt Count")]
    public int FullModelCompletedPromptCount
    {
        get => fullModelCompletedPromptCount;
        private set => SetProperty(ref fullModelCompletedPromptCount, value);
    }

    [Display(Name = "Full Model Structured Valid Prompt Count")]
    public int FullModelStructuredValidPromptCount
    {
        get => fullModelStructuredValidPromptCount;
        private set => SetProperty(ref fullModelStructuredValidPromptCount, value);
    }

    [Display(Name = "Full Model Failed Prompt Count")]
    public int FullModelFailedPromptCount
    {
        get => fullModelFailedPromptCount;
        private set => SetProperty(ref fullModelFailedPromptCount, value);
    }

    [Display(Name = "Full Model Prompt Timeout Seconds")]
    public int FullModelPromptTimeoutSeconds
    {
        get => fullModelPromptTimeoutSeconds;
        // Clamped to 1 through 600 seconds before storing, so the field never holds an
        // out-of-range timeout. For example, 0 becomes 1 and 900 becomes 600.
        set => SetProperty(ref fullModelPromptTimeoutSeconds, Math.Clamp(value, 1, 600));
    }

    /// <summary>
    /// Reads the shell catalog snapshot synchronously and returns an already completed task, so
    /// callers can await it like the other actions.
    /// </summary>
    public Task RefreshAsync()
    {
        var snapshot = shellCatalogService.GetSnapshot();
        // The "O" round-trip format writes an ISO 8601 timestamp that keeps its UTC offset.
        GeneratedUtc = snapshot.GeneratedUtc.ToString("O");
        // Each flag maps to one word: "complete" or "review" for assets, and "expected" or
        // "review" for DI/navigation registration.
        Summary = $"{snapshot.RouteCount} shell routes expected. Assets: {(snapshot.AllRoutesHaveAssets ? "complete" : "review")}. DI/navigation: {(snapshot.AllRoutesRegistered ? "expected" : "review")}.";
        // Clearing first makes repeated refreshes mirror the snapshot in its order instead of
        // appending duplicate routes.
        Routes.Clear();

        foreach (var route in snapshot.Routes)
        {
            Routes.Add(route);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Replaces the loaded bundle with a freshly built full bundle. The export path becomes a
    /// message and the hash is emptied, so export details from an earlier bundle do not appear to
    /// belong to this one.
    /// </summary>
    public Task GenerateFullPromptBundleAsync()
    {
        ApplyPromptBundle(promptBundleService.BuildFullPromptBundle(FullModelPromptRunLimitMaximum));
        PromptBundleExportPath = "Prompt bundle generated but not exported.";
        PromptBundleExportSha256 = string.Empty;
        return Task.CompletedTask;
    }

    public Task BuildOwnerFeedbackPromptBundleAsync()
    {
        // Whitespace-only feedback counts as empty. The method returns early and leaves the loaded
        // bundle and earlier owner-feedback fields untouched.
        if (string.IsNullOrWhiteSpace(OwnerFeedbackText))
        {
            OwnerFeedbackIntakeSummary = "Paste owner feedback before building a dogfood intake prompt.";
            PromptBundleStatus = OwnerFeedbackIntakeSummary;
            PromptBundleNextAction = "Paste a screenshot note or plain-language complaint, then build the owner-feedback prompt bundle.";
            return Task.CompletedTask;
        }

        var bundle = promptBundleService.BuildOwnerFeedbackPromptBundle(OwnerFeedbackText);
        ApplyPromptBundle(bundle);
        // Takes the first queued prompt as the owner-feedback prompt, so the service must return
        // at least one. Its route key, report file name and text are copied into bindable fields.
        var prompt = bundle.PromptQueue[0];
        OwnerFeedbackRouteKey = prompt.RouteKey;
        OwnerFeedbackReportFileName = prompt.ResultReportFileName;
        OwnerFeedbackPromptText = prompt.PromptText;
        OwnerFeedbackIntakeSummary = $"Owner feedback became 1 rerunnable dogfood prompt for {prompt.RouteDisplayName} with report target {prompt.ResultReportFileName}.";
        PromptBundleExportPath = "Owner-feedback prompt bundle generated but not exported.";
        PromptBundleExportSha256 = string.Empty;
        PromptBundleStatus = $"Built owner-feedback dogfood prompt bundle: {bundle.Summary}";
        PromptBundleNextAction = "Prepare local chat or run this owner-feedback prompt bundle through full local models, then import the result and hand the Codex intake packet back for repair.";
        // Of the bundle builders here, only this one also refreshes the goal coverage checklist
        // after applying its bundle.
        RefreshGoalCoverageChecklist();
        return Task.CompletedTask;
    }

    public Task GenerateFailedPromptRerunBundleAsync()
    {
        // A run result with zero prompts is treated as meaning no run or import has happened yet.
        // Nothing is built from it.
        if (latestPromptBundleRunResult.PromptCount == 0)
        {
            PromptBundleStatus = "Run the full prompt bundle before building a failed-prompt rerun.";
            PromptBundleNextAction = "Run or import the full prompt bundle first; failed-prompt reruns are built from the latest dogfood results.";
            return Task.CompletedTask;
        }

        // The rerun set is derived from both the loaded bundle and its latest run result, so the
        // two must belong together. Importing or running a different bundle first changes what
        // gets rerun.
        var rerunBundle = promptBundleService.BuildFailedPromptRerunBundle(
            latestPromptBundle,
            latestPromptBundleRunResult);

        // When nothing failed, the method returns before ApplyPromptBundle, so the full bundle
        // stays loaded and the full-suite action stays available.
        if (rerunBundle.PromptCount == 0)
        {
            PromptBundleStatus = "Latest dogfood run had no failed prompts to rerun.";
            PromptBundleNextAction = "No failed-prompt rerun is needed. Keep the full 1000-prompt suite as regression coverage and rerun it after UI fixes.";
            return Task.CompletedTask;
        }

        // From here the loaded bundle is the smaller rerun bundle. CanRunFullDogfoodSuite
        // therefore turns false until a full bundle is generated again.
        ApplyPromptBundle(rerunBundle);
        PromptBundleExportPath = "Failed-prompt rerun bundle generated but not exported.";
        PromptBundleExportSha256 = string.Empty;
        PromptBundleStatus = $"Generated failed-prompt rerun bundle: {rerunBundle.Summary}";
        PromptBundleNextAction = "Failed-prompt rerun queue is ready. Run this rerunnable prompt bundle, then rerun the full 1000-prompt suite.";
        return Task.CompletedTask;
    }

    public async Task ExportPromptBundleAsync()
    {
        // With no prompts loaded there is nothing to export. The message is written to the
        // full-model run status and mirrored to the bundle status, and the method returns without
        // calling the service.
        if (latestPromptBundle.PromptCount == 0)
        {
            PromptBundleFullModelRunStatus = "Generate a prompt bundle before running dogfood prompts through full local models.";
            PromptBundleStatus = PromptBundleFullModelRunStatus;
            PromptBundleNextAction = "Use Generate 1000 prompts or Build intake prompt, then run the full-model dogfood path.";
            return;
        }

        // ConfigureAwait(true) resumes on the captured context, so the property setters that raise
        // change notification run where the awaiting caller ran. CancellationToken.None means the
        // export cannot be cancelled from here.
        var export = await promptBundleService
            .ExportPromptBundleAsync(
                latestPromptBundle,
                CancellationToken.None)
            .ConfigureAwait(true);

        PromptBundleExportPath = export.BundlePath;
        PromptBundleExportSha256 = export.BundleSha256;
        PromptBundleStatus = $"Exported rerunnable prompt bundle: {export.BundleFileName}";
        PromptBundleNextAction = "Prompt bundle exported. Keep using the in-app queue for local chat preparation, full-model runs, failed reruns, and Codex handoff.";
    }

    public async Task RunPromptBundleAsync()
    {
        // If nothing is loaded, the full bundle is built and applied first, so this action always
        // has a bundle to run.
        if (latestPromptBundle.PromptCount == 0)
        {
            ApplyPromptBundle(promptBundleService.BuildFullPromptBundle(FullModelPromptRunLimitMaximum));
        }

        // The run cannot be cancelled from this method because no token is passed.
        var result = await promptBundleService
            .RunPromptBundleAsync(
                latestPromptBundle,
                CancellationToken.None)
            .ConfigureAwait(true);
        // The result is applied before the status line is built from it, and the status is the
        // last value written.
        ApplyPromptBundleRunResult(result);
        PromptBundleStatus = BuildPromptBundleRunStatus(result);
    }

    public async Task ImportReturnedPromptReportAsync()
    {
        // The full bundle is built before the path check below. If the path turns out to be
        // missing, that bundle still stays loaded.
        if (latestPromptBundle.PromptCount == 0)
        {
            ApplyPromptBundle(promptBundleService.BuildFullPromptBundle(FullModelPromptRunLimitMaximum));
        }

        if (string.IsNullOrWhiteSpace(PromptBundleImportReportPath) ||
            PromptBundleImportReportPath.Equals("Run or paste returned report path.", StringComparison.Ordinal))
        {
            PromptBundleStatus = "Paste a returned prompt report path before importing.";
            PromptBundleNextAction = "Paste the returned report path from the rerunnable prompt queue, then import it to rebuild the fix queue and Codex handoff.";
            return;
        }

        try
        {
            // The report is read against the loaded bundle, so importing a report produced from
            // another bundle depends on how the service matches the two.
            var result = await promptBundleService
                .ImportPromptReportAsync(
                    latestPromptBundle,
                    PromptBundleImportReportPath,
                    CancellationToken.None)
                .ConfigureAwait(true);
            ApplyPromptBundleRunResult(result);
            PromptBundleStatus = $"Imported returned prompt report: {result.Summary}";
        }
        catch (Exception ex) when (IsReturnedPromptReportImportException(ex))
        {
            PromptBundleStatus = $"Returned prompt report import failed: {ex.Message}";
            // The run summary shows the same failure text as the status, so no stale summary from
            // an earlier import is left in view.
            PromptBundleRunSummary = PromptBundleStatus;
            PromptBundleFixIntakeSummary = "Import failed before creating a fix queue.";
            PromptBundleNextAction = BuildReturnedPromptReportImportFailureNextAction();
        }
    }

    public async Task PrepareSelectedPromptTurnAsync()
    {
        // A bundle is built only when none is loaded. If a bundle exists but nothing is selected,
        // no rebuild happens and the method falls through to the message below.
        if (SelectedPrompt is null)
        {
            if (latestPromptBundle.PromptCount == 0)
            {
                ApplyPromptBundle(promptBundleService.BuildFullPromptBundle(FullModelPromptRunLimitMaximum));
            }

            // Checked again after building because ApplyPromptBundle may or may not select a
            // prompt; if it leaves the selection null, the method stops here.
            if (SelectedPrompt is null)
            {
                SelectedPromptTurnStatus = "Generate a prompt bundle before preparing a selected prompt.";
                return;
            }
        }

        var prompt = SelectedPrompt;
        // The turn is prepared with the clock's current UTC time and cannot be cancelled from this
        // method.
        var result = await chatSessionService
            .PrepareTurnAsync(
                CreateDogfoodChatTurnRequest(prompt),
                clock.UtcNow(),
                CancellationToken.None)
            .ConfigureAwait(true);

        SelectedPromptTurnOutcome = result.Outcome.ToString();
        // The prompt hash comes from the worker turn envelope if there is one, else from the
        // assembled prompt, else it is empty. If the gate returns an assembly but no envelope, the
        // prompt hash is the assembled-prompt hash and the schema hash below is empty.
        SelectedPromptTurnPromptSha256 = result.WorkerTurnEnvelope?.PromptSha256
            ?? result.PromptAssembly?.AssembledPromptSha256
            ?? string.Empty;
        // The schema hash has no fallback because only the envelope carries it.
        SelectedPromptTurnSchemaSha256 = result.WorkerTurnEnvelope?.StructuredOutputSchemaSha256
            ?? string.Empty;
        SelectedPromptTurnStatus = $"Selected dogfood prompt reached local chat gate: {result.Outcome}.";
        // Findings from a previously prepared prompt are removed first, so the list shows only
        // this turn's findings.
        SelectedPromptTurnFindings.Clear();
        foreach (var finding in result.Findings)
        {
            SelectedPromptTurnFindings.Add(finding);
        }
    }
}
