/*
 * Turns prompt-bundle snapshots and run results into the view model's bindable display state:
 * counts, artifact paths and hashes, status text and observable collections. ApplyPromptBundle
 * resets everything to "not run" placeholders for a newly generated bundle.
 * ApplyPromptBundleRunResult overlays a run's data plus derived status wording. Both finish by
 * rebuilding the goal-coverage checklist, which first recomputes installed-app evidence. The
 * latestPromptBundle and latestPromptBundleRunResult fields are the shared state that the coverage
 * context, the evidence check and the persisted-blocker path read. The static Build* helpers pick
 * wording from the run kind, the readiness flags and the infrastructure failure count.
 */
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using System.Globalization;

namespace GaldeVo.Connect.App.ViewModels;

public sealed partial class UxSmokeTestViewModel : ViewModelBase
{
    /// <summary>
    /// Loads a newly generated bundle and clears every run-derived value, so nothing from an
    /// earlier bundle's run stays visible next to the new queue. Paths get readable placeholder
    /// text, hashes become empty, and counters drop to zero. Snapshot-owned collections (queue,
    /// readiness checks, coverage) are repopulated; the rest are emptied.
    /// </summary>
    private void ApplyPromptBundle(LocalUiDogfoodPromptBundleSnapshot snapshot)
    {
        this.latestPromptBundle = snapshot;
        // Replaces the previous run result so the evidence check and the coverage context stop
        // reading the old bundle's run.
        this.latestPromptBundleRunResult = new LocalUiDogfoodPromptBundleRunResult();
        PromptBundleId = snapshot.PromptBundleId;
        PromptBundleReportFileName = snapshot.ResultReportFileName;
        PromptCount = snapshot.PromptCount;
        FunctionalityPassedCount = snapshot.FunctionalityPassedCount;
        ClarityPassedCount = snapshot.ClarityPassedCount;
        EasyToFindPassedCount = snapshot.EasyToFindPassedCount;
        EasyToUnderstandPassedCount = snapshot.EasyToUnderstandPassedCount;
        EasyToDoPassedCount = snapshot.EasyToDoPassedCount;
        FailedPromptCount = snapshot.FailedCount;
        PromptBundleStatus = snapshot.Summary;
        PromptBundleNextAction = BuildPromptBundleGeneratedNextAction(snapshot);
        // The "O" round-trip format keeps full precision and zone information, so the displayed
        // value can be parsed back exactly.
        GeneratedUtc = snapshot.GeneratedUtc.ToString("O");
        PromptBundleRunId = "Not run";
        PromptBundleRunReportPath = "No prompt run report yet.";
        // Hash fields are blanked rather than given placeholder text, unlike the paths beside
        // them.
        PromptBundleRunReportSha256 = string.Empty;
        PromptBundleRunResultJsonPath = "No prompt run result JSON yet.";
        PromptBundleRunResultJsonSha256 = string.Empty;
        PromptBundleRunKind = "No dogfood run yet.";
        PromptBundleFixHandoffPath = "No dogfood fix handoff yet.";
        PromptBundleFixHandoffSha256 = string.Empty;
        PromptBundleCodexIntakePacketPath = "No Codex intake packet yet.";
        PromptBundleCodexIntakePacketSha256 = string.Empty;
        PromptBundleCodexHandoffChecklist = "Run or import dogfood results to create a Codex handoff checklist.";
        PromptBundleImportReportPath = "Run or paste returned report path.";
        PromptBundleRunSummary = "Prompt bundle has not been run.";
        PromptFixQueueSummary = "Run the full bundle to create fix items.";
        PromptBundleFixIntakeSummary = "Run or import dogfood results to create a fix intake summary.";
        PromptBundleResultIntakeSummary = "Run or import dogfood results to check returned-result intake.";
        PromptBundleCodexReadinessStatus = "Codex readiness has not been checked.";
        PromptBundleCodexReadinessDetail = "Run or import dogfood results before handing artifacts back to Codex.";
        PromptBundleProviderRuntimeRepairDiagnosis = "Provider/runtime diagnosis has not run.";
        PromptBundleModelScoringCalibrationStatus = "Model scoring calibration has not run.";
        PromptBundleDogfoodModelSuitabilityStatus = "Dogfood model suitability probe has not run.";
        PromptBundleCodexRepairPrompt = "Run or import dogfood results to create a Codex repair prompt.";
        PromptBundleCodexIntakePacket = "Run or import dogfood results to create a Codex intake packet.";
        PromptBundleReadinessSummary = snapshot.PromptReadinessSummary;
        PromptBundleCoverageSummary = snapshot.PromptCoverageSummary;
        SelectedPromptTurnStatus = "Select a prompt, then prepare it through the local chat gate.";
        SelectedPromptTurnOutcome = "Not prepared";
        SelectedPromptTurnPromptSha256 = string.Empty;
        SelectedPromptTurnSchemaSha256 = string.Empty;
        PromptBundleChatGateSummary = "Full bundle has not been prepared through the local chat gate.";
        PromptBundleFullModelRunStatus = "Full model dogfood run has not started.";
        PromptBundleCheckpointStatus = "No full-model dogfood checkpoint has been written.";
        PromptBundleCheckpointPath = "No full-model dogfood checkpoint yet.";
        PromptBundleCheckpointSha256 = string.Empty;
        UpdateFullModelPromptRunModeSummary();
        FullModelCurrentPromptStatus = "No full-model dogfood prompt is active.";
        FullModelCurrentPromptId = string.Empty;
        FullModelCurrentRoute = string.Empty;
        IsFullModelDogfoodRunning = false;
        FullModelDogfoodCancellationRequested = false;
        ChatGatePreparedPromptCount = 0;
        ChatGateReadyPromptCount = 0;
        ChatGateApprovalRequiredPromptCount = 0;
        ChatGateBlockedPromptCount = 0;
        UpdateFullModelPromptProgress(0, 0);
        FullModelStartedPromptCount = 0;
        FullModelStreamingReadyPromptCount = 0;
        FullModelCompletedPromptCount = 0;
        FullModelStructuredValidPromptCount = 0;
        FullModelFailedPromptCount = 0;
        PromptFixItemCount = 0;
        FunctionalityFixItemCount = 0;
        ClarityFixItemCount = 0;
        EasyToFindFixItemCount = 0;
        EasyToUnderstandFixItemCount = 0;
        EasyToDoFixItemCount = 0;
        // PromptQueue must be filled before RefreshFilteredPromptQueue runs, because the filter
        // reads it and may reset SelectedPrompt to the first visible item.
        PromptQueue.Clear();
        foreach (LocalUiDogfoodPromptQueueItem prompt in snapshot.PromptQueue)
        {
            PromptQueue.Add(prompt);
        }
        RefreshFilteredPromptQueue();
        // These collections come only from a run result, so they stay empty until
        // ApplyPromptBundleRunResult fills them again.
        PromptRunResults.Clear();
        PromptFixQueue.Clear();
        ResultIntakeChecks.Clear();
        RouteScorecards.Clear();
        LaneScorecards.Clear();
        SelectedPromptTurnFindings.Clear();
        PromptChatGateResults.Clear();
        PromptFullModelResults.Clear();
        PromptReadinessChecks.Clear();
        foreach (LocalUiDogfoodPromptReadinessItem check in snapshot.PromptReadinessChecks)
        {
            PromptReadinessChecks.Add(check);
        }
        PromptRouteCoverage.Clear();
        foreach (LocalUiDogfoodPromptCoverageItem coverage in snapshot.PromptRouteCoverage)
        {
            PromptRouteCoverage.Add(coverage);
        }
        PromptExperienceCoverage.Clear();
        foreach (LocalUiDogfoodPromptCoverageItem coverage in snapshot.PromptExperienceCoverage)
        {
            PromptExperienceCoverage.Add(coverage);
        }
        // Runs after the running and cancellation flags and counters are reset, so the Can*
        // properties and the commands' CanExecute are re-evaluated against the reset values.
        NotifyFullModelDogfoodCommandStates();
        // Comes last so the coverage context copies the freshly reset counts and status text.
        RefreshGoalCoverageChecklist();
    }

