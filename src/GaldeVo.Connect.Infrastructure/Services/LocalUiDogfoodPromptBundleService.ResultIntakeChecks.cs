/*
 * Grades a set of returned prompt-run results against the generated prompt queue in a bundle
 * snapshot and produces an ordered list of pass/fail readiness items with human-readable detail.
 * BuildResultIntakeChecks derives shared counts and flags once (duplicates, missing IDs, run-kind
 * proof, bounded-run scope), then each readiness item combines them with the per-result predicates
 * defined below. The predicates split into lane checks (five UX lanes, each with a pass flag and
 * issue text), UI evidence checks (observed versus missing signals and targets against the
 * prompt's expected contract), and queue binding checks keyed by ordinal PromptId. The fix-queue
 * item compares the supplied fix queue length with the number of failed lanes across model-scored
 * results.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed partial class LocalUiDogfoodPromptBundleService : ILocalUiDogfoodPromptBundleService
{
    /// <summary>
    /// Returns twelve items in a fixed order, keyed by CheckKey. Nearly every Passed condition
    /// requires at least one result, so an empty result set fails those items; the fix-queue item
    /// is the exception and passes when both the fix queue and the failed-lane count are zero.
    /// </summary>
    private static IReadOnlyList<LocalUiDogfoodPromptReadinessItem> BuildResultIntakeChecks(
        LocalUiDogfoodPromptBundleSnapshot snapshot,
        IReadOnlyList<LocalUiDogfoodPromptRunItemResult> results,
        IReadOnlyList<LocalUiDogfoodFixQueueItem> fixQueue,
        string reportFileName,
        string reportSha256,
        string runKind)
    {
        // Sorting by QueuePosition gives every later count and All/Any scan one deterministic
        // order; OrderBy is stable, so results sharing a position keep their input order.
        var normalizedResults = results
            .OrderBy(result => result.QueuePosition)
            .ToList();
        // Ordinal set of returned IDs, used below to find queued prompts with no result;
        // duplicates collapse here and are counted separately.
        var resultIds = normalizedResults
            .Select(result => result.PromptId)
            .ToHashSet(StringComparer.Ordinal);
        // Counts distinct IDs that repeat, not extra rows: IDs a, a, a, b give 1.
        var duplicateResultCount = normalizedResults
            .GroupBy(result => result.PromptId, StringComparer.Ordinal)
            .Count(group => group.Count() > 1);
        // PromptQueue IDs must be unique under ordinal comparison, otherwise ToDictionary throws
        // before any check is built.
        var promptsById = snapshot.PromptQueue.ToDictionary(
            prompt => prompt.PromptId,
            StringComparer.Ordinal);
        // Maps each queued prompt to the NextPromptId it should report, so the chain check can
        // compare each result without rescanning the queue.
        var nextPromptIdsByPromptId = snapshot.PromptQueue.ToDictionary(
            prompt => prompt.PromptId,
            prompt => prompt.NextPromptId,
            StringComparer.Ordinal);
        // Feeds the result-binding item, which passes only when this equals the result count.
        var matchingPromptBindingCount = normalizedResults.Count(result => ResultMatchesPromptQueueBinding(result, promptsById));
        // Feeds the result-ui-contract item; results with null evidence collections or unknown IDs
        // count as non-matching.
        var matchingUiContractCount = normalizedResults.Count(result => ResultCoversExpectedUiContract(result, promptsById));
        var infrastructureFailureCount = normalizedResults.Count(result => result.InfrastructureFailure);
        var modelScoredCount = normalizedResults.Count(result => !result.InfrastructureFailure);
        // Counts prompts with at least one failed lane, not lanes; it appears only in the
        // fix-queue detail text, while that item's pass condition uses the per-lane total from
        // CountFailedResultLanes.
        var failedModelScoredLaneCount = normalizedResults.Count(result => !result.InfrastructureFailure && HasFailedLane(result));
        // Blank or "unknown" (any case) leaves the run kind undeclared.
        var hasDeclaredRunKind = !string.IsNullOrWhiteSpace(runKind) &&
            !string.Equals(runKind, "unknown", StringComparison.OrdinalIgnoreCase);
        // All over an empty list is true, so this flag alone does not reject zero results; the
        // run-source item adds its own count check.
        var hasDeclaredResultRunKinds = normalizedResults.All(result =>
            !string.IsNullOrWhiteSpace(result.RunKind) &&
            !string.Equals(result.RunKind, "unknown", StringComparison.OrdinalIgnoreCase));
        // A direct run kind can prove a full local model suite by itself; a "model-run-import"
        // proves it only if every imported result's own run kind does.
        var runProvesFullLocalModelSuite = RunKindProvesFullLocalModel(runKind) ||
            (string.Equals(runKind, "model-run-import", StringComparison.OrdinalIgnoreCase) &&
             normalizedResults.All(result => RunKindProvesFullLocalModel(result.RunKind)));
        // Full-bundle rules apply only when the snapshot is marked full and its prompt count
        // equals FullPromptBundleCount exactly.
        var fullPromptBundleRequired = snapshot.IsFullBundle && snapshot.PromptCount == FullPromptBundleCount;
        // A proven model run that returned some but fewer results than queued prompts is treated
        // as a bounded slice. Example: 1000 queued, 50 returned under a model run gives true; 0 or
        // 1000 returned gives false.
        var boundedLocalModelRun = runProvesFullLocalModelSuite &&
            normalizedResults.Count > 0 &&
            normalizedResults.Count < snapshot.PromptCount;
        // A bounded slice can never stand in for full-bundle evidence, even when the bundle itself
        // is full.
        var fullPromptBundleProven = fullPromptBundleRequired && !boundedLocalModelRun;
        // Counts queued prompts with no returned result; returned IDs absent from the queue do not
        // reduce or raise this number.
        var missingQueuedPromptCount = snapshot.PromptQueue.Count(prompt => !resultIds.Contains(prompt.PromptId));
        // For a bounded slice, missing prompts are reported as outside scope and the missing count
        // used by pass conditions becomes zero. Example: 1000 queued, 50 returned gives outside
        // 950 and missing detail 0.
        var outsideBoundedScopeCount = boundedLocalModelRun ? missingQueuedPromptCount : 0;
        var missingQueuedPromptCountDetail = boundedLocalModelRun ? 0 : missingQueuedPromptCount;

        // Item order is fixed and each Detail is formatted with the invariant culture so counts
        // render the same on every machine.
        return
        [
            new LocalUiDogfoodPromptReadinessItem
            {
                // Passes when results exist, both the run-level and every result-level run kind
                // are declared, and, only when a full bundle is required, the run proves a full
                // local model suite.
                CheckKey = "run-source",
                CheckName = fullPromptBundleProven
                    ? "Full local model result source"
                    : boundedLocalModelRun
                        ? "Bounded local model result source"
                        : "Result source declared",
                Passed = normalizedResults.Count > 0 &&
                    hasDeclaredRunKind &&
                    hasDeclaredResultRunKinds &&
                    (!fullPromptBundleRequired || runProvesFullLocalModelSuite),
                Detail = fullPromptBundleRequired && boundedLocalModelRun
                    ? $"runKind {runKind}; bounded local model slice returned {normalizedResults.Count.ToString(CultureInfo.InvariantCulture)} of {snapshot.PromptCount.ToString(CultureInfo.InvariantCulture)} generated prompts and cannot claim full-suite repair evidence."
                    : fullPromptBundleRequired
                        ? $"runKind {runKind}; full 1000-prompt Codex repair intake requires model-run or model-run-import, not preview-report."
                        : $"runKind {runKind}; result lines with declared run kind {normalizedResults.Count(result => !string.IsNullOrWhiteSpace(result.RunKind)).ToString(CultureInfo.InvariantCulture)} of {normalizedResults.Count.ToString(CultureInfo.InvariantCulture)}."
            },
            new LocalUiDogfoodPromptReadinessItem
            {
                CheckKey = "model-scoring",
                CheckName = "Model scoring completed",
                Passed = normalizedResults.Count > 0 && infrastructureFailureCount == 0,
                Detail = $"{infrastructureFailureCount.ToString(CultureInfo.InvariantCulture)} infrastructure failure result(s); {modelScoredCount.ToString(CultureInfo.InvariantCulture)} model-scored result(s). Provider/runtime failures are not UI dogfood findings."
            },
            new LocalUiDogfoodPromptReadinessItem
            {
                CheckKey = "result-count",
                CheckName = fullPromptBundleProven
                    ? "1000 returned prompt results"
                    : boundedLocalModelRun
                        ? "Bounded returned prompt results"
                        : "Returned prompt result count",
                Passed = normalizedResults.Count > 0 && (boundedLocalModelRun || normalizedResults.Count == snapshot.PromptCount) && missingQueuedPromptCountDetail == 0,
                Detail = boundedLocalModelRun
                    ? $"{normalizedResults.Count.ToString(CultureInfo.InvariantCulture)} returned inside a bounded local-model prompt limit from {snapshot.PromptCount.ToString(CultureInfo.InvariantCulture)} queued prompts; missing {missingQueuedPromptCountDetail.ToString(CultureInfo.InvariantCulture)} inside the bounded run; {outsideBoundedScopeCount.ToString(CultureInfo.InvariantCulture)} remain outside this limited evidence boundary."
                    : $"{normalizedResults.Count.ToString(CultureInfo.InvariantCulture)} returned for {snapshot.PromptCount.ToString(CultureInfo.InvariantCulture)} queued prompts; missing {missingQueuedPromptCount.ToString(CultureInfo.InvariantCulture)}."
            },
            new LocalUiDogfoodPromptReadinessItem
            {
                CheckKey = "result-identity",
                CheckName = "Returned prompt IDs match queue",
                Passed = normalizedResults.Count > 0 &&
                    duplicateResultCount == 0 &&
                    missingQueuedPromptCountDetail == 0 &&
                    normalizedResults.All(result => snapshot.PromptQueue.Any(prompt =>
                        string.Equals(prompt.PromptId, result.PromptId, StringComparison.Ordinal))),
                Detail = boundedLocalModelRun
                    ? $"{duplicateResultCount.ToString(CultureInfo.InvariantCulture)} duplicate IDs; {missingQueuedPromptCountDetail.ToString(CultureInfo.InvariantCulture)} missing IDs inside the bounded run; {outsideBoundedScopeCount.ToString(CultureInfo.InvariantCulture)} prompt(s) remain outside this limited evidence boundary."
                    : $"{duplicateResultCount.ToString(CultureInfo.InvariantCulture)} duplicate IDs; {missingQueuedPromptCount.ToString(CultureInfo.InvariantCulture)} missing IDs."
            },
            new LocalUiDogfoodPromptReadinessItem
            {
                CheckKey = "result-binding",
                CheckName = "Returned prompt links match generated queue",
                Passed = normalizedResults.Count > 0 && matchingPromptBindingCount == normalizedResults.Count,
                Detail = $"{matchingPromptBindingCount.ToString(CultureInfo.InvariantCulture)} result(s) returned the exact generated promptRunLink, queuePosition, and routeKey."
            },
            new LocalUiDogfoodPromptReadinessItem
            {
                CheckKey = "result-chain",
                CheckName = "Returned nextPromptId chain matches queue",
                Passed = normalizedResults.Count > 0 &&
                    normalizedResults.All(result =>
                        nextPromptIdsByPromptId.TryGetValue(result.PromptId, out var expectedNext) &&
                        string.Equals(result.NextPromptId, expectedNext, StringComparison.Ordinal)),
                Detail = $"Checked nextPromptId for {normalizedResults.Count.ToString(CultureInfo.InvariantCulture)} returned result(s)."
            },
            new LocalUiDogfoodPromptReadinessItem
            {
                CheckKey = "result-lanes",
                CheckName = "All five UX lanes returned",
                Passed = normalizedResults.Count > 0 && normalizedResults.All(ResultHasFiveLaneFields),
                Detail = "Requires functionality, clarity, easy-to-find, easy-to-understand, and easy-to-do pass/issues in every result."
            },
            new LocalUiDogfoodPromptReadinessItem
            {
                CheckKey = "result-lane-issues",
                CheckName = "Failed UX lanes include actionable issues",
                Passed = normalizedResults.Count > 0 && normalizedResults.All(ResultHasActionableFailedLaneIssues),
                Detail = $"{normalizedResults.Count(ResultHasActionableFailedLaneIssues).ToString(CultureInfo.InvariantCulture)} result(s) give non-empty, non-'none' issue text for each failed lane."
            },
            new LocalUiDogfoodPromptReadinessItem
            {
                CheckKey = "result-ui-evidence",
                CheckName = "Observed and missing UI evidence returned",
                Passed = normalizedResults.Count > 0 && normalizedResults.All(ResultHasUiEvidenceFields),
                Detail = $"{normalizedResults.Count(ResultHasUiEvidenceFields).ToString(CultureInfo.InvariantCulture)} result(s) include observed/missing UI signals and evidence-target collections."
            },
            new LocalUiDogfoodPromptReadinessItem
            {
                CheckKey = "result-ui-contract",
                CheckName = "Expected UI signal contract covered",
                Passed = normalizedResults.Count > 0 && matchingUiContractCount == normalizedResults.Count,
                Detail = $"{matchingUiContractCount.ToString(CultureInfo.InvariantCulture)} result(s) map every expected UI signal and evidence target to observed or missing collections without contradictions."
            },
            new LocalUiDogfoodPromptReadinessItem
            {
                CheckKey = "fix-queue",
                CheckName = "Fix queue matches model-scored failed lanes",
                Passed = fixQueue.Count == CountFailedResultLanes(normalizedResults),
                Detail = $"{fixQueue.Count.ToString(CultureInfo.InvariantCulture)} fix item(s) for {failedModelScoredLaneCount.ToString(CultureInfo.InvariantCulture)} model-scored failed prompt(s); infrastructure failures stay out of the UI fix queue."
            },
            new LocalUiDogfoodPromptReadinessItem
            {
                CheckKey = "report-artifact",
                CheckName = "Report artifact ready",
                Passed = normalizedResults.Count > 0 &&
                    !string.IsNullOrWhiteSpace(reportFileName) &&
                    !string.IsNullOrWhiteSpace(reportSha256) &&
                    reportFileName.EndsWith(".txt", StringComparison.OrdinalIgnoreCase),
                Detail = string.IsNullOrWhiteSpace(reportFileName)
                    ? "No report file was written."
                    : $"{reportFileName} sha256 {reportSha256}."
            }
        ];
    }

    /// <summary>
    /// A lane counts as present only when its issue text is non-blank, so a passing lane still
    /// needs some text.
    /// </summary>
    private static bool ResultHasFiveLaneFields(LocalUiDogfoodPromptRunItemResult result)
    {
        return !string.IsNullOrWhiteSpace(result.FunctionalityIssues) &&
            !string.IsNullOrWhiteSpace(result.ClarityIssues) &&
            !string.IsNullOrWhiteSpace(result.EasyToFindIssues) &&
            !string.IsNullOrWhiteSpace(result.EasyToUnderstandIssues) &&
            !string.IsNullOrWhiteSpace(result.EasyToDoIssues);
    }

    /// <summary>
    /// Unpacks the five pass/issue pairs so the rule can be applied without depending on the result
    /// type.
    /// </summary>
    private static bool ResultHasActionableFailedLaneIssues(LocalUiDogfoodPromptRunItemResult result)
    {
        return AllFailedLanesHaveActionableIssues(
            result.FunctionalityPass,
            result.FunctionalityIssues,
            result.ClarityPass,
            result.ClarityIssues,
            result.EasyToFindPass,
            result.EasyToFindIssues,
            result.EasyToUnderstandPass,
            result.EasyToUnderstandIssues,
            result.EasyToDoPass,
            result.EasyToDoIssues);
    }

    /// <summary>
    /// True only when each of the five lanes either passed or carries actionable issue text; the
    /// first failing lane short-circuits the rest.
    /// </summary>
    private static bool AllFailedLanesHaveActionableIssues(
        bool functionalityPass,
        string? functionalityIssues,
        bool clarityPass,
        string? clarityIssues,
        bool easyToFindPass,
        string? easyToFindIssues,
        bool easyToUnderstandPass,
        string? easyToUnderstandIssues,
        bool easyToDoPass,
        string? easyToDoIssues)
    {
        return FailedLaneIssueIsActionable(functionalityPass, functionalityIssues) &&
            FailedLaneIssueIsActionable(clarityPass, clarityIssues) &&
            FailedLaneIssueIsActionable(easyToFindPass, easyToFindIssues) &&
            FailedLaneIssueIsActionable(easyToUnderstandPass, easyToUnderstandIssues) &&
            FailedLaneIssueIsActionable(easyToDoPass, easyToDoIssues);
    }

    /// <summary>
    /// A passing lane needs no issue text; a failing one must carry actionable text.
    /// </summary>
    private static bool FailedLaneIssueIsActionable(bool passed, string? issue)
    {
        return passed || LaneIssueIsActionable(issue);
    }

    /// <summary>
    /// Decides whether issue text carries real content rather than a placeholder.
    /// </summary>
    private static bool LaneIssueIsActionable(string? issue)
    {
        // Null, empty or whitespace-only text is never actionable.
        if (string.IsNullOrWhiteSpace(issue))
        {
            return false;
        }

        // Strips surrounding whitespace and then leading and trailing '.', '!' and '?', so " None.
        // " is looked up as "None".
        var normalized = issue.Trim().Trim('.', '!', '?');
        // Matching against the non-actionable values follows that set's own comparer.
        return !NonActionableLaneIssueValues.Contains(normalized);
    }

    /// <summary>
    /// Checks that the four collections are present; empty lists still pass.
    /// </summary>
    private static bool ResultHasUiEvidenceFields(LocalUiDogfoodPromptRunItemResult result)
    {
        return result.ObservedUiSignals is not null &&
            result.MissingUiSignals is not null &&
            result.ObservedUiEvidenceTargets is not null &&
            result.MissingUiEvidenceTargets is not null;
    }

    /// <summary>
    /// Binds a result to its queued prompt by PromptId, then requires the same run link, queue
    /// position and route key.
    /// </summary>
    private static bool ResultMatchesPromptQueueBinding(
        LocalUiDogfoodPromptRunItemResult result,
        IReadOnlyDictionary<string, LocalUiDogfoodPromptQueueItem> promptsById)
    {
        // An unknown PromptId fails immediately; string fields use ordinal comparison, so casing
        // or whitespace differences fail the match.
        return promptsById.TryGetValue(result.PromptId, out var expectedPrompt) &&
            string.Equals(result.PromptRunLink, expectedPrompt.PromptRunLink, StringComparison.Ordinal) &&
            result.QueuePosition == expectedPrompt.QueuePosition &&
            string.Equals(result.RouteKey, expectedPrompt.RouteKey, StringComparison.Ordinal);
    }

    /// <summary>
    /// Checks UI signals and evidence targets separately; both must be fully covered for the result
    /// to count.
    /// </summary>
    private static bool ResultCoversExpectedUiContract(
        LocalUiDogfoodPromptRunItemResult result,
        IReadOnlyDictionary<string, LocalUiDogfoodPromptQueueItem> promptsById)
    {
        // Guards against null collections and unknown IDs before the expected prompt is
        // dereferenced.
        if (!ResultHasUiEvidenceFields(result) || !promptsById.TryGetValue(result.PromptId, out var expectedPrompt))
        {
            return false;
        }

        return ResultCoversExpectedItems(
                expectedPrompt.ExpectedUiSignals,
                result.ObservedUiSignals,
                result.MissingUiSignals) &&
            ResultCoversExpectedItems(
                expectedPrompt.ExpectedUiEvidenceTargets,
                result.ObservedUiEvidenceTargets,
                result.MissingUiEvidenceTargets);
    }

    /// <summary>
    /// An expected item is covered when it appears in observed or missing but not both; extra
    /// returned items that were never expected are ignored, and an empty expected list always
    /// passes.
    /// </summary>
    private static bool ResultCoversExpectedItems(
        IReadOnlyList<string> expectedItems,
        IReadOnlyList<string> observedItems,
        IReadOnlyList<string> missingItems)
    {
        // Blank entries are dropped so they cannot satisfy an expected item.
        var observedSet = observedItems.Where(item => !string.IsNullOrWhiteSpace(item)).ToHashSet(StringComparer.Ordinal);
        var missingSet = missingItems.Where(item => !string.IsNullOrWhiteSpace(item)).ToHashSet(StringComparer.Ordinal);
        // Union of observed and missing, used to require that every expected item was reported
        // somewhere.
        var returnedSet = observedSet.Concat(missingSet).ToHashSet(StringComparer.Ordinal);

        // Example: expected {A, B}, observed {A}, missing {B} passes; observed {A}, missing {A, B}
        // fails because A is contradictory; observed {A}, missing {} fails because B is
        // unreported.
        return !expectedItems.Any(item => observedSet.Contains(item) && missingSet.Contains(item)) &&
            expectedItems.All(returnedSet.Contains);
    }

    /// <summary>
    /// Gives the expected fix queue length: one item per failed lane, summed over results.
    /// </summary>
    private static int CountFailedResultLanes(IReadOnlyList<LocalUiDogfoodPromptRunItemResult> results)
    {
        // Infrastructure-failure results are skipped entirely; each false pass flag adds one, so a
        // result failing clarity and easy-to-do contributes 2.
        return results
            .Where(result => !result.InfrastructureFailure)
            .Sum(result =>
                (!result.FunctionalityPass ? 1 : 0) +
                (!result.ClarityPass ? 1 : 0) +
                (!result.EasyToFindPass ? 1 : 0) +
                (!result.EasyToUnderstandPass ? 1 : 0) +
                (!result.EasyToDoPass ? 1 : 0));
    }
}
