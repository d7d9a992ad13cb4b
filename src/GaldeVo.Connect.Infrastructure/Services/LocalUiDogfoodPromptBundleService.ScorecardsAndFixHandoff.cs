/*
 * Turns a run's per-prompt results and fix queue into route and lane scorecards, and renders the
 * run as a Markdown fix handoff. Route scorecards group results by route key and put routes with
 * the most fix items first. Lane scorecards drop infrastructure failures and summarize each of the
 * five UX lanes through one shared helper that takes a pass selector and an issue selector. The
 * handoff combines the run counts, the formatted scorecards and the sorted fix queue. It switches
 * to a readiness-only wording when provider/runtime failures occurred but no fix items were
 * produced.
 */
using System.Globalization;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed partial class LocalUiDogfoodPromptBundleService : ILocalUiDogfoodPromptBundleService
{
    /// <summary>
    /// Groups results by exact, case-sensitive route key and counts lane passes and fix items per
    /// route. Unlike the lane scorecards, infrastructure failures are not filtered out here, so
    /// they count toward PromptCount. Routes sort by fix count descending, then failed prompt count
    /// descending, then display name ignoring case. For example, routes A and B both with 3 fixes
    /// but 1 and 2 failed prompts come out as B then A.
    /// </summary>
    private static IReadOnlyList<LocalUiDogfoodRunRouteScorecardItem> BuildRouteScorecards(
        IReadOnlyList<LocalUiDogfoodPromptRunItemResult> results,
        IReadOnlyList<LocalUiDogfoodFixQueueItem> fixQueue)
    {
        return results
            .GroupBy(result => result.RouteKey, StringComparer.Ordinal)
            .Select(group =>
            {
                // GroupBy never yields an empty group, so index 0 below always exists. Ordering by
                // queue position makes the route's display name come from its earliest-queued
                // prompt.
                var groupResults = group
                    .OrderBy(result => result.QueuePosition)
                    .ToList();
                // Fixes are matched to a route by ordinal key, so a fix whose key differs only in
                // case counts toward no route. A fix for a route with no results produces no
                // scorecard at all.
                var groupFixes = fixQueue
                    .Where(fix => string.Equals(fix.RouteKey, group.Key, StringComparison.Ordinal))
                    .ToList();

                return new LocalUiDogfoodRunRouteScorecardItem
                {
                    RouteKey = group.Key,
                    RouteDisplayName = groupResults[0].RouteDisplayName,
                    PromptCount = groupResults.Count,
                    FailedPromptCount = groupResults.Count(HasFailedLane),
                    FunctionalityPassedCount = groupResults.Count(result => result.FunctionalityPass),
                    ClarityPassedCount = groupResults.Count(result => result.ClarityPass),
                    EasyToFindPassedCount = groupResults.Count(result => result.EasyToFindPass),
                    EasyToUnderstandPassedCount = groupResults.Count(result => result.EasyToUnderstandPass),
                    EasyToDoPassedCount = groupResults.Count(result => result.EasyToDoPass),
                    FixItemCount = groupFixes.Count
                };
            })
            .OrderByDescending(scorecard => scorecard.FixItemCount)
            .ThenByDescending(scorecard => scorecard.FailedPromptCount)
            .ThenBy(scorecard => scorecard.RouteDisplayName, StringComparer.OrdinalIgnoreCase)
            .ThenBy(scorecard => scorecard.RouteKey, StringComparer.Ordinal)
            .ToList();
    }


    private static IReadOnlyList<LocalUiDogfoodRunLaneScorecardItem> BuildLaneScorecards(
        IReadOnlyList<LocalUiDogfoodPromptRunItemResult> results,
        IReadOnlyList<LocalUiDogfoodFixQueueItem> fixQueue)
    {
        // Only model-scored results are counted, so a lane's PromptCount can be lower than the
        // run's prompt count. Sorting by queue position makes "first failed" mean the earliest
        // failure in the queue.
        var modelScoredResults = results
            .Where(result => !result.InfrastructureFailure)
            .OrderBy(result => result.QueuePosition)
            .ToList();

        // The five lanes are emitted in this fixed order. Each lane key is what fix items'
        // ResultLane is compared against when counting that lane's fixes.
        return
        [
            BuildLaneScorecard(
                "functionality",
                "Functionality",
                modelScoredResults,
                fixQueue,
                result => result.FunctionalityPass,
                result => result.FunctionalityIssues),
            BuildLaneScorecard(
                "clarity",
                "Clarity",
                modelScoredResults,
                fixQueue,
                result => result.ClarityPass,
                result => result.ClarityIssues),
            BuildLaneScorecard(
                "easy-to-find",
                "Easy to find",
                modelScoredResults,
                fixQueue,
                result => result.EasyToFindPass,
                result => result.EasyToFindIssues),
            BuildLaneScorecard(
                "easy-to-understand",
                "Easy to understand",
                modelScoredResults,
                fixQueue,
                result => result.EasyToUnderstandPass,
                result => result.EasyToUnderstandIssues),
            BuildLaneScorecard(
                "easy-to-do",
                "Easy to do",
                modelScoredResults,
                fixQueue,
                result => result.EasyToDoPass,
                result => result.EasyToDoIssues)
        ];
    }

    /// <summary>
    /// Builds one lane summary from the shared result list. The lane's pass and issue values are
    /// read through the two selectors. PassedCount plus FailedCount always equals PromptCount.
    /// FixItemCount matches ResultLane to the lane key ignoring case and across all routes. This
    /// differs from the ordinal route matching above.
    /// </summary>
    private static LocalUiDogfoodRunLaneScorecardItem BuildLaneScorecard(
        string laneKey,
        string laneName,
        IReadOnlyList<LocalUiDogfoodPromptRunItemResult> modelScoredResults,
        IReadOnlyList<LocalUiDogfoodFixQueueItem> fixQueue,
        Func<LocalUiDogfoodPromptRunItemResult, bool> lanePassed,
        Func<LocalUiDogfoodPromptRunItemResult, string> laneIssue)
    {
        // With four results passing true, false, true, false, this picks the second result and the
        // counts are 2 passed and 2 failed. When nothing fails, both first-failure fields become
        // empty strings and the issue selector is never called.
        var firstFailedResult = modelScoredResults.FirstOrDefault(result => !lanePassed(result));
        return new LocalUiDogfoodRunLaneScorecardItem
        {
            LaneKey = laneKey,
            LaneName = laneName,
            PromptCount = modelScoredResults.Count,
            PassedCount = modelScoredResults.Count(lanePassed),
            FailedCount = modelScoredResults.Count(result => !lanePassed(result)),
            FixItemCount = fixQueue.Count(fix => string.Equals(fix.ResultLane, laneKey, StringComparison.OrdinalIgnoreCase)),
            FirstFailedPromptId = firstFailedResult?.PromptId ?? string.Empty,
            FirstIssue = firstFailedResult is null ? string.Empty : laneIssue(firstFailedResult)
        };
    }

    /// <summary>
    /// Builds the handoff in a fixed section order: header and mode, evidence boundary, intake
    /// summaries and counts, lane scorecards, the top 12 route scorecards, rerun steps and the
    /// repair prompt. The fix queue sections come last and depend on whether the queue is empty.
    /// </summary>
    private static string BuildFixHandoff(LocalUiDogfoodPromptBundleRunResult result)
    {
        var rerunReportFileName = BuildRerunReportFileName(result);
        // The sorted queue is materialized once because it is checked for length, partly
        // enumerated for the priority list and fully enumerated for the detailed list.
        var sortedFixQueue = OrderFixQueueForIntake(result.FixQueue)
            .ToArray();
        // Readiness-only mode needs at least one infrastructure failure and zero fix items. With 2
        // infrastructure failures and 0 fixes the handoff asks for readiness repair. With 2
        // failures and 1 fix it stays in repair mode.
        var readinessOnlyHandoff = result.InfrastructureFailureCount > 0 && result.FixItemCount == 0;
        var handoffMode = readinessOnlyHandoff
            ? "Use it as the next Codex readiness prompt: repair local model readiness, rerun the affected prompt bundle, and do not treat provider/runtime failures as UI findings."
            : "Use it as the next Codex repair prompt: fix failed functionality, clarity, easy-to-find, easy-to-understand, and easy-to-do lanes, then rerun the full prompt bundle.";

        // Counts are formatted with the invariant culture so the numbers read the same on any
        // machine locale. Each "pass/fail" line prints the lane's passed count over the total
        // prompt count, for example 7/10.
        var builder = new System.Text.StringBuilder()
            .AppendLine("# GaldeVo Connect UI Dogfood Fix Handoff")
            .AppendLine()
            .AppendLine("This file is generated by GaldeVo Connect after running the rerunnable UI dogfood AI prompt queue.")
            .AppendLine(handoffMode)
            .AppendLine()
            .AppendLine("## Evidence Boundary")
            .AppendLine()
            .AppendLine(BuildCodexEvidenceBoundary(result))
            .AppendLine()
            .AppendLine("## Fix Intake Summary")
            .AppendLine()
            .AppendLine(result.ResultIntakeSummary)
            .AppendLine()
            .AppendLine(result.FixIntakeSummary)
            .AppendLine()
            .AppendLine($"- Schema: {result.Schema}")
            .AppendLine($"- Run: {result.RunId}")
            .AppendLine($"- Run kind: {result.RunKind}")
            .AppendLine($"- Prompt bundle: {result.PromptBundleId}")
            .AppendLine($"- Prompt count: {result.PromptCount.ToString(CultureInfo.InvariantCulture)}")
            .AppendLine($"- Failed prompts: {result.FailedPromptCount.ToString(CultureInfo.InvariantCulture)}")
            .AppendLine($"- Functionality pass/fail: {result.FunctionalityPassedCount.ToString(CultureInfo.InvariantCulture)}/{result.PromptCount.ToString(CultureInfo.InvariantCulture)}")
            .AppendLine($"- Clarity pass/fail: {result.ClarityPassedCount.ToString(CultureInfo.InvariantCulture)}/{result.PromptCount.ToString(CultureInfo.InvariantCulture)}")
            .AppendLine($"- Easy-to-find pass/fail: {result.EasyToFindPassedCount.ToString(CultureInfo.InvariantCulture)}/{result.PromptCount.ToString(CultureInfo.InvariantCulture)}")
            .AppendLine($"- Easy-to-understand pass/fail: {result.EasyToUnderstandPassedCount.ToString(CultureInfo.InvariantCulture)}/{result.PromptCount.ToString(CultureInfo.InvariantCulture)}")
            .AppendLine($"- Easy-to-do pass/fail: {result.EasyToDoPassedCount.ToString(CultureInfo.InvariantCulture)}/{result.PromptCount.ToString(CultureInfo.InvariantCulture)}")
            .AppendLine($"- Fix items: {result.FixItemCount.ToString(CultureInfo.InvariantCulture)}")
            .AppendLine(
                $"- Lane fix counts: functionality {result.FunctionalityFixItemCount.ToString(CultureInfo.InvariantCulture)}, clarity {result.ClarityFixItemCount.ToString(CultureInfo.InvariantCulture)}, easy-to-find {result.EasyToFindFixItemCount.ToString(CultureInfo.InvariantCulture)}, easy-to-understand {result.EasyToUnderstandFixItemCount.ToString(CultureInfo.InvariantCulture)}, easy-to-do {result.EasyToDoFixItemCount.ToString(CultureInfo.InvariantCulture)}")
            .AppendLine($"- Text report: {result.ReportPath}")
            .AppendLine($"- Structured run JSON: {result.ResultJsonPath}")
            .AppendLine()
            .AppendLine("## UX Lane Scorecards")
            .AppendLine()
            .Append(FormatLaneScorecards(result.LaneScorecards))
            .AppendLine()
            .AppendLine("## Route Lane Scorecards")
            .AppendLine()
            .Append(FormatRouteScorecards(result.RouteScorecards, 12))
            .AppendLine()
            .AppendLine("## Rerun Bundle")
            .AppendLine()
            .AppendLine("- In GaldeVo Connect Dogfood Suite, choose Build failed rerun after fixes.")
            .AppendLine("- Run the failed-prompt rerun bundle as the same AI prompt queue, not a separate test system.")
            .AppendLine($"- Expected rerun report: {rerunReportFileName}")
            .AppendLine("- After the failed-prompt rerun passes, rerun the full 1000-prompt bundle.")
            .AppendLine()
            .AppendLine("## Codex Repair Prompt")
            .AppendLine()
            .AppendLine($"Codex evidence boundary: {BuildCodexEvidenceBoundary(result)}")
            .AppendLine()
            .AppendLine(
                readinessOnlyHandoff
                    ? "Read this handoff, the structured run JSON, and the text report above. Start with the Fix Intake Summary. Repair local model readiness first, then rerun the affected prompt bundle so GaldeVo Connect can return model-scored UI findings. Keep dogfood tests as rerunnable AI prompts inside the app."
                    : "Read this handoff, the structured run JSON, and the text report above. Start with the Fix Intake Summary and Priority Fix Queue. Fix failed GaldeVo Connect UI dogfood functionality and clarity/easy-to-find/easy-to-understand/easy-to-do lanes. Keep dogfood tests as rerunnable AI prompts inside the app, keep Settings centralized with plugin settings tabs, then build the failed-prompt rerun bundle and rerun the full prompt bundle.")
            .AppendLine();

        // An empty queue ends the document early with a plain Fix Queue note, so the Priority Fix
        // Queue section never appears in that case.
        if (sortedFixQueue.Length == 0)
        {
            if (readinessOnlyHandoff)
            {
                builder
                    .AppendLine("## Provider/runtime failures")
                    .AppendLine();
                // At most 12 infrastructure failures are listed. The failure text shown for each
                // one is taken from its FunctionalityIssues field.
                foreach (var failure in result.PromptResults
                    .Where(promptResult => promptResult.InfrastructureFailure)
                    .Take(12))
                {
                    builder
                        .AppendLine($"- {failure.PromptId} / {failure.RouteDisplayName}: {failure.FunctionalityIssues}")
                        .AppendLine($"  - Prompt run link: {failure.PromptRunLink}")
                        .AppendLine($"  - Recommendation: {FormatReportList(failure.FixRecommendations)}");
                }

                builder.AppendLine();
            }

            // The closing message depends on the mode. It tells the reader either that readiness
            // must be repaired before rerunning, or that the full bundle returned no fixes.
            return builder
                .AppendLine("## Fix Queue")
                .AppendLine()
                .AppendLine(readinessOnlyHandoff
                    ? "No UI dogfood fix items were created because provider/runtime failures must be rerun after local model readiness is repaired."
                    : "No dogfood fixes were returned by this full bundle run.")
                .ToString();
        }

        // The priority section is a compact view of the first 12 sorted fixes and shows only the
        // missing signals and targets.
        builder
            .AppendLine("## Priority Fix Queue")
            .AppendLine();
        foreach (var fix in sortedFixQueue.Take(12))
        {
            builder
                .AppendLine($"- [{fix.Severity}] {fix.ResultLane} / {fix.RouteDisplayName} / {fix.FixId}")
                .AppendLine($"  - Prompt: {fix.PromptId} at queue position {fix.QueuePosition.ToString(CultureInfo.InvariantCulture)}")
                .AppendLine($"  - Prompt run link: {fix.PromptRunLink}")
                .AppendLine($"  - Issue: {fix.Issue}")
                .AppendLine($"  - Missing UI signals: {FormatReportList(fix.MissingUiSignals)}")
                .AppendLine($"  - Missing UI evidence targets: {FormatReportList(fix.MissingUiEvidenceTargets)}")
                .AppendLine($"  - Recommendation: {fix.Recommendation}");
        }

        builder.AppendLine();
        builder
            .AppendLine("## Fix Queue")
            .AppendLine();
        // Every fix is repeated here under its own FixId heading, with observed and missing
        // signals and targets plus its report file. Any fix beyond the first 12 appears only in
        // this section.
        foreach (var fix in sortedFixQueue)
        {
            builder
                .AppendLine($"### {fix.FixId}")
                .AppendLine()
                .AppendLine($"- Severity: {fix.Severity}")
                .AppendLine($"- Result lane: {fix.ResultLane}")
                .AppendLine($"- Prompt: {fix.PromptId} at queue position {fix.QueuePosition.ToString(CultureInfo.InvariantCulture)}")
                .AppendLine($"- Prompt run link: {fix.PromptRunLink}")
                .AppendLine($"- Route: {fix.RouteDisplayName} ({fix.RouteKey})")
                .AppendLine($"- Issue: {fix.Issue}")
                .AppendLine($"- Observed UI signals: {FormatReportList(fix.ObservedUiSignals)}")
                .AppendLine($"- Missing UI signals: {FormatReportList(fix.MissingUiSignals)}")
                .AppendLine($"- Observed UI evidence targets: {FormatReportList(fix.ObservedUiEvidenceTargets)}")
                .AppendLine($"- Missing UI evidence targets: {FormatReportList(fix.MissingUiEvidenceTargets)}")
                .AppendLine($"- Recommendation: {fix.Recommendation}")
                .AppendLine($"- Report file: {fix.ReportFileName}")
                .AppendLine();
        }

        // The non-empty path has no mode-specific closing text, because the repair prompt above
        // already carries the mode wording.
        return builder.ToString();
    }
}