    /// <summary>
    /// Rebuilds the goal checklist from a context of current values. Evidence is refreshed first
    /// because CreateGoalCoverageContext copies the evidence flag and summary. With 7 of 10 items
    /// passed, the summary begins "7/10 UI/UX goal coverage check(s) have app evidence."
    /// </summary>
    private void RefreshGoalCoverageChecklist()
    {
        RefreshInstalledAppUiDogfoodEvidence();
        IReadOnlyList<LocalUiDogfoodGoalCoverageItem> coverage = goalCoverageService.BuildCoverage(CreateGoalCoverageContext());
        GoalCoverageItems.Clear();
        foreach (LocalUiDogfoodGoalCoverageItem item in coverage)
        {
            GoalCoverageItems.Add(item);
        }

        int passed = coverage.Count(static item => item.Passed);
        // Invariant culture keeps the counts free of culture-specific digit grouping in the
        // summary.
        GoalCoverageSummary = passed.ToString(CultureInfo.InvariantCulture) + "/" + coverage.Count.ToString(CultureInfo.InvariantCulture) +
            " UI/UX goal coverage check(s) have app evidence. Keep this checklist active until the full goal audit passes.";
    }

    /// <summary>
    /// Copies the current property values into a new context on each call; later property changes
    /// do not reach an already built context.
    /// </summary>
    private LocalUiDogfoodGoalCoverageContext CreateGoalCoverageContext()
    {
        return new LocalUiDogfoodGoalCoverageContext
        {
            PromptBundle = latestPromptBundle,
            RunResult = latestPromptBundleRunResult,
            OwnerFeedbackIntakeSummary = OwnerFeedbackIntakeSummary,
            OwnerFeedbackRouteKey = OwnerFeedbackRouteKey,
            ChatGatePreparedPromptCount = ChatGatePreparedPromptCount,
            FullModelStartedPromptCount = FullModelStartedPromptCount,
            FullModelCompletedPromptCount = FullModelCompletedPromptCount,
            FullModelStructuredValidPromptCount = FullModelStructuredValidPromptCount,
            FullModelPromptRunTargetCount = FullModelPromptRunTargetCount,
            PromptBundleChatGateSummary = PromptBundleChatGateSummary,
            PromptBundleFullModelRunStatus = PromptBundleFullModelRunStatus,
            InstalledAppUiDogfoodEvidencePassed = InstalledAppUiDogfoodEvidencePassed,
            InstalledAppUiDogfoodEvidenceSummary = InstalledAppUiDogfoodEvidenceSummary
        };
    }

