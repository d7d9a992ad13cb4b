/*
 * Turns a local-model dogfood run into the text the UX smoke test screen shows or hands off: a
 * run-mode hint for the prompt start and limit controls, a repair prompt, a numbered handoff
 * checklist, a markdown intake packet, and calibration stream and start diagnostics. The repair
 * prompt and intake packet make the same "infrastructure repair" decision and share the
 * evidence-boundary text, the fix-queue ordering and the scorecard formatters, so both documents
 * agree on wording and order. Every method is static except UpdateFullModelPromptRunModeSummary,
 * the only one that reads or writes view-model state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.App.Services.LocalUiDogfood;
using GaldeVo.Connect.Core.Domain;
using ISettingsService = GaldeVo.Connect.App.Services.ISettingsService;

namespace GaldeVo.Connect.App.ViewModels;

/// <summary>
/// UX smoke test mode (dev preview / QA feature).
/// </summary>
public sealed partial class UxSmokeTestViewModel : ViewModelBase
{
    /// <summary>
    /// Stores the result rather than computing it on read, so the summary goes stale until this
    /// runs again after latestPromptBundle, FullModelPromptStartPosition or FullModelPromptRunLimit
    /// changes.
    /// </summary>
    private void UpdateFullModelPromptRunModeSummary()
    {
        FullModelPromptRunModeSummary = BuildFullModelPromptRunModeSummary(
            latestPromptBundle,
            FullModelPromptStartPosition,
            FullModelPromptRunLimit);
    }

    /// <summary>
    /// Picks one of four messages, checked in order: empty bundle, non-full bundle, limit at or
    /// above FullModelPromptRunLimitMaximum, then prompt-limit mode. For example, a full bundle
    /// with start 25 and limit 200 gives "runs 200/1000 prompts starting at prompt 0025", because
    /// the "0000" format pads the start to four digits.
    /// </summary>
    private static string BuildFullModelPromptRunModeSummary(
        LocalUiDogfoodPromptBundleSnapshot snapshot,
        int promptStartPosition,
        int promptLimit)
    {
        // Checked first, so a snapshot with no prompts gets the generate hint whatever its
        // IsFullBundle flag says.
        if (snapshot.PromptCount == 0)
        {
            return "Full suite mode: generate the 1000-prompt queue before running local-model dogfood. The primary full-suite button targets all 1000 prompts.";
        }

        if (!snapshot.IsFullBundle)
        {
            // The limit is shown as given, even when it exceeds the bundle's PromptCount.
            return $"Limited bundle mode: Run prompt limit with model runs up to {promptLimit.ToString(CultureInfo.InvariantCulture)} prompt(s) from this {snapshot.PromptCount.ToString(CultureInfo.InvariantCulture)}-prompt bundle. Generate 1000 prompts before claiming full-suite evidence.";
        }

        if (promptLimit >= FullModelPromptRunLimitMaximum)
        {
            return "Full suite mode: Run Full 1000 Prompt Suite sets the target to all 1000 prompts. Run prompt limit with model also targets 1000 while the prompt limit is 1000.";
        }

        return $"Prompt limit mode: Run prompt limit with model runs {promptLimit.ToString(CultureInfo.InvariantCulture)}/1000 prompts starting at prompt {promptStartPosition.ToString("0000", CultureInfo.InvariantCulture)} for bounded or resumed local-model checks. Run Full 1000 Prompt Suite resets the start to 0001, limit to 1000, and runs all prompts.";
    }

    /// <summary>
    /// Falls back to generic advice when there is no failure or it carries no recommendations.
    /// Otherwise it lists the high-signal findings first, in their original order, then the first
    /// three recommendations. Duplicates keep their first position, and the list is capped at five.
    /// For example, recommendations [A, B (mentions architecture), C, D] yield "B; A; C".
    /// </summary>
    private static string BuildProviderRuntimeRecommendationSummary(LocalUiDogfoodPromptRunItemResult? firstFailure)
    {
        if (firstFailure is null || firstFailure.FixRecommendations.Count == 0)
        {
            return "Rerun the affected prompt bundle after repairing local model readiness.";
        }

        // Blank entries are dropped before Distinct, so whitespace never takes one of the five
        // slots. Distinct keeps the first occurrence, so a high-signal finding that is also among
        // the first three appears once, in its high-signal position.
        List<string> providerFindingSummaries = firstFailure.FixRecommendations
            .Where(IsHighSignalProviderRuntimeFinding)
            .Concat(firstFailure.FixRecommendations.Take(3))
            .Where(finding => !string.IsNullOrWhiteSpace(finding))
            .Distinct(StringComparer.Ordinal)
            .Take(5)
            .ToList();
        return string.Join("; ", providerFindingSummaries);
    }

    /// <summary>
    /// Plain case-insensitive substring tests. The shorter "worker handoff" test already matches
    /// anything the longer Provider SDK phrase matches, and "architecture" matches any finding that
    /// merely mentions the word.
    /// </summary>
    private static bool IsHighSignalProviderRuntimeFinding(string finding)
    {
        return finding.Contains("runtime readiness gate", StringComparison.OrdinalIgnoreCase) ||
               finding.Contains("GGUF runtime compatibility blocked", StringComparison.OrdinalIgnoreCase) ||
               finding.Contains("architecture", StringComparison.OrdinalIgnoreCase) ||
               finding.Contains("Provider SDK stopped before worker handoff", StringComparison.OrdinalIgnoreCase) ||
               finding.Contains("worker handoff", StringComparison.OrdinalIgnoreCase) ||
               finding.Contains("Latest progress", StringComparison.OrdinalIgnoreCase) ||
               finding.Contains("token event", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The repair prompt has a fixed header block, then the lane and route scorecards (routes
    /// capped at eight), then guidance. The tail depends on the fix queue: up to eight ordered fix
    /// items, or, when the queue is empty, a closing note preceded by provider/runtime failures in
    /// infrastructure-repair mode.
    /// </summary>
    private static string BuildCodexRepairPrompt(LocalUiDogfoodPromptBundleRunResult result)
    {
        // True only when infrastructure failures exist and no fix items were produced. For
        // example, 3 infrastructure failures with 0 fix items switches every conditional line to
        // readiness-repair wording, while 3 failures with 1 fix item keeps the normal fix wording.
        bool infrastructureRepair = result.InfrastructureFailureCount > 0 && result.FixItemCount == 0;
        StringBuilder builder = new StringBuilder()
            .AppendLine(
                infrastructureRepair
                    ? "Read the GaldeVo Connect UI dogfood results and repair local model readiness before treating any lane as a UI finding."
                    : "Read the GaldeVo Connect UI dogfood results and fix the failed lanes.")
            .AppendLine()
            .AppendLine("Codex evidence boundary: " + BuildCodexEvidenceBoundary(result))
            .AppendLine()
            .AppendLine("Fix handoff: " + result.FixHandoffPath)
            .AppendLine("Structured run JSON: " + result.ResultJsonPath)
            .AppendLine("Text report: " + result.ReportPath)
            .AppendLine("Prompt bundle: " + result.PromptBundleId)
            .AppendLine("Run: " + result.RunId)
            .AppendLine("Run kind: " + result.RunKind)
            .AppendLine("Result intake: " + result.ResultIntakeSummary)
            .AppendLine("Fix intake: " + result.FixIntakeSummary)
            .AppendLine(
                "Result: " +
                result.FailedPromptCount.ToString(CultureInfo.InvariantCulture) + " failed prompt(s), " +
                result.FunctionalityFixItemCount.ToString(CultureInfo.InvariantCulture) + " functionality fix item(s), " +
                result.ClarityFixItemCount.ToString(CultureInfo.InvariantCulture) + " clarity fix item(s), " +
                result.EasyToFindFixItemCount.ToString(CultureInfo.InvariantCulture) + " easy-to-find fix item(s), " +
                result.EasyToUnderstandFixItemCount.ToString(CultureInfo.InvariantCulture) + " easy-to-understand fix item(s), " +
                result.EasyToDoFixItemCount.ToString(CultureInfo.InvariantCulture) + " easy-to-do fix item(s).")
            .AppendLine()
            .AppendLine("UX lane scorecards:")
            .Append(FormatLaneScorecards(result.LaneScorecards))
            .AppendLine()
            .AppendLine("Route scorecards:")
            .Append(FormatRouteScorecards(result.RouteScorecards, limit: 8))
            .AppendLine()
            .AppendLine(
                infrastructureRepair
                    ? "Keep dogfood tests as rerunnable AI prompts inside the app. Repair local model readiness, rerun the affected prompt bundle, then inspect model-scored UI findings."
                    : "Keep dogfood tests as rerunnable AI prompts inside the app. Keep Settings centralized, including plugin settings tabs. Repair failed functionality first, then clarity/easy-to-find/easy-to-understand/easy-to-do issues.")
            .AppendLine(
                infrastructureRepair
                    ? "Rerun: In Dogfood Suite, rerun the affected prompt bundle after local model readiness is repaired, then rerun the full 1000-prompt bundle."
                    : "Rerun: In Dogfood Suite, choose Build failed rerun, run that rerunnable prompt bundle, then rerun the full 1000-prompt bundle.");

        // This tests FixQueue.Count, not FixItemCount, so the empty-queue branch and the
        // infrastructure flag are decided from two different properties.
        if (result.FixQueue.Count == 0)
        {
            if (infrastructureRepair)
            {
                builder.AppendLine().AppendLine("Provider/runtime failures:");
                // Takes the first eight infrastructure-failed prompts in result order. This is not
                // the severity ordering used for fix items.
                foreach (LocalUiDogfoodPromptRunItemResult promptResult in result.PromptResults
                             .Where(promptResult => promptResult.InfrastructureFailure)
                             .Take(8))
                {
                    // All of a prompt's recommendations are joined with "; " with no cap, so one
                    // long recommendation list can make this line very long.
                    builder.AppendLine("- " + promptResult.PromptId + " / " + promptResult.RouteDisplayName + ": " + promptResult.FunctionalityIssues + " Recommendation: " + string.Join("; ", promptResult.FixRecommendations));
                }
            }

            // TrimEnd drops the trailing newline, so the prompt ends on its last sentence.
            return builder.AppendLine()
                .AppendLine(
                    infrastructureRepair
                        ? "No UI fix queue items were returned; provider/runtime failures must be rerun after local model readiness is repaired."
                        : "No fix queue items were returned; verify the report and rerun the full prompt bundle as regression coverage.")
                .ToString()
                .TrimEnd();
        }

        builder.AppendLine().AppendLine("Top fix items:");
        // Applies the same ordering the intake packet uses, so the first items here match the
        // packet's "First failed lanes".
        foreach (LocalUiDogfoodFixQueueItem fixItem in OrderFixQueueForRepairPrompt(result.FixQueue!).Take(8))
        {
            builder.AppendLine("- " + fixItem.Severity + " " + fixItem.ResultLane + " / " + fixItem.RouteDisplayName + ": " + fixItem.Issue + " Recommendation: " + fixItem.Recommendation);
        }

        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// Sorts by severity rank, then QueuePosition, then lane rank, then lane name ignoring case.
    /// The LINQ sorts are stable, so ties keep their original order. For example, a MEDIUM item at
    /// position 1 comes after a HIGH item at position 5, because severity is compared before
    /// position.
    /// </summary>
    private static IEnumerable<LocalUiDogfoodFixQueueItem> OrderFixQueueForRepairPrompt(
        IReadOnlyList<LocalUiDogfoodFixQueueItem> fixQueue)
    {
        return fixQueue
            .OrderBy(item => GetFixSeverityRank(item.Severity))
            .ThenBy(item => item.QueuePosition)
            .ThenBy(item => GetFixLaneRank(item.ResultLane))
            .ThenBy(item => item.ResultLane, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Ignores case through ToUpperInvariant, so "High" ranks 0. Any unrecognised label, such as
    /// "critical", ranks 3 and sorts after LOW.
    /// </summary>
    private static int GetFixSeverityRank(string severity)
    {
        return severity.ToUpperInvariant() switch
        {
            "HIGH" => 0,
            "MEDIUM" => 1,
            "LOW" => 2,
            _ => 3,
        };
    }

    /// <summary>
    /// Follows the same lane order the guidance text asks for: functionality first, easy-to-do
    /// last. Unknown lanes rank 5, and the final name comparison orders them among themselves.
    /// </summary>
    private static int GetFixLaneRank(string lane)
    {
        return lane.ToLowerInvariant() switch
        {
            "functionality" => 0,
            "clarity" => 1,
            "easy-to-find" => 2,
            "easy-to-understand" => 3,
            "easy-to-do" => 4,
            _ => 5,
        };
    }

    /// <summary>
    /// Produces eight numbered steps. Steps 1–7 are fixed apart from the paths, hashes and flags
    /// inserted into them, and step 8 depends on whether the fix queue has items.
    /// </summary>
    private static string BuildCodexHandoffChecklist(LocalUiDogfoodPromptBundleRunResult result)
    {
        StringBuilder builder = new StringBuilder()
            .AppendLine("Codex handoff checklist")
            .AppendLine("1. Attach or paste the Codex intake packet first: " + result.CodexIntakePacketPath)
            .AppendLine("2. Keep the fix handoff with it: " + result.FixHandoffPath)
            .AppendLine("3. Keep the structured run JSON and text report nearby: " + result.ResultJsonPath + " | " + result.ReportPath)
            .AppendLine("4. Confirm full-suite evidence before repair: run kind " + result.RunKind + ", prompt results " + result.PromptCount.ToString(CultureInfo.InvariantCulture) + "/1000, local model source " + FormatChecklistGate(result.IsFullLocalModelRun) + ", full bundle " + FormatChecklistGate(result.IsFullBundleRun) + ". Full-suite repair intake requires model-run or model-run-import, all 1000 prompt results, and passed result intake.")
            .AppendLine("5. Verify hashes before repair: report " + result.ReportSha256 + ", result JSON " + result.ResultJsonSha256 + ", fix handoff " + result.FixHandoffSha256 + ", Codex packet " + result.CodexIntakePacketSha256)
            .AppendLine("6. Confirm result intake before repair: " + result.ResultIntakeSummary + " Full-suite repair is blocked until every result-intake check passes.")
            .AppendLine("7. After fixing failed lanes, build a failed-prompt rerun bundle, run it, then rerun the full 1000-prompt bundle.");
        if (result.FixQueue.Count == 0)
        {
            return builder
                .AppendLine("8. No failed lanes were returned; rerun the full bundle as regression coverage.")
                .ToString()
                .TrimEnd();
        }

        // Reads index 0 only after the empty check above, so the index is always in range. It uses
        // the queue's own first entry, not the severity ordering applied by the repair prompt and
        // packet.
        return builder
            .AppendLine("8. Start with the first failed lane: " + result.FixQueue[0].ResultLane + " / " + result.FixQueue[0].RouteDisplayName + " / " + result.FixQueue[0].Issue)
            .ToString()
            .TrimEnd();
    }

    /// <summary>
    /// Builds a markdown packet with more evidence than the repair prompt. It adds all four SHA-256
    /// values, per-lane pass counts against PromptCount, up to twelve route scorecards, and at most
    /// five listed items, each including its PromptId.
    /// </summary>
    private static string BuildCodexIntakePacket(LocalUiDogfoodPromptBundleRunResult result)
    {
        // Uses the same condition as BuildCodexRepairPrompt, so the packet and prompt always agree
        // on whether this is a readiness repair.
        bool infrastructureRepair = result.InfrastructureFailureCount > 0 && result.FixItemCount == 0;
        StringBuilder builder = new StringBuilder()
            .AppendLine("# Codex Intake Packet")
            .AppendLine()
            .AppendLine(infrastructureRepair
                ? "Use this packet to repair GaldeVo Connect dogfood model readiness from app-generated results."
                : "Use this packet to continue GaldeVo Connect UI dogfood repairs from app-generated results.")
            .AppendLine()
            .AppendLine("## Evidence Boundary")
            .AppendLine()
            .AppendLine(BuildCodexEvidenceBoundary(result))
            .AppendLine()
            .AppendLine("- Fix handoff: " + result.FixHandoffPath)
            .AppendLine("- Codex intake packet: " + result.CodexIntakePacketPath)
            .AppendLine("- Structured run JSON: " + result.ResultJsonPath)
            .AppendLine("- Text report: " + result.ReportPath)
            .AppendLine("- Report SHA-256: " + result.ReportSha256)
            .AppendLine("- Result JSON SHA-256: " + result.ResultJsonSha256)
            .AppendLine("- Fix handoff SHA-256: " + result.FixHandoffSha256)
            .AppendLine("- Codex intake packet SHA-256: " + result.CodexIntakePacketSha256)
            .AppendLine("- Prompt bundle: " + result.PromptBundleId)
            .AppendLine("- Run: " + result.RunId)
            .AppendLine("- Run kind: " + result.RunKind)
            .AppendLine("- Result: " + result.Summary)
            .AppendLine("- Result intake: " + result.ResultIntakeSummary)
            .AppendLine("- Fix intake: " + result.FixIntakeSummary)
            .AppendLine()
            .AppendLine("Lane counts:")
            .AppendLine("- Functionality pass/fail: " + result.FunctionalityPassedCount.ToString(CultureInfo.InvariantCulture) + "/" + result.PromptCount.ToString(CultureInfo.InvariantCulture))
            .AppendLine("- Clarity pass/fail: " + result.ClarityPassedCount.ToString(CultureInfo.InvariantCulture) + "/" + result.PromptCount.ToString(CultureInfo.InvariantCulture))
            .AppendLine("- Easy-to-find pass/fail: " + result.EasyToFindPassedCount.ToString(CultureInfo.InvariantCulture) + "/" + result.PromptCount.ToString(CultureInfo.InvariantCulture))
            .AppendLine("- Easy-to-understand pass/fail: " + result.EasyToUnderstandPassedCount.ToString(CultureInfo.InvariantCulture) + "/" + result.PromptCount.ToString(CultureInfo.InvariantCulture))
            .AppendLine("- Easy-to-do pass/fail: " + result.EasyToDoPassedCount.ToString(CultureInfo.InvariantCulture) + "/" + result.PromptCount.ToString(CultureInfo.InvariantCulture))
            .AppendLine()
            .AppendLine("UX lane scorecards:")
            .Append(FormatLaneScorecards(result.LaneScorecards))
            .AppendLine()
            .AppendLine("Route scorecards:")
            .Append(FormatRouteScorecards(result.RouteScorecards, limit: 12))
            .AppendLine()
            .AppendLine("Next repair loop:")
            .AppendLine("1. Read the fix handoff first, then inspect the structured run JSON and text report.")
            .AppendLine(
                infrastructureRepair
                    ? "2. Repair local model readiness so provider/runtime failures can be rerun as model-scored UI prompts."
                    : "2. Fix failed functionality lanes before clarity, easy-to-find, easy-to-understand, and easy-to-do lanes.")
            .AppendLine(
                infrastructureRepair
                    ? "3. In Dogfood Suite, rerun the affected prompt bundle after local model readiness is repaired, then rerun the full 1000-prompt bundle."
                    : "3. In Dogfood Suite, choose Build failed rerun, run that rerunnable prompt bundle, then rerun the full 1000-prompt bundle.");

        // There are three outcomes. A non-empty queue lists its top five ordered items. An empty
        // queue in infrastructure-repair mode lists up to five infrastructure-failed prompts. Any
        // other case adds nothing after the repair loop.
        if (result.FixQueue.Count > 0)
        {
            builder.AppendLine().AppendLine("First failed lanes:");
            foreach (LocalUiDogfoodFixQueueItem fixItem in OrderFixQueueForRepairPrompt(result.FixQueue!).Take(5))
            {
                builder.AppendLine("- " + fixItem.Severity + " " + fixItem.ResultLane + " / " + fixItem.RouteDisplayName + " / " + fixItem.PromptId + ": " + fixItem.Issue + " Recommendation: " + fixItem.Recommendation);
            }
        }
        else if (infrastructureRepair)
        {
            builder.AppendLine().AppendLine("Provider/runtime failures:");
            foreach (LocalUiDogfoodPromptRunItemResult promptResult in result.PromptResults
                         .Where(promptResult => promptResult.InfrastructureFailure)
                         .Take(5))
            {
                builder.AppendLine("- " + promptResult.PromptId + " / " + promptResult.RouteDisplayName + ": " + promptResult.FunctionalityIssues + " Recommendation: " + string.Join("; ", promptResult.FixRecommendations));
            }
        }

        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// Claims full-suite evidence only when intake readiness, a full local-model run and a full
    /// bundle all hold. Otherwise it reports the run kind and count, for example "…, 250/1000
    /// prompt results."
    /// </summary>
    private static string BuildCodexEvidenceBoundary(LocalUiDogfoodPromptBundleRunResult result)
    {
        if (result.IsReadyForCodexIntake && result.IsFullLocalModelRun && result.IsFullBundleRun)
        {
            return "Full-suite evidence: all 1000 prompt results returned from a full local model route/import and result intake passed.";
        }

        return "Not full-suite repair evidence: " + result.RunKind + ", " + result.PromptCount.ToString(CultureInfo.InvariantCulture) + "/1000 prompt results. Use this packet only to inspect preview, limited, partial, imported, or cancelled evidence; run or import the full 1000-prompt local-model suite before claiming full-suite repair.";
    }

    /// <summary>
    /// Used by checklist step 4 to render each gate flag as a yes/no word.
    /// </summary>
    private static string FormatChecklistGate(bool passed)
    {
        return passed ? "yes" : "no";
    }

    /// <summary>
    /// Returns empty text when there are no findings, and otherwise the first three behind a
    /// leading space, so callers can concatenate it without adding separators. Blank entries are
    /// not filtered here.
    /// </summary>
    private static string FormatCalibrationFindings(IReadOnlyList<string> findings)
    {
        if (findings.Count == 0)
        {
            return string.Empty;
        }

        return " Findings: " + string.Join("; ", findings.Take(3));
    }

    /// <summary>
    /// Produces one run-on diagnostic sentence. For example, 12 token events, 3 progress events and
    /// 480 characters with no terminal event gives " Stream diagnostics: 12 token event(s), 3
    /// progress event(s), 480 streamed character(s), terminal missing." The start, progress and
    /// terminal parts follow in that order, each starting with its own space. terminalKind is
    /// ignored unless terminalObserved is true.
    /// </summary>
    private static string FormatCalibrationStreamDiagnostics(
        LocalModelProviderTurnStartResult? startedTurn,
        int observedTokenEventCount,
        int observedProgressEventCount,
        int generatedCharacterCount,
        bool terminalObserved,
        LocalModelWorkerStreamEventKind terminalKind,
        IReadOnlyList<string> terminalFindings,
        IReadOnlyList<string> progressFindings)
    {
        return " Stream diagnostics: " +
               observedTokenEventCount.ToString(CultureInfo.InvariantCulture) + " token event(s), " +
               observedProgressEventCount.ToString(CultureInfo.InvariantCulture) + " progress event(s), " +
               generatedCharacterCount.ToString(CultureInfo.InvariantCulture) + " streamed character(s), terminal " +
               (terminalObserved ? terminalKind.ToString() : "missing") + "." +
               FormatCalibrationStartDiagnostics(startedTurn) +
               FormatCalibrationProgressFindings(progressFindings) +
               FormatCalibrationFindings(terminalFindings);
    }

    /// <summary>
    /// Keeps the first three non-blank findings and appends one "Latest progress:" entry unless it
    /// is already among them. That prefix is one of the phrases IsHighSignalProviderRuntimeFinding
    /// looks for.
    /// </summary>
    private static string FormatCalibrationProgressFindings(IReadOnlyList<string> findings)
    {
        if (findings.Count == 0)
        {
            return string.Empty;
        }

        List<string> compactFindings = findings
            .Where(finding => !string.IsNullOrWhiteSpace(finding))
            .Take(3)
            .ToList();
        // Tries the phrases in priority order and takes the last matching finding for each. It
        // falls back to the last non-blank finding, so a later generic message never displaces an
        // earlier "waiting after" message.
        string? latestFinding =
            findings.LastOrDefault(finding => !string.IsNullOrWhiteSpace(finding) &&
                                              finding.Contains("waiting after", StringComparison.OrdinalIgnoreCase)) ??
            findings.LastOrDefault(finding => !string.IsNullOrWhiteSpace(finding) &&
                                              finding.Contains("still loading or waiting", StringComparison.OrdinalIgnoreCase)) ??
            findings.LastOrDefault(finding => !string.IsNullOrWhiteSpace(finding) &&
                                              finding.Contains("output watchdog heartbeat", StringComparison.OrdinalIgnoreCase)) ??
            findings.LastOrDefault(finding => !string.IsNullOrWhiteSpace(finding));
        // Uses an ordinal check against the compact list. If the chosen finding is already one of
        // the first three, nothing is appended and no entry repeats.
        if (!string.IsNullOrWhiteSpace(latestFinding) &&
            !compactFindings.Contains(latestFinding, StringComparer.Ordinal))
        {
            compactFindings.Add("Latest progress: " + latestFinding);
        }

        return " Findings: " + string.Join("; ", compactFindings);
    }

    /// <summary>
    /// A null start gives a fixed explanation. Otherwise it writes the outcome, streaming readiness
    /// as lowercase true/false, and the active model and worker contract, shown as "none" when
    /// blank. The optional worker-session and prompt-assembly clauses follow, then the start
    /// findings.
    /// </summary>
    private static string FormatCalibrationStartDiagnostics(LocalModelProviderTurnStartResult? startedTurn)
    {
        if (startedTurn is null)
        {
            return " Start diagnostics: provider start did not return before the calibration wait ended.";
        }

        StringBuilder diagnostics = new StringBuilder()
            .Append(" Start diagnostics: outcome ")
            .Append(startedTurn.Outcome)
            .Append(", streaming-ready ")
            .Append(startedTurn.StreamingReady.ToString(CultureInfo.InvariantCulture).ToLowerInvariant())
            .Append(", active model ")
            .Append(string.IsNullOrWhiteSpace(startedTurn.ActiveEntryId) ? "none" : startedTurn.ActiveEntryId)
            .Append(", worker contract ")
            .Append(string.IsNullOrWhiteSpace(startedTurn.WorkerContract) ? "none" : startedTurn.WorkerContract)
            .Append('.');
        // Only present when the provider handed off to a worker. Blank session IDs and hashes
        // print as "none" so the sentence stays readable.
        if (startedTurn.WorkerSession is not null)
        {
            diagnostics
                .Append(" Worker session ")
                .Append(string.IsNullOrWhiteSpace(startedTurn.WorkerSession.SessionId) ? "none" : startedTurn.WorkerSession.SessionId)
                .Append(" was ")
                .Append(startedTurn.WorkerSession.State)
                .Append("; engine manifest ")
                .Append(string.IsNullOrWhiteSpace(startedTurn.WorkerSession.WorkerEngineManifestSha256) ? "none" : startedTurn.WorkerSession.WorkerEngineManifestSha256)
                .Append("; executable ")
                .Append(string.IsNullOrWhiteSpace(startedTurn.WorkerSession.WorkerEngineExecutableSha256) ? "none" : startedTurn.WorkerSession.WorkerEngineExecutableSha256)
                .Append('.');
        }

        // Prompt assembly reports used versus budgeted characters and included versus total
        // sources. For example, "Prompt assembly 3200/4096 chars; sources 4/6" means two sources
        // were left out.
        LocalChatPromptAssembly? promptAssembly = startedTurn.ChatTurn.PromptAssembly;
        if (promptAssembly is not null)
        {
            diagnostics
                .Append(" Prompt assembly ")
                .Append(promptAssembly.AssembledPromptCharacterCount.ToString(CultureInfo.InvariantCulture))
                .Append("/")
                .Append(promptAssembly.BudgetCharacters.ToString(CultureInfo.InvariantCulture))
                .Append(" chars; sources ")
                .Append(promptAssembly.IncludedSourceCount.ToString(CultureInfo.InvariantCulture))
                .Append("/")
                .Append(promptAssembly.SourceCount.ToString(CultureInfo.InvariantCulture))
                .Append("; required persona ")
                .Append(promptAssembly.RequiredPersonaIncluded.ToString(CultureInfo.InvariantCulture).ToLowerInvariant())
                .Append("; loaded SOLVELIA profile ")
                .Append(promptAssembly.LoadedSolveliaProfilePresent.ToString(CultureInfo.InvariantCulture).ToLowerInvariant());
            // The profile ID and session are appended only when present, directly after the
            // true/false flag.
            if (!string.IsNullOrWhiteSpace(promptAssembly.LoadedSolveliaProfileId))
            {
                diagnostics
                    .Append(" ")
                    .Append(promptAssembly.LoadedSolveliaProfileId);
            }

            if (!string.IsNullOrWhiteSpace(promptAssembly.LoadedSolveliaLoadSessionId))
            {
                diagnostics
                    .Append(" session ")
                    .Append(promptAssembly.LoadedSolveliaLoadSessionId);
            }

            // Closes the prompt-assembly sentence only after both optional identifiers are in
            // place.
            diagnostics.Append('.');
        }

        // Start findings come last and carry their own leading " Findings:" prefix, or nothing
        // when there are none.
        diagnostics.Append(FormatCalibrationFindings(startedTurn.Findings));
        return diagnostics.ToString();
    }

    /// <summary>
    /// Lists at most `limit` summaries and then a count of the rest. For example, 15 scorecards
    /// with limit 8 give eight lines plus "- 7 more route scorecard(s) are in the structured run
    /// JSON." Every path ends with a newline so the callers' Append keeps the line layout.
    /// </summary>
    private static string FormatRouteScorecards(
        IReadOnlyList<LocalUiDogfoodRunRouteScorecardItem> scorecards,
        int limit)
    {
        // The empty-case placeholder appends Environment.NewLine itself, matching the newline
        // AppendLine adds in the non-empty path.
        if (scorecards.Count == 0)
        {
            return "- No route scorecards were produced for this dogfood run." + Environment.NewLine;
        }

        StringBuilder builder = new StringBuilder();
        foreach (LocalUiDogfoodRunRouteScorecardItem scorecard in scorecards.Take(limit))
        {
            builder.AppendLine("- " + scorecard.Summary);
        }

        if (scorecards.Count > limit)
        {
            builder.AppendLine("- " + (scorecards.Count - limit).ToString(CultureInfo.InvariantCulture) + " more route scorecard(s) are in the structured run JSON.");
        }

        return builder.ToString();
    }

    /// <summary>
    /// Unlike the route formatter, this has no cap and lists every lane scorecard. It returns the
    /// same newline-terminated placeholder when there are none.
    /// </summary>
    private static string FormatLaneScorecards(IReadOnlyList<LocalUiDogfoodRunLaneScorecardItem> scorecards)
    {
        if (scorecards.Count == 0)
        {
            return "- No UX lane scorecards were produced for this dogfood run." + Environment.NewLine;
        }

        StringBuilder builder = new StringBuilder();
        foreach (LocalUiDogfoodRunLaneScorecardItem scorecard in scorecards)
        {
            builder.AppendLine("- " + scorecard.Summary);
        }

        return builder.ToString();
    }
}
