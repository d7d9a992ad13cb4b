/*
 * Builds the text artifacts for local UI dogfood prompt bundles. One path turns a finished run
 * result into a Markdown intake packet: file paths and SHA-256 hashes, five lane pass counts, UX
 * and route scorecards, and a three-step repair loop that switches wording when only provider or
 * runtime failures occurred. The other path builds one queue item per prompt. It collects issue
 * lists for five check lanes from a route and a template, marks each lane passed when its list is
 * empty, and attaches expected UI signals, response contracts and fix recommendations. Every
 * member is static and they share no state.
 */
using System.Globalization;
using System.Text;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed partial class LocalUiDogfoodPromptBundleService : ILocalUiDogfoodPromptBundleService
{
    /// <summary>
    /// Writes the sections in a fixed order: header, evidence boundary, artifact list, lane counts,
    /// UX scorecards, route scorecards, repair loop, then optional failure sections. The test
    /// "InfrastructureFailureCount &gt; 0 &amp;&amp; FixItemCount == 0" appears three times and
    /// must stay identical, so that repair steps 2 and 3 and the provider/runtime list all agree.
    /// For example, 3 infrastructure failures and 0 fix items give model-readiness steps plus a
    /// list of up to five failing prompts. Any fix item switches the packet to lane-repair steps.
    /// </summary>
    private static string BuildCodexIntakePacket(LocalUiDogfoodPromptBundleRunResult result)
    {
        // Each lane count line prints the passed count over the total prompt count, not passed
        // over failed. For example, 940 passed of 1000 prompts prints 940/1000, and the failures
        // are the difference. Integers go through InvariantCulture so the packet text does not
        // depend on the machine's culture settings.
        var builder = new StringBuilder()
            .AppendLine("# Codex Intake Packet")
            .AppendLine()
            .AppendLine("Use this packet to continue GaldeVo Connect UI dogfood repairs from app-generated results.")
            .AppendLine()
            .AppendLine("## Evidence Boundary")
            .AppendLine()
            .AppendLine(BuildCodexEvidenceBoundary(result))
            .AppendLine()
            .AppendLine($"- Codex intake packet: {result.CodexIntakePacketPath}")
            .AppendLine($"- Fix handoff: {result.FixHandoffPath}")
            .AppendLine($"- Structured run JSON: {result.ResultJsonPath}")
            .AppendLine($"- Text report: {result.ReportPath}")
            .AppendLine($"- Report SHA-256: {result.ReportSha256}")
            .AppendLine($"- Result JSON SHA-256: {result.ResultJsonSha256}")
            .AppendLine($"- Fix handoff SHA-256: {result.FixHandoffSha256}")
            .AppendLine($"- Prompt bundle: {result.PromptBundleId}")
            .AppendLine($"- Run: {result.RunId}")
            .AppendLine($"- Run kind: {result.RunKind}")
            .AppendLine($"- Result: {result.Summary}")
            .AppendLine($"- Result intake: {result.ResultIntakeSummary}")
            .AppendLine($"- Fix intake: {result.FixIntakeSummary}")
            .AppendLine()
            .AppendLine("Lane counts:")
            .AppendLine($"- Functionality pass/fail: {result.FunctionalityPassedCount.ToString(CultureInfo.InvariantCulture)}/{result.PromptCount.ToString(CultureInfo.InvariantCulture)}")
            .AppendLine($"- Clarity pass/fail: {result.ClarityPassedCount.ToString(CultureInfo.InvariantCulture)}/{result.PromptCount.ToString(CultureInfo.InvariantCulture)}")
            .AppendLine($"- Easy-to-find pass/fail: {result.EasyToFindPassedCount.ToString(CultureInfo.InvariantCulture)}/{result.PromptCount.ToString(CultureInfo.InvariantCulture)}")
            .AppendLine($"- Easy-to-understand pass/fail: {result.EasyToUnderstandPassedCount.ToString(CultureInfo.InvariantCulture)}/{result.PromptCount.ToString(CultureInfo.InvariantCulture)}")
            .AppendLine($"- Easy-to-do pass/fail: {result.EasyToDoPassedCount.ToString(CultureInfo.InvariantCulture)}/{result.PromptCount.ToString(CultureInfo.InvariantCulture)}")
            .AppendLine()
            .AppendLine("UX lane scorecards:")
            .Append(FormatLaneScorecards(result.LaneScorecards))
            .AppendLine()
            .AppendLine("Route lane scorecards:")
            .Append(FormatRouteScorecards(result.RouteScorecards, limit: 12))
            .AppendLine()
            .AppendLine("Next repair loop:")
            .AppendLine("1. Read the fix handoff first, then inspect the structured run JSON and text report.")
            .AppendLine(result.InfrastructureFailureCount > 0 && result.FixItemCount == 0
                ? "2. Repair local model readiness so provider/runtime failures can be rerun as model-scored UI prompts."
                : "2. Fix failed functionality lanes before clarity, easy-to-find, easy-to-understand, and easy-to-do lanes.")
            .AppendLine(result.InfrastructureFailureCount > 0 && result.FixItemCount == 0
                ? "3. In Dogfood Suite, rerun the affected prompt bundle after local model readiness is repaired, then rerun the full 1000-prompt bundle."
                : "3. In Dogfood Suite, choose Build failed rerun, run that rerunnable prompt bundle, then rerun the full 1000-prompt bundle.");

        // Uses the same condition as repair steps 2 and 3, so the failure list appears only when
        // those steps point at model readiness rather than at UI lanes.
        if (result.InfrastructureFailureCount > 0 && result.FixItemCount == 0)
        {
            // Starts with a blank line to separate this section from the repair loop above it.
            builder.AppendLine()
                .AppendLine("Provider/runtime failures:");

            // Keeps only prompt results flagged as infrastructure failures, in their existing
            // order, and stops after five. The rest stay available only in the structured JSON and
            // the report.
            foreach (var promptResult in result.PromptResults
                         .Where(promptResult => promptResult.InfrastructureFailure)
                         .Take(5))
            {
                // Each line pairs prompt id and route with the functionality issue text, because
                // infrastructure failures are reported through the functionality lane, followed by
                // the prompt's own fix recommendations.
                builder.AppendLine($"- {promptResult.PromptId} / {promptResult.RouteDisplayName}: {promptResult.FunctionalityIssues} Recommendation: {FormatReportList(promptResult.FixRecommendations)}");
            }
        }

        // Checks FixQueue.Count directly rather than FixItemCount. The section is skipped only
        // when the queue itself is empty.
        if (result.FixQueue.Count > 0)
        {
            builder.AppendLine()
                .AppendLine("First failed lanes:");

            // Takes the first five items after intake ordering, so the highest-severity,
            // earliest-queued failures are shown rather than the first five in raw queue order.
            foreach (var item in OrderFixQueueForIntake(result.FixQueue).Take(5))
            {
                // One line per failed lane, giving severity, lane, route, prompt id, issue and
                // recommendation, so each can be acted on without opening the JSON.
                builder.AppendLine($"- {item.Severity} {item.ResultLane} / {item.RouteDisplayName} / {item.PromptId}: {item.Issue} Recommendation: {item.Recommendation}");
            }
        }

        // Trimming the end removes the trailing blank lines left by the sections, then exactly one
        // newline is added, so the packet always ends in a single line break.
        return builder.ToString().TrimEnd() + Environment.NewLine;
    }

    /// <summary>
    /// Returns one of two boundary statements. Only a run that is intake-ready, a full local-model
    /// run and a full-bundle run, all three at once, may call itself full-suite evidence; any other
    /// mix gets the limited-evidence text.
    /// </summary>
    private static string BuildCodexEvidenceBoundary(LocalUiDogfoodPromptBundleRunResult result)
    {
        // All three flags must be true. For example, a full bundle that is not ready for intake
        // still falls through to the limited wording.
        if (result.IsReadyForCodexIntake &&
            result.IsFullLocalModelRun &&
            result.IsFullBundleRun)
        {
            // The trailing readiness-gate sentence is the same in both branches, so it appears in
            // every packet no matter the run kind.
            return "Full-suite evidence: all 1000 prompt results returned from a full local model route/import and result intake passed. First queued dogfood prompt readiness gate: prompt 0001 stays in the rerunnable AI prompt queue; provider/runtime failures must return as prompt-row results instead of hidden calibration or suitability blocker systems.";
        }

        // Shows the run kind and the actual prompt count against a fixed total of 1000. For
        // example, a preview run of 25 prompts reads "25/1000 prompt results".
        return $"Not full-suite repair evidence: {result.RunKind}, {result.PromptCount.ToString(CultureInfo.InvariantCulture)}/1000 prompt results. Use this packet only to inspect preview, limited, partial, imported, or cancelled evidence; run or import the full 1000-prompt local-model suite before claiming full-suite repair. First queued dogfood prompt readiness gate: prompt 0001 stays in the rerunnable AI prompt queue; provider/runtime failures must return as prompt-row results instead of hidden calibration or suitability blocker systems.";
    }

    /// <summary>
    /// Lists at most limit scorecard summaries and then one overflow line with the remaining count.
    /// Every return value ends in a newline, because the caller uses Append, not AppendLine, and
    /// relies on that line break before its next blank line.
    /// </summary>
    private static string FormatRouteScorecards(IReadOnlyList<LocalUiDogfoodRunRouteScorecardItem> scorecards, int limit)
    {
        // An empty list returns a placeholder line instead of nothing, so the section heading is
        // never left bare.
        if (scorecards.Count == 0)
        {
            // Adds Environment.NewLine itself to match the newline-terminated output of the
            // non-empty path.
            return "- No route scorecards were produced for this dogfood run." + Environment.NewLine;
        }

        // Summaries are shown as given; their order is the order of the list passed in.
        var builder = new StringBuilder();
        // Take(limit) allows fewer items than the limit. With 8 scorecards and a limit of 12, all
        // 8 are listed and no overflow line is added.
        foreach (var scorecard in scorecards.Take(limit))
        {
            builder.AppendLine($"- {scorecard.Summary}");
        }

        // Strictly greater than. With exactly 12 scorecards and a limit of 12, nothing is hidden,
        // so no overflow line is written.
        if (scorecards.Count > limit)
        {
            // Hidden count is total minus limit. For example, 15 scorecards with a limit of 12
            // give "- 3 more route scorecard(s)".
            builder.AppendLine($"- {(scorecards.Count - limit).ToString(CultureInfo.InvariantCulture)} more route scorecard(s) are in the structured run JSON.");
        }

        // The output already ends in a newline from AppendLine.
        return builder.ToString();
    }

    /// <summary>
    /// Same shape as the route formatter but with no limit, so every UX lane scorecard is printed.
    /// </summary>
    private static string FormatLaneScorecards(IReadOnlyList<LocalUiDogfoodRunLaneScorecardItem> scorecards)
    {
        // Gives the same placeholder handling as route scorecards, so the packet's UX lane section
        // always has at least one line.
        if (scorecards.Count == 0)
        {
            return "- No UX lane scorecards were produced for this dogfood run." + Environment.NewLine;
        }

        var builder = new StringBuilder();
        // Loops over every scorecard, with no cap and no overflow line.
        foreach (var scorecard in scorecards)
        {
            builder.AppendLine($"- {scorecard.Summary}");
        }

        return builder.ToString();
    }

    /// <summary>
    /// Builds a dated rerun report name from the UTC calendar day of CompletedUtc, formatted as
    /// yyyyMMdd with InvariantCulture. Converting through UtcDateTime means a local time just after
    /// midnight can take the previous UTC day. A default CompletedUtc keeps the literal pattern
    /// text in the name instead of a date.
    /// </summary>
    private static string BuildRerunReportFileName(LocalUiDogfoodPromptBundleRunResult result) =>
        result.CompletedUtc == default
            ? "report-rerun-yyyyMMdd.txt"
            : $"report-rerun-{result.CompletedUtc.UtcDateTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture)}.txt";
    /// <summary>
    /// Orders fix items by severity rank first, then original queue position, then lane rank, then
    /// lane name ignoring case. Because queue position comes second, a MEDIUM item at position 1
    /// still sorts after a HIGH item at position 40. Lane rank only breaks ties between items with
    /// the same severity and position.
    /// </summary>
    private static IEnumerable<LocalUiDogfoodFixQueueItem> OrderFixQueueForIntake(
        IReadOnlyList<LocalUiDogfoodFixQueueItem> fixQueue) =>
        fixQueue
            .OrderBy(item => GetFixSeverityRank(item.Severity))
            .ThenBy(item => item.QueuePosition)
            .ThenBy(item => GetFixLaneRank(item.ResultLane))
            .ThenBy(item => item.ResultLane, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Matching ignores case because the severity is upper-cased first, so "high" and "HIGH" both
    /// rank 0. Any other value, including empty text, ranks 3 and sorts after LOW.
    /// </summary>
    private static int GetFixSeverityRank(string severity) =>
        severity.ToUpperInvariant() switch
        {
            "HIGH" => 0,
            "MEDIUM" => 1,
            "LOW" => 2,
            _ => 3
        };

    /// <summary>
    /// Lane names are lower-cased before matching and must use the hyphenated form. "Easy to find"
    /// with spaces ranks 5, behind all five known lanes, and is then placed only by the name
    /// tiebreak.
    /// </summary>
    private static int GetFixLaneRank(string lane) =>
        lane.ToLowerInvariant() switch
        {
            "functionality" => 0,
            "clarity" => 1,
            "easy-to-find" => 2,
            "easy-to-understand" => 3,
            "easy-to-do" => 4,
            _ => 5
        };

    /// <summary>
    /// Builds one queue item for a route and template pair. Expected signals and evidence targets
    /// are built before the issue finders because the easy-to-find, easy-to-understand and
    /// easy-to-do checks take them as inputs. Each lane passes only when its issue list is empty.
    /// The same signals and targets then feed the prompt text and the response template, so all
    /// three describe the same expectations.
    /// </summary>
    private static LocalUiDogfoodPromptQueueItem BuildPrompt(
        int queuePosition,
        string promptId,
        string nextPromptId,
        string reportFileName,
        UiShellRoute route,
        DogfoodPromptTemplate template)
    {
        // Functionality depends on the route alone, so every template paired with a broken route
        // fails this lane the same way.
        var functionalityIssues = FindFunctionalityIssues(route);
        var clarityIssues = FindClarityIssues(route, template);
        // Both signals and targets are needed by the finders below, so they must be computed
        // before those calls.
        var expectedUiSignals = BuildExpectedUiSignals(route, template);
        var expectedUiEvidenceTargets = BuildExpectedUiEvidenceTargets(route, template);
        var easyToFindIssues = FindEasyToFindIssues(route, template, expectedUiEvidenceTargets);
        var easyToUnderstandIssues = FindEasyToUnderstandIssues(route, template, expectedUiSignals);
        var easyToDoIssues = FindEasyToDoIssues(route, template, expectedUiSignals, expectedUiEvidenceTargets);
        // A lane passes exactly when its finder returned no issues; there is no partial or unknown
        // state here.
        var functionalityPassed = functionalityIssues.Count == 0;
        var clarityPassed = clarityIssues.Count == 0;
        var easyToFindPassed = easyToFindIssues.Count == 0;
        var easyToUnderstandPassed = easyToUnderstandIssues.Count == 0;
        var easyToDoPassed = easyToDoIssues.Count == 0;
        // Recommendations draw on all five issue lists together, so one item can carry advice for
        // several failed lanes.
        var fixRecommendations = BuildFixRecommendations(
            route,
            template,
            functionalityIssues,
            clarityIssues,
            easyToFindIssues,
            easyToUnderstandIssues,
            easyToDoIssues);

        // Each Finding either uses fixed pass text or is "Failed: " followed by that lane's issues
        // joined with single spaces. The response contract embeds this prompt's run link and
        // report file name. The schema JSON is the same for every prompt, while the template JSON
        // is seeded with the prompt ids and this prompt's expectations.
        return new LocalUiDogfoodPromptQueueItem
        {
            PromptId = promptId,
            NextPromptId = nextPromptId,
            QueuePosition = queuePosition,
            RouteKey = route.RouteKey,
            RouteDisplayName = route.DisplayName,
            Persona = template.Persona,
            ExperienceArea = template.ExperienceArea,
            Task = template.Task,
            ExpectedAction = template.ExpectedAction,
            ExpectedUiSignals = expectedUiSignals,
            ExpectedUiEvidenceTargets = expectedUiEvidenceTargets,
            PromptText = BuildPromptText(
                promptId,
                nextPromptId,
                reportFileName,
                route,
                template,
                expectedUiSignals,
                expectedUiEvidenceTargets),
            ResultReportFileName = reportFileName,
            RequiredResponseContract = $"Run this as one AI prompt in the rerunnable queue using promptRunLink {LocalUiDogfoodPromptQueueItem.CreatePromptRunLink(promptId)}. Return one JSON object matching StructuredResponseSchemaJson, then add one line to {reportFileName} with promptId, promptRunLink, functionalityPass, functionalityIssues, clarityPass, clarityIssues, easyToFindPass, easyToFindIssues, easyToUnderstandPass, easyToUnderstandIssues, easyToDoPass, easyToDoIssues, observedUiSignals, missingUiSignals, observedUiEvidenceTargets, missingUiEvidenceTargets, fixRecommendations, and nextPromptId. For any failed lane, issue text must name the concrete problem and must not be none, n/a, ok, passed, or blank.",
            StructuredResponseSchemaJson = BuildStructuredResponseSchemaJson(),
            StructuredResponseTemplateJson = BuildStructuredResponseTemplateJson(
                promptId,
                nextPromptId,
                expectedUiSignals,
                expectedUiEvidenceTargets),
            RequiresPlainLanguage = template.RequiresPlainLanguage,
            FunctionalityState = functionalityPassed
                ? LocalUiDogfoodCheckState.Passed
                : LocalUiDogfoodCheckState.Failed,
            FunctionalityFinding = functionalityPassed
                ? "Passed: route, page, view model, navigation registration, DI expectation, and assets are present in the app catalog."
                : $"Failed: {string.Join(" ", functionalityIssues)}",
            ClarityState = clarityPassed
                ? LocalUiDogfoodCheckState.Passed
                : LocalUiDogfoodCheckState.Failed,
            ClarityFinding = clarityPassed
                ? "Passed: task, route name, and page notes are understandable for this persona."
                : $"Failed: {string.Join(" ", clarityIssues)}",
            EasyToFindState = easyToFindPassed
                ? LocalUiDogfoodCheckState.Passed
                : LocalUiDogfoodCheckState.Failed,
            EasyToFindFinding = easyToFindPassed
                ? "Passed: route and expected UI evidence targets are findable from stable navigation or automation anchors."
                : $"Failed: {string.Join(" ", easyToFindIssues)}",
            EasyToUnderstandState = easyToUnderstandPassed
                ? LocalUiDogfoodCheckState.Passed
                : LocalUiDogfoodCheckState.Failed,
            EasyToUnderstandFinding = easyToUnderstandPassed
                ? "Passed: task, expected action, and expected UI signals are understandable as separate review cues."
                : $"Failed: {string.Join(" ", easyToUnderstandIssues)}",
            EasyToDoState = easyToDoPassed
                ? LocalUiDogfoodCheckState.Passed
                : LocalUiDogfoodCheckState.Failed,
            EasyToDoFinding = easyToDoPassed
                ? "Passed: the prompt gives enough expected signals and evidence targets to execute and report the task."
                : $"Failed: {string.Join(" ", easyToDoIssues)}",
            FixRecommendations = fixRecommendations
        };
    }

    /// <summary>
    /// Picks the expected UI signals by matching the template key exactly and case-sensitively, so
    /// the route is consulted only in the fallback arm. An unknown key produces three signals: the
    /// route's display name, route key and notes. One key reuses a policy-owned list instead of an
    /// inline one. Changing any string here changes what the prompt text, the response template and
    /// the easy-to-understand and easy-to-do checks expect to see.
    /// </summary>
    private static IReadOnlyList<string> BuildExpectedUiSignals(UiShellRoute route, DogfoodPromptTemplate template) =>
        template.Key switch
        {
            "pending-action" => ["Pending Actions Queue", "Allow once", "Deny", "Pending actions appear before Advanced Diagnostics"],
            "dashboard-action-map" => ["Chat with your local endpoints", "Message", "Enter", "Choose model", "readiness summaries", "Settings", "Plugins", "Requests", "Dogfood", "centralized Settings", "Plugins opens Settings > Plugins", "accepted DorteRio.com install is the remote-access consent boundary"],
            "mode-toggle" => ["title-bar Mode toggle", "Simple mode active", "Advanced mode active", "Mode applied: Simple home", "Mode applied: Advanced controls", "Simple: model, actions, prompts", "Advanced: diagnostics visible", "local model actions remain visible in simple mode"],
            "local-model-language" => ["Choose a local model", "full local model", "No deprecated model shorthand copy"],
            "installed-setup-options" => ["Installer readiness", "choices before action", "Install", "Update", "Repair existing install", "Fresh install", "Uninstall", "Open GaldeVo Connect after install", "If Windows does not show it", "quiet or scripted command-line runs intentionally skip the options dialog", "Start menu next action"],
            "settings-centralized" => ["Find a setting", "centralized Settings results", "Settings ownership map", "centralized Settings ownership", "selected finder result opens the named Settings tab", "Opened Settings >", "exact target into view and focuses it when possible", "Save Settings", "Reload", "Settings tabs section", "feature settings live in Settings", "DorteRio plugin-owned settings search", "No built-in Remote settings tab", "no scattered page-local settings"],
            "settings-tabs" => ["General", "Appearance", "Account email", "Local control", "Runtime", "Startup", "Command gate", "Feature flags", "Downloads", "Plugins"],
            "plugin-settings-tab" => ["GaldeVo.Settings.PluginTab.", "DorteRio.com settings tab", "plugin tab content", "plugin runtime authority field", "plugin install and intake fields", "separate install manifest accepted before plugin settings tab", "Settings search points DorteRio controls to the plugin tab", "Settings search points MemoryEndpoints controls to the plugin tab", "No built-in Remote settings tab", "DorteRio remote messages", "DorteRio reachable endpoint", "MemoryEndpoints shared memory", "Public-safe memory save", "Hosted memory search", "MemoryEndpoints connection test", "Domain name or IP", "Port", "Scheme", "Save plugin settings", "plugin tab status", "Refresh plugins", "Plugin catalog refreshed", "Available or blocked plugins stay in the overview", "plugin search and selection do not grant runtime authority", "Accepted DorteRio.com install is the remote-access consent boundary", "Accepted MemoryEndpoints.com install enables the memory plugin Settings tab"],
            "plugin-developer-resources" => EndpointPluginDeveloperResourcesPolicy.PluginDeveloperPromptSignals,
            "memoryendpoints-settings-connection-test" => ["MemoryEndpoints.com settings tab", "MemoryEndpoints shared memory", "Public-safe memory save", "Hosted memory search", "Base URL", "Workspace ID", "Agent ID", "Workspace key", "Stored in Windows Credential Manager for the current user", "Store securely", "Remove key", "Test connection", "Testing MemoryEndpoints connection", "Connection test status", "display-safe readiness or success", "no raw workspace key in Settings", "public-safe status remains redacted"],
            "dark-mode-settings" => ["Appearance tab", "Theme", "Dark", "Save appearance", "appearance status"],
            "trusted-auto-approval-policy" => ["Trusted-machine auto approval", "Auto approval mode", "Ask every time", "Always approve selected", "Non-sensitive computer", "Emergency stop", "saved allowlist selections", "App categories with risk warnings", "Known apps and process names", "Detected apps on this computer", "local audit history", "Audit events", "Export Redacted JSON"],
            "journey-first-run-local-chat" => ["Chat opens first", "chat box", "Enter button", "Choose a local model", "full local model", "Chat", "No DorteRio.com account required"],
            "journey-model-runtime-chat" => ["Models", "verified full local model", "Runtime", "verify runtime readiness", "Chat", "chat box", "Enter button"],
            "journey-approval-loop" => ["Approval Queue", "blocked until approved", "Allow once", "Deny", "request outcome visible"],
            "journey-plugin-onboarding" => ["Plugins", "Refresh plugins", "DorteRio.com", "DorteRio.com and MemoryEndpoints.com are the current selectable endpoint plugins.", "DorteRio.com settings tab", "selected plugin opens its top-level Settings tab", "plugin tab content", "plugin runtime authority field", "DorteRio remote messages", "DorteRio reachable endpoint", "Save plugin settings", "Accepted DorteRio.com install is the remote-access consent boundary", "https://plugins.example/developers/plugins/", "endpoint-plugin-submission.json"],
            "journey-memoryendpoints-plugin-memory" => ["Settings", "Plugins", "Refresh plugins", "DorteRio.com and MemoryEndpoints.com are the current selectable endpoint plugins.", "MemoryEndpoints.com", "Accepted MemoryEndpoints.com install enables the memory plugin Settings tab", "MemoryEndpoints shared memory", "Public-safe memory save", "Hosted memory search", "Workspace ID", "Agent ID", "Workspace key", "Stored in Windows Credential Manager for the current user", "Store securely", "Remove key", "Test connection", "Connection test status", "public-safe status remains redacted", "Codex repair intake can use failed lane details"],
            "journey-privacy-file-chat" => ["Files", "approve local file", "Chat", "chat box", "Enter button", "local-only", "No prompts sent to a server"],
            "journey-dogfood-repair" => [
                "Preview reports are not full local model dogfood evidence",
                "Run Full 1000 Prompt Suite",
                "Full suite mode",
                "Prompt limit mode",
                "Run prompt limit with model",
                "Owner feedback intake",
                "Build intake prompt",
                "Next action",
                "Prompt chain",
                "Prompt queue search",
                "Full suite readiness",
                "readiness checks",
                "full-model target",
                "full-model remaining",
                "full-model progress percent",
                "current prompt",
                "current route",
                "started prompt count",
                "streaming-ready prompt count",
                "completed prompt count",
                "valid JSON prompt count",
                "failed prompt count",
                "cancel requested",
                "Functionality pass",
                "Clarity pass",
                "Easy to find pass",
                "Easy to understand pass",
                "Easy to do pass",
                "Needs fixes",
                "Functionality fixes",
                "Clarity fixes",
                "Find fixes",
                "Understand fixes",
                "Do fixes",
                "Goal coverage",
                "UI/UX goal coverage checks",
                "Installed app UI dogfood evidence",
                "Chat window and Enter button first",
                "Windows package identity is present",
                "full 1000-prompt local-model dogfood results",
                "Full suite coverage",
                "Routes covered",
                "Experience areas covered",
                "Report target",
                "Required response contract",
                "failed lanes",
                "Result intake",
                "result-intake checks",
                "model scoring calibration",
                "dogfood prompt-class suitability probe",
                "Model scoring completed",
                "provider/runtime failures are not UI dogfood findings",
                "infrastructure failure result(s)",
                "model-scored result(s)",
                "Codex readiness",
                "Codex-ready: full 1000-prompt local model dogfood result",
                "Not Codex-ready: provider/runtime failures are not UI dogfood findings",
                "provider/runtime repair diagnosis",
                "Not Codex-ready: run source",
                "Route lane scorecards",
                "route-level lane failures",
                "Codex handoff checklist",
                "Codex repair prompt",
                "Codex intake packet",
                "Build failed rerun",
                "rerunnable failed-prompt bundle"
            ],
            "journey-appearance-accessibility" => ["Appearance tab", "Dark", "readable text", "Dashboard", "mode state preserved"],
            "journey-runtime-recovery" => ["Runtime", "blocked worker state", "next safe fix", "Models", "Chat"],
            "model-distillation-readiness-report" => ["active local model", "model identity", "source", "license", "quantization", "tokenizer", "context window", "hardware fit", "runtime status", "missing evidence before student-model work"],
            "model-distillation-data-boundary-report" => ["Files", "local files", "approved file context", "prompts", "responses", "approvals", "redaction rules", "consent records", "excluded data", "No prompts sent to a server"],
            "model-distillation-eval-report" => ["teacher baseline prompts", "student comparison prompts", "pass/fail scoring lanes", "regression prompts", "route coverage", "failure examples", "rerunnable evidence links", "Result intake", "failed lanes"],
            "model-distillation-runtime-profile-report" => ["CPU/GPU selection", "memory fit", "context tokens", "max output tokens", "streaming readiness", "cancellation", "worker failures", "safe recovery steps", "runtime status"],
            "model-use-playbook-report" => ["Chat opens first", "Choose model", "active local model", "Message", "Enter", "Approve turn execution", "thinking", "follow-up", "Cancel stream", "Files require approval", "No prompts sent to a server"],
            "model-distillation-handoff-report" => ["Codex handoff checklist", "Codex repair prompt", "Codex intake packet", "report file path", "SHA-256", "failed lanes", "Build failed rerun", "rerunnable failed-prompt bundle", "open risks", "next recommended experiments"],
            "memory-file-handoff-distribution" => ["Agent File Handoff distribution", "active Content intake count", "active Improvement intake count", "README count mismatch warning", "intake ledger disposition", "short-term memory reference", "long-term memory link", "durable body file", "archives or wiki preservation", "exports and manifest status", "clear or keep-active next action"],
            _ => [route.DisplayName, route.RouteKey, route.Notes]
        };
}