    /// <summary>
    /// Evidence passes only when both halves hold. The app must be proven packaged and running as
    /// packaged. The latest run must also be intake-ready, a full local-model run and a full-bundle
    /// run. Each of the four combinations gets its own summary so the missing half is named.
    /// </summary>
    private void RefreshInstalledAppUiDogfoodEvidence()
    {
        // The current UTC time from the injected clock is passed to the identity service rather
        // than read directly.
        LocalDesktopAppRuntimeIdentityEvidence identity = desktopIdentityEvidenceService.GetIdentityEvidence(clock.UtcNow());
        bool packagedIdentityProven = identity.PackagedIdentityProven && identity.RunningAsPackagedApp;
        // The three flags are combined with AND, so a limited or imported run that lacks any one
        // of them fails here.
        bool fullModelRunPassed = latestPromptBundleRunResult.IsReadyForCodexIntake &&
            latestPromptBundleRunResult.IsFullLocalModelRun &&
            latestPromptBundleRunResult.IsFullBundleRun;
        string resultCount = latestPromptBundleRunResult.PromptResults.Count.ToString(CultureInfo.InvariantCulture);
        // The shown target is FullModelPromptRunLimitMaximum, not the bundle's prompt count. With
        // 250 results and a maximum of 1000, the text reads "250/1000".
        string target = FullModelPromptRunLimitMaximum.ToString(CultureInfo.InvariantCulture);

        InstalledAppUiDogfoodEvidencePassed = packagedIdentityProven && fullModelRunPassed;
        OnPropertyChanged(nameof(InstalledAppUiDogfoodEvidencePassed));
        if (InstalledAppUiDogfoodEvidencePassed)
        {
            InstalledAppUiDogfoodEvidenceSummary =
                "Packaged installed-app UI dogfood evidence is present: Windows package identity is proven, run kind " +
                latestPromptBundleRunResult.RunKind + ", prompt results " + resultCount + "/" + target +
                ", and result intake passed for the full 1000-prompt local-model bundle.";
            return;
        }

        // Identity is proven but the run evidence is not.
        if (packagedIdentityProven)
        {
            InstalledAppUiDogfoodEvidenceSummary =
                "Windows package identity is present, but full 1000-prompt local-model dogfood results are missing or not intake-ready. Current run kind: " +
                latestPromptBundleRunResult.RunKind + "; prompt results " + resultCount + "/" + target + ".";
            return;
        }

        // Run evidence is present without packaged identity, which still does not count as
        // installed-app evidence.
        if (fullModelRunPassed)
        {
            InstalledAppUiDogfoodEvidenceSummary =
                "Full 1000-prompt local-model dogfood results are present, but Windows package identity is missing; this does not prove packaged installed-app UI dogfood evidence.";
            return;
        }

        InstalledAppUiDogfoodEvidenceSummary =
            "Packaged installed-app UI dogfood evidence is missing. Windows package identity is not proven and full 1000-prompt local-model dogfood results are not ready. Current run kind: " +
            latestPromptBundleRunResult.RunKind + "; prompt results " + resultCount + "/" + target + ".";
    }

    /// <summary>
    /// Rebuilds FilteredPromptQueue from PromptQueue. The trimmed search text is split on spaces
    /// into terms, with empty entries dropped. A prompt is kept only when every term is found in at
    /// least one of its fields. For "settings clarity", "settings" may match the route name while
    /// "clarity" matches the task text.
    /// </summary>
    private void RefreshFilteredPromptQueue()
    {
        string searchText = PromptQueueSearchText.Trim();
        string[] searchTerms = searchText.Split(
            new[] { ' ' },
            StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        FilteredPromptQueue.Clear();
        foreach (LocalUiDogfoodPromptQueueItem prompt in PromptQueue.Where(prompt => MatchesPromptQueueSearch(prompt, searchTerms)))
        {
            FilteredPromptQueue.Add(prompt);
        }

        // Three summaries: no queue yet, no search text (shows all), or a count of matches out of
        // the total, with the search text quoted.
        PromptQueueSearchSummary = PromptQueue.Count == 0
            ? "Generate the 1000-prompt queue to search dogfood prompts."
            : string.IsNullOrWhiteSpace(searchText)
                ? "Showing all " + FilteredPromptQueue.Count.ToString(CultureInfo.InvariantCulture) + " queued prompts."
                : "Showing " + FilteredPromptQueue.Count.ToString(CultureInfo.InvariantCulture) + " of " +
                    PromptQueue.Count.ToString(CultureInfo.InvariantCulture) + " prompts matching \"" + searchText + "\".";

        // Keeps the selection while it is still visible. Otherwise it moves to the first match, or
        // to null when nothing matches.
        if (SelectedPrompt is null || !FilteredPromptQueue.Contains(SelectedPrompt))
        {
            SelectedPrompt = FilteredPromptQueue.FirstOrDefault();
        }
    }

    /// <summary>
    /// An empty term list matches every prompt, so blank or all-space search text shows the whole
    /// queue.
    /// </summary>
    private static bool MatchesPromptQueueSearch(LocalUiDogfoodPromptQueueItem prompt, IReadOnlyList<string> searchTerms)
    {
        // PromptQueueSearchFields is an iterator, so its fields are enumerated again for each
        // term. Any() stops at the first field that matches.
        return searchTerms.Count == 0 ||
            searchTerms.All(term => PromptQueueSearchFields(prompt).Any(field => ContainsPromptQueueSearchTerm(field, term)));
    }

    /// <summary>
    /// Yields every searchable text of a prompt, followed by each expected UI signal and evidence
    /// target. The queue position is yielded as invariant digits, so a term "42" matches position
    /// 42 but also position 142 or any other field containing "42".
    /// </summary>
    private static IEnumerable<string> PromptQueueSearchFields(LocalUiDogfoodPromptQueueItem prompt)
    {
        yield return prompt.QueuePosition.ToString(CultureInfo.InvariantCulture);
        yield return prompt.PromptId;
        yield return prompt.NextPromptId;
        yield return prompt.PromptChainSummary;
        yield return prompt.PromptRunLink;
        yield return prompt.NextPromptRunLink;
        yield return prompt.PromptRunLinkSummary;
        yield return prompt.RouteKey;
        yield return prompt.RouteDisplayName;
        yield return prompt.Persona;
        yield return prompt.ExperienceArea;
        yield return prompt.Task;
        yield return prompt.ExpectedAction;
        yield return prompt.ExpectedUiSignalsSummary;
        yield return prompt.ExpectedUiEvidenceTargetsSummary;
        yield return prompt.PromptText;
        yield return prompt.ResultReportFileName;
        yield return prompt.RequiredResponseContract;
        yield return prompt.CompactResult;
        foreach (string expectedSignal in prompt.ExpectedUiSignals)
        {
            yield return expectedSignal;
        }

        foreach (string evidenceTarget in prompt.ExpectedUiEvidenceTargets)
        {
            yield return evidenceTarget;
        }
    }

    /// <summary>
    /// Case-insensitive substring test. Null, empty or whitespace fields never match, so prompts
    /// with unset text fields are skipped rather than throwing.
    /// </summary>
    private static bool ContainsPromptQueueSearchTerm(string value, string term)
    {
        return !string.IsNullOrWhiteSpace(value) &&
            value.Contains(term, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Records a failure that stopped the run before any prompt executed. The failure becomes one
    /// prompt result, which is persisted as a one-item run under the given run kind and applied to
    /// the display. Caller-supplied blocked wording then replaces the derived status text.
    /// </summary>
    private async Task PersistPrePromptInfrastructureBlockerAsync(
        LocalUiDogfoodPromptQueueItem prompt,
        string runKind,
        string blockedStatus,
        string blockedNextAction,
        string blockedCodexReadiness,
        string blockedCodexDetail,
        string blockedProviderRuntimeDiagnosis,
        string functionalityIssue,
        string clarityIssue,
        IReadOnlyList<string> fixRecommendations,
        CancellationToken cancellationToken)
    {
        LocalUiDogfoodPromptRunItemResult promptResult = promptBundleService.CreatePromptRunResultFromFailure(
            prompt,
            functionalityIssue,
            clarityIssue,
            fixRecommendations);
        LocalUiDogfoodPromptBundleRunResult runResult = await promptBundleService.PersistPromptRunResultsAsync(
            latestPromptBundle,
            new[] { promptResult },
            runKind,
            cancellationToken).ConfigureAwait(true);
        // Must run before the overrides below, because it sets these same status properties from
        // the Build* helpers and would otherwise overwrite the blocked wording.
        ApplyPromptBundleRunResult(runResult);
        // The packet path comes from the run result just applied. When it is blank, nothing is
        // appended to the blocked texts.
        string codexPacketSummary = string.IsNullOrWhiteSpace(PromptBundleCodexIntakePacketPath)
            ? string.Empty
            : " Codex blocker packet: " + PromptBundleCodexIntakePacketPath + ".";
        PromptBundleFullModelRunStatus = blockedStatus;
        PromptBundleStatus = blockedStatus;
        PromptBundleNextAction = blockedNextAction + codexPacketSummary;
        PromptBundleCodexReadinessStatus = blockedCodexReadiness;
        PromptBundleCodexReadinessDetail = blockedCodexDetail + codexPacketSummary;
        PromptBundleProviderRuntimeRepairDiagnosis = blockedProviderRuntimeDiagnosis + codexPacketSummary;
    }

    /// <summary>
    /// Stores the run result as the latest one and copies its artifact paths, hashes, counts and
    /// collections into bindable state. It then derives the status, readiness, diagnosis, repair
    /// prompt and next-action text. The goal checklist is rebuilt at the end.
    /// </summary>
    private void ApplyPromptBundleRunResult(LocalUiDogfoodPromptBundleRunResult result)
    {
        this.latestPromptBundleRunResult = result;
        PromptBundleRunId = result.RunId;
        PromptBundleRunReportPath = result.ReportPath;
        PromptBundleRunReportSha256 = result.ReportSha256;
        PromptBundleRunResultJsonPath = result.ResultJsonPath;
        PromptBundleRunResultJsonSha256 = result.ResultJsonSha256;
        PromptBundleRunKind = result.RunKind;
        PromptBundleFixHandoffPath = result.FixHandoffPath;
        PromptBundleFixHandoffSha256 = result.FixHandoffSha256;
        PromptBundleCodexIntakePacketPath = result.CodexIntakePacketPath;
        PromptBundleCodexIntakePacketSha256 = result.CodexIntakePacketSha256;
        PromptBundleCodexHandoffChecklist = BuildCodexHandoffChecklist(result);
        // The import path field is seeded with this run's report path.
        PromptBundleImportReportPath = result.ReportPath;
        PromptBundleRunSummary = result.Summary;
        PromptBundleReportFileName = result.ReportFileName;
        PromptCount = result.PromptCount;
        FunctionalityPassedCount = result.FunctionalityPassedCount;
        ClarityPassedCount = result.ClarityPassedCount;
        EasyToFindPassedCount = result.EasyToFindPassedCount;
        EasyToUnderstandPassedCount = result.EasyToUnderstandPassedCount;
        EasyToDoPassedCount = result.EasyToDoPassedCount;
        FailedPromptCount = result.FailedPromptCount;
        PromptFixItemCount = result.FixItemCount;
        FunctionalityFixItemCount = result.FunctionalityFixItemCount;
        ClarityFixItemCount = result.ClarityFixItemCount;
        EasyToFindFixItemCount = result.EasyToFindFixItemCount;
        EasyToUnderstandFixItemCount = result.EasyToUnderstandFixItemCount;
        EasyToDoFixItemCount = result.EasyToDoFixItemCount;
        // When provider/runtime failures produced no fix items, the summary says to rerun rather
        // than claiming a clean run. With 5 fixes split 2/1/1/0/1, the last branch lists "5 UI
        // dogfood fix item(s): 2 functionality, 1 clarity, 1 easy-to-find, 0 easy-to-understand, 1
        // easy-to-do."
        PromptFixQueueSummary = result.InfrastructureFailureCount > 0 && result.FixItemCount == 0
            ? "No UI dogfood fix items were created because " +
                result.InfrastructureFailureCount.ToString(CultureInfo.InvariantCulture) +
                " provider/runtime failure result(s) must be rerun after local model readiness is repaired."
            : result.FixItemCount == 0
            ? "No dogfood fixes were returned by this full bundle run."
            : result.FixItemCount + " UI dogfood fix item(s): " +
                result.FunctionalityFixItemCount + " functionality, " +
                result.ClarityFixItemCount + " clarity, " +
                result.EasyToFindFixItemCount + " easy-to-find, " +
                result.EasyToUnderstandFixItemCount + " easy-to-understand, " +
                result.EasyToDoFixItemCount + " easy-to-do.";
        PromptBundleFixIntakeSummary = result.FixIntakeSummary;
        PromptBundleResultIntakeSummary = result.ResultIntakeSummary;
        PromptBundleCodexReadinessStatus = BuildCodexReadinessStatus(result);
        PromptBundleCodexReadinessDetail = BuildCodexReadinessDetail(result);
        PromptBundleProviderRuntimeRepairDiagnosis = BuildProviderRuntimeRepairDiagnosis(result);
        PromptBundleCodexRepairPrompt = BuildCodexRepairPrompt(result);
        PromptBundleCodexIntakePacket = BuildCodexIntakePacket(result);
        PromptBundleStatus = BuildPromptBundleRunStatus(result);
        PromptBundleNextAction = BuildPromptBundleRunNextAction(result);
        // Each collection is replaced wholesale, so rows from an earlier run never mix with this
        // one.
        PromptRunResults.Clear();
        foreach (LocalUiDogfoodPromptRunItemResult item in result.PromptResults)
        {
            PromptRunResults.Add(item);
        }
        PromptFixQueue.Clear();
        foreach (LocalUiDogfoodFixQueueItem fix in result.FixQueue)
        {
            PromptFixQueue.Add(fix);
        }
        ResultIntakeChecks.Clear();
        foreach (LocalUiDogfoodPromptReadinessItem check in result.ResultIntakeChecks)
        {
            ResultIntakeChecks.Add(check);
        }
        RouteScorecards.Clear();
        foreach (LocalUiDogfoodRunRouteScorecardItem scorecard in result.RouteScorecards)
        {
            RouteScorecards.Add(scorecard);
        }
        LaneScorecards.Clear();
        foreach (LocalUiDogfoodRunLaneScorecardItem scorecard in result.LaneScorecards)
        {
            LaneScorecards.Add(scorecard);
        }
        // Runs after latestPromptBundleRunResult and the counts are updated, so the evidence check
        // and the coverage context see this run.
        RefreshGoalCoverageChecklist();
    }

    /// <summary>
    /// Picks the first instruction after generation. An empty bundle gets the initial text. The
    /// failed-prompt rerun check comes before the full-bundle check, so a rerun bundle never gets
    /// the full-suite wording.
    /// </summary>
    private static string BuildPromptBundleGeneratedNextAction(LocalUiDogfoodPromptBundleSnapshot snapshot)
    {
        if (snapshot.PromptCount == 0)
        {
            return InitialPromptBundleNextAction;
        }

        if (snapshot.IsFailedPromptRerun)
        {
            return "Failed-prompt rerun queue is ready. Run this rerunnable prompt bundle, then rerun the full 1000-prompt suite.";
        }

        if (!snapshot.IsFullBundle)
        {
            return "Prompt queue is ready. Prepare local chat, run the selected prompt limit, then return to the full 1000-prompt suite.";
        }

        return "Full 1000-prompt queue is ready. Prepare local chat, then run the full 1000 prompt suite.";
    }

    /// <summary>
    /// Raises change notifications for the four Can* properties and refreshes CanExecute on the
    /// four full-model commands, so buttons reflect the current running state.
    /// </summary>
    private void NotifyFullModelDogfoodCommandStates()
    {
        OnPropertyChanged(nameof(CanRunFullModelDogfood));
        OnPropertyChanged(nameof(CanRunFullDogfoodSuite));
        OnPropertyChanged(nameof(CanRunPromptBundleThroughFullModel));
        OnPropertyChanged(nameof(CanCancelFullModelDogfood));
        RunFullDogfoodSuiteCommand.NotifyCanExecuteChanged();
        RunPromptBundleThroughFullModelCommand.NotifyCanExecuteChanged();
        ResumePromptBundleFromCheckpointCommand.NotifyCanExecuteChanged();
        CancelFullModelDogfoodCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Not-intake-ready results are classified first: infrastructure failures (with a separate
    /// blocker-packet wording), then non-model runs, then incomplete intake. Ready results are
    /// split by failed prompts, then limited versus full bundle.
    /// </summary>
    private static string BuildPromptBundleRunNextAction(LocalUiDogfoodPromptBundleRunResult result)
    {
        if (!result.IsReadyForCodexIntake)
        {
            if (result.InfrastructureFailureCount > 0)
            {
                // The blocker wording applies only to the two pre-prompt blocked run kinds and
                // only when a packet path exists.
                if (IsPrePromptInfrastructureBlockerRun(result) && !string.IsNullOrWhiteSpace(result.CodexIntakePacketPath))
                {
                    return "Open the Codex blocker packet, repair local model readiness, rerun the affected prompt bundle through full local models, then rerun the full 1000-prompt suite.";
                }

                return "Provider/runtime failures are not UI dogfood findings. Repair local model readiness, rerun the affected prompt bundle through full local models, then return results to Codex.";
            }

            if (!result.IsFullLocalModelRun)
            {
                return "This is not full local model dogfood evidence. Run the full 1000 prompt suite through full local models or import a validated model-run report before handing results to Codex.";
            }

            return "Result intake is not complete. Inspect result-intake checks, rerun missing prompts or import a corrected returned report, then hand the run to Codex.";
        }

        if (result.FailedPromptCount > 0)
        {
            return "Open the Codex handoff checklist, fix failed lanes, build failed rerun, run that rerunnable prompt bundle, then rerun the full 1000-prompt suite.";
        }

        if (!result.IsFullBundleRun)
        {
            return "No failed lanes were returned in this rerun. Rerun the full 1000-prompt suite to close the dogfood loop.";
        }

        return "No failed lanes were returned. Keep the full 1000-prompt suite as regression coverage and rerun it after UI fixes.";
    }

    /// <summary>
    /// Matches the run kind case-insensitively against four known kinds. Any other kind falls
    /// through to a generic line that echoes the kind.
    /// </summary>
    private static string BuildPromptBundleRunStatus(LocalUiDogfoodPromptBundleRunResult result)
    {
        if (string.Equals(result.RunKind, "preview-report", StringComparison.OrdinalIgnoreCase))
        {
            return "Wrote preview report only; this is not full local model dogfood evidence: " + result.Summary;
        }

        if (string.Equals(result.RunKind, "model-run-import", StringComparison.OrdinalIgnoreCase))
        {
            return "Imported full local model dogfood report: " + result.Summary;
        }

        if (string.Equals(result.RunKind, "model-run-cancelled", StringComparison.OrdinalIgnoreCase))
        {
            return "Saved cancelled partial local-model dogfood run: " + result.Summary;
        }

        if (string.Equals(result.RunKind, "model-run", StringComparison.OrdinalIgnoreCase))
        {
            return "Ran prompt bundle through full local models: " + result.Summary;
        }

        return "Processed dogfood results from " + result.RunKind + ": " + result.Summary;
    }

    /// <summary>
    /// Readiness checks go from strongest to weakest: intake-ready with full model and full bundle,
    /// then with full model only, then intake-ready alone. Failure reasons come after, and an empty
    /// run reports that readiness has not been checked.
    /// </summary>
    private static string BuildCodexReadinessStatus(LocalUiDogfoodPromptBundleRunResult result)
    {
        if (result.PromptCount == 0)
        {
            return "Codex readiness has not been checked.";
        }

        if (result.IsReadyForCodexIntake && result.IsFullLocalModelRun && result.IsFullBundleRun)
        {
            return "Codex-ready: full 1000-prompt local model dogfood result.";
        }

        if (result.IsReadyForCodexIntake && result.IsFullLocalModelRun)
        {
            return "Codex-ready for this limited local model bundle; full-suite repair still needs all 1000 prompt results.";
        }

        if (result.IsReadyForCodexIntake)
        {
            return "Codex-ready for this limited bundle; full-suite repair still needs full local model evidence.";
        }

        // The infrastructure branch is reached only when the result is not intake-ready, because
        // every intake-ready case has already returned.
        if (result.InfrastructureFailureCount > 0)
        {
            if (IsPrePromptInfrastructureBlockerRun(result) && !string.IsNullOrWhiteSpace(result.CodexIntakePacketPath))
            {
                return "Codex-ready for model-readiness repair: pre-prompt provider/runtime blocker packet generated; not full-suite UI dogfood evidence.";
            }

            return "Not Codex-ready: provider/runtime failures are not UI dogfood findings.";
        }

        if (!result.IsFullLocalModelRun)
        {
            return "Not Codex-ready: run source is " + result.RunKind + ".";
        }

        return "Not Codex-ready: result-intake checks are incomplete.";
    }

    /// <summary>
    /// Builds one lead-in sentence, then a space and the result-intake summary, appended in every
    /// non-empty case. With 3 infrastructure failures and no blocker packet, the text begins "3
    /// provider/runtime failure result(s) must be rerun". A blocker packet adds a packet sentence
    /// before that count.
    /// </summary>
    private static string BuildCodexReadinessDetail(LocalUiDogfoodPromptBundleRunResult result)
    {
        if (result.PromptCount == 0)
        {
            return "Run or import dogfood results before handing artifacts back to Codex.";
        }

        return (result.InfrastructureFailureCount > 0
            ? (IsPrePromptInfrastructureBlockerRun(result) && !string.IsNullOrWhiteSpace(result.CodexIntakePacketPath)
                ? "Codex blocker packet is ready for model-readiness repair, but no UI dogfood lane findings can be trusted until the affected prompt bundle is rerun. "
                : string.Empty) +
              result.InfrastructureFailureCount.ToString(CultureInfo.InvariantCulture) +
              " provider/runtime failure result(s) must be rerun before UI findings can be trusted."
            : result.IsFullLocalModelRun && result.IsFullBundleRun
                ? "Run source and result count prove full 1000-prompt local model execution."
                : result.IsFullLocalModelRun
                    ? "Run source proves local model execution for this limited bundle, but full-suite repair still needs all 1000 prompt results."
                    : "Run source must be model-run or validated model-run-import before full-suite repair.") +
            " " + result.ResultIntakeSummary;
    }

    /// <summary>
    /// Only the calibration-blocked and suitability-blocked run kinds count as pre-prompt blockers,
    /// compared case-insensitively.
    /// </summary>
    private static bool IsPrePromptInfrastructureBlockerRun(LocalUiDogfoodPromptBundleRunResult result)
    {
        return string.Equals(result.RunKind, "model-run-calibration-blocked", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(result.RunKind, "model-run-suitability-blocked", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Without infrastructure failures, the text only says whether the run was model-scored.
    /// Otherwise it names the count and anchors the first failure row, then gives repair steps and
    /// recommendations.
    /// </summary>
    private static string BuildProviderRuntimeRepairDiagnosis(LocalUiDogfoodPromptBundleRunResult result)
    {
        if (result.PromptCount == 0)
        {
            return "Provider/runtime diagnosis has not run.";
        }

        if (result.InfrastructureFailureCount == 0)
        {
            if (!result.IsFullLocalModelRun)
            {
                return "Provider/runtime diagnosis: no provider/runtime failure rows, but the run source is " + result.RunKind +
                    "; run or import full local-model evidence before Codex repair.";
            }

            return "Provider/runtime diagnosis: no provider/runtime failure rows; dogfood results were model-scored. Continue with lane fixes or full-suite regression.";
        }

        // The first row flagged as an infrastructure failure anchors the diagnosis. It can be null
        // even when the count is above zero, which is why a fallback text follows.
        LocalUiDogfoodPromptRunItemResult? firstFailure = result.PromptResults.FirstOrDefault(promptResult => promptResult.InfrastructureFailure);
        // The anchor reads "PromptId / RouteDisplayName: functionality issues", with the clarity
        // issues appended after a space only when they are not blank.
        string failureAnchor = firstFailure is null
            ? "first failure row was not available"
            : firstFailure.PromptId + " / " + firstFailure.RouteDisplayName + ": " +
              firstFailure.FunctionalityIssues + (string.IsNullOrWhiteSpace(firstFailure.ClarityIssues) ? string.Empty : " " + firstFailure.ClarityIssues);
        // Called with the possibly null first failure, before the final diagnosis text is
        // assembled.
        string recommendationSummary = BuildProviderRuntimeRecommendationSummary(firstFailure);
        return "Provider/runtime repair diagnosis: " +
            result.InfrastructureFailureCount.ToString(CultureInfo.InvariantCulture) +
            " provider/runtime failure row(s) blocked UI scoring. First failure: " +
            failureAnchor +
            ". Next: open Models, verify active full local model and worker/runtime readiness, rerun the affected prompt bundle through full local models, then rerun the full 1000-prompt suite. Recommendations: " +
            recommendationSummary;
    }
}
