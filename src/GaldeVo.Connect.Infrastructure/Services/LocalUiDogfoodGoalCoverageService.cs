/*
 * Builds a fixed list of eleven dogfood goal coverage items from one context that holds a prompt
 * bundle snapshot, a run result and progress counters, each with a pass flag, evidence text, an
 * automation target and a next action. BuildCoverage first derives shared flags, such as whether
 * the run result is intake-ready, and then scores several UI areas. For each area, it finds the
 * prompts that carry every required evidence target on a given route and checks that each of them
 * has a returned result. The run-path goal uses the same four-counter test for its pass flag as
 * for its evidence text, so the two stay in step. The helper methods are static and pure, and no
 * state is kept between calls.
 */
using System.Globalization;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed class LocalUiDogfoodGoalCoverageService : ILocalUiDogfoodGoalCoverageService
{
    public IReadOnlyList<LocalUiDogfoodGoalCoverageItem> BuildCoverage(
        LocalUiDogfoodGoalCoverageContext context)
    {
        // Only the context itself is null-checked; PromptBundle and RunResult are dereferenced
        // without a check.
        ArgumentNullException.ThrowIfNull(context);

        var snapshot = context.PromptBundle;
        var runResult = context.RunResult;
        // Result readiness needs all three run flags, so a run that is intake-ready but came from
        // a partial bundle or a non-full model still fails every goal that depends on returned
        // results.
        var resultReady = runResult.IsReadyForCodexIntake
            && runResult.IsFullLocalModelRun
            && runResult.IsFullBundleRun;
        // A blank route key and the literal "Not classified" both count as no intake. The
        // comparison is ordinal, so a key with different casing counts as classified.
        var hasOwnerFeedbackIntake = !string.IsNullOrWhiteSpace(context.OwnerFeedbackRouteKey)
            && !string.Equals(
                context.OwnerFeedbackRouteKey,
                "Not classified",
                StringComparison.Ordinal);
        // The planned target count is left out on purpose. Only prepared, started, completed or
        // structured-valid prompts count as run-path evidence. This matches the first branch of
        // BuildLocalChatOrFullModelPathEvidence.
        var hasLocalChatOrFullModelPathEvidence = context.ChatGatePreparedPromptCount > 0
            || context.FullModelStartedPromptCount > 0
            || context.FullModelCompletedPromptCount > 0
            || context.FullModelStructuredValidPromptCount > 0;
        var localChatOrFullModelPathEvidence = BuildLocalChatOrFullModelPathEvidence(context);
        // A collection expression as the sixth argument selects the multi-target overload, so here
        // the fourth argument is the requirement name and the fifth is the route key. Every listed
        // target must appear on the same prompt.
        var (dashboardCoveragePassed, dashboardCoverageEvidence) = BuildPromptResultCoverageEvidence(
            snapshot,
            runResult,
            resultReady,
            "State-of-art simple dashboard",
            "Dashboard",
            [
                "automation:GaldeVo.Dashboard.NextActionTitle",
                "automation:GaldeVo.Dashboard.NextActionSummary",
                "automation:GaldeVo.Dashboard.PromptInput",
                "automation:GaldeVo.Dashboard.EnterButton",
                "automation:GaldeVo.Dashboard.ChooseModelFromChat"
            ]);
        // Six string arguments select the single-target overload, whose parameter order is target,
        // requirement name, route key. That is the reverse of the multi-target call above.
        var (settingsCoveragePassed, settingsCoverageEvidence) = BuildPromptResultCoverageEvidence(
            snapshot,
            runResult,
            resultReady,
            "automation:GaldeVo.Settings.OwnershipMap",
            "Centralized Settings",
            "Settings");
        var (chatCoveragePassed, chatCoverageEvidence) = BuildPromptResultCoverageEvidence(
            snapshot,
            runResult,
            resultReady,
            "Chat window and Enter button first",
            "Chat",
            [
                "automation:GaldeVo.Chat.FirstRunComposer",
                "automation:GaldeVo.Chat.ResponseWindow",
                "automation:GaldeVo.Chat.PromptInput",
                "automation:GaldeVo.Chat.EnterButton"
            ]);
        var (pluginCoveragePassed, pluginCoverageEvidence) = BuildPromptResultCoverageEvidence(
            snapshot,
            runResult,
            resultReady,
            "automation:GaldeVo.Settings.PluginTab.dorterio.com",
            "Plugin settings tabs",
            "Settings");
        // Each policy signal must appear on at least one prompt, though not always the same
        // prompt. For an empty signal list, All returns true.
        var pluginDeveloperCoveragePresent = EndpointPluginDeveloperResourcesPolicy.PluginDeveloperPromptSignals
            .All(signal => HasPromptWithSignal(snapshot, signal));
        var (developerCoveragePassed, developerCoverageEvidence) = BuildPromptResultCoverageEvidence(
            snapshot,
            runResult,
            resultReady,
            "GaldeVos.com plugin authoring",
            "Settings",
            EndpointPluginDeveloperResourcesPolicy.PluginDeveloperEvidenceTargets);

        // Items come back in a fixed order. The pass flag and the evidence text of each item are
        // computed separately, so a failing item can still show evidence text that reads as a
        // summary.
        return
        [
            GoalCoverageItem(
                "1000 rerunnable AI prompts",
                snapshot.IsReadyForFullSuiteRun,
                snapshot.IsReadyForFullSuiteRun
                    ? snapshot.PromptReadinessSummary
                    : "Generate the full 1000-prompt suite and fix readiness gaps.",
                "automation:GaldeVo.UxSmoke.PromptReadinessSummary",
                "Generate 1000 prompts, then review full-suite readiness."),
            GoalCoverageItem(
                "Five UX score lanes",
                snapshot.PromptCount > 0
                    && snapshot.PromptQueue.All(prompt =>
                        prompt.IsLocalChatRunnable
                        && prompt.StructuredResponseSchemaJson.Contains("functionalityPass", StringComparison.Ordinal)
                        && prompt.StructuredResponseSchemaJson.Contains("clarityPass", StringComparison.Ordinal)
                        && prompt.StructuredResponseSchemaJson.Contains("easyToFindPass", StringComparison.Ordinal)
                        && prompt.StructuredResponseSchemaJson.Contains("easyToUnderstandPass", StringComparison.Ordinal)
                        && prompt.StructuredResponseSchemaJson.Contains("easyToDoPass", StringComparison.Ordinal)),
                "Functionality, clarity, easy-to-find, easy-to-understand, and easy-to-do fields are required by each prompt schema.",
                "automation:GaldeVo.UxSmoke.SelectedPromptRequiredContract",
                "Inspect selected prompt schema and run or import results."),
            GoalCoverageItem(
                "Owner feedback intake",
                hasOwnerFeedbackIntake || snapshot.IsOwnerFeedbackIntake,
                string.IsNullOrWhiteSpace(context.OwnerFeedbackIntakeSummary)
                    ? "Paste owner feedback or screenshot notes and build an intake prompt."
                    : context.OwnerFeedbackIntakeSummary,
                "automation:GaldeVo.UxSmoke.OwnerFeedbackIntake",
                "Paste owner feedback or screenshot notes and build an intake prompt."),
            GoalCoverageItem(
                "Local chat and full-model dogfood path",
                hasLocalChatOrFullModelPathEvidence,
                localChatOrFullModelPathEvidence,
                "automation:GaldeVo.UxSmoke.FullModelPromptRunProgress",
                "Prepare local chat, verify local model readiness, then run full local models."),
            GoalCoverageItem(
                "Returned results to Codex repair",
                resultReady,
                runResult.PromptCount == 0
                    ? "Run or import dogfood results to create result intake, fix queue, and Codex packet evidence."
                    : resultReady
                        ? runResult.ResultIntakeSummary
                        : $"Codex repair handoff is not release-ready until all 1000 prompt results are returned from model-run or model-run-import and result intake passes. Current run kind: {runResult.RunKind}; prompt results {runResult.PromptResults.Count.ToString(CultureInfo.InvariantCulture)}/{1000.ToString(CultureInfo.InvariantCulture)}. {runResult.ResultIntakeSummary}",
                "automation:GaldeVo.UxSmoke.CodexIntakePacket",
                "Run the full prompt suite through full local models, then import corrected reports or rerun failed prompts until result intake is ready."),
            GoalCoverageItem(
                "Installed app UI dogfood evidence",
                context.InstalledAppUiDogfoodEvidencePassed,
                string.IsNullOrWhiteSpace(context.InstalledAppUiDogfoodEvidenceSummary)
                    ? "Packaged installed-app UI dogfood evidence is missing. Source tests, generated prompt bundles, and preview reports do not prove the installed GaldeVo Connect experience."
                    : context.InstalledAppUiDogfoodEvidenceSummary,
                "automation:GaldeVo.UxSmoke.InstalledAppUiDogfoodEvidence",
                "Capture packaged installed-app UI dogfood evidence with package identity, dashboard/settings/plugin paths, and returned full local-model prompt results."),
            GoalCoverageItem(
                "Chat window and Enter button first",
                chatCoveragePassed,
                $"{chatCoverageEvidence} The installed app must open to Chat with the chat composer, prompt input, and Enter button visible before model setup or expert controls can distract a first-time owner.",
                "automation:GaldeVo.Chat.EnterButton",
                "Run the first-run local chat dogfood prompts through full local models and repair any missing composer, prompt input, or Enter button evidence."),
            GoalCoverageItem(
                "State-of-art simple dashboard",
                dashboardCoveragePassed,
                $"{dashboardCoverageEvidence} Dashboard dogfood prompts cover the visible chat title, summary, prompt input, Enter button, Choose model action, Simple/Advanced mode, full local model wording, pending actions, centralized Settings handoff, plugin handoff, and no deprecated model shorthand copy.",
                "automation:GaldeVo.Dashboard.PromptInput",
                "Run dashboard prompts through full local models and repair failed lanes."),
            GoalCoverageItem(
                "Centralized Settings",
                settingsCoveragePassed,
                $"{settingsCoverageEvidence} Settings dogfood prompts require finder, tabs, ownership map, save/reload, and no scattered page-local settings.",
                "automation:GaldeVo.Settings.OwnershipMap",
                "Run Settings prompts and repair ownership or search gaps."),
            GoalCoverageItem(
                "Plugin settings tabs",
                pluginCoveragePassed,
                $"{pluginCoverageEvidence} Supported tab-ready plugins are expected to get top-level Settings tabs while blocked plugins stay overview-only.",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com",
                "Refresh plugins and run plugin settings dogfood prompts."),
            GoalCoverageItem(
                "GaldeVos.com plugin authoring",
                pluginDeveloperCoveragePresent && developerCoveragePassed,
                pluginDeveloperCoveragePresent
                    ? $"{developerCoverageEvidence} Plugin developer prompts require the GaldeVos.com top menu button strip, guide, live route verifier evidence, starter ZIP, templates, bundled schema copies, copy-paste JSON Schema validation commands, checklist, review packet assembly, submission process links, DorteRio.com and MemoryEndpoints.com catalog proof, no-runtime-authority boundary, and end-to-end authoring workflow."
                    : "Plugin developer prompt coverage is missing required GaldeVos.com menu, live route verifier, authoring workflow, starter kit, schema-copy, validation-command, checklist, submission, no-runtime-authority, or review-packet signals.",
                "site:GaldeVos.com.TopNavigationButtons",
                "Run plugin developer resource prompts and verify GaldeVos.com menu buttons and artifacts before release.")
        ];
    }

    /// <summary>
    /// Matches the signal against each prompt's ExpectedUiSignals with ordinal, case-sensitive
    /// equality and stops at the first prompt that has it.
    /// </summary>
    private static bool HasPromptWithSignal(
        LocalUiDogfoodPromptBundleSnapshot snapshot,
        string signal)
    {
        return snapshot.PromptQueue.Any(prompt =>
            prompt.ExpectedUiSignals.Contains(signal, StringComparer.Ordinal));
    }

    /// <summary>
    /// Wraps one target in a one-element collection and forwards it to the multi-target overload.
    /// With routeKey left at its default, prompts on any route can match.
    /// </summary>
    private static (bool Passed, string Evidence) BuildPromptResultCoverageEvidence(
        LocalUiDogfoodPromptBundleSnapshot snapshot,
        LocalUiDogfoodPromptBundleRunResult runResult,
        bool resultReady,
        string automationTarget,
        string requirementName,
        string routeKey = "")
    {
        return BuildPromptResultCoverageEvidence(
            snapshot,
            runResult,
            resultReady,
            requirementName,
            routeKey,
            [automationTarget]);
    }

    /// <summary>
    /// Returns the pass flag and evidence together, and goes through each failure stage in order:
    /// no targets, no matching prompts, run result not ready, then results only partly returned.
    /// </summary>
    private static (bool Passed, string Evidence) BuildPromptResultCoverageEvidence(
        LocalUiDogfoodPromptBundleSnapshot snapshot,
        LocalUiDogfoodPromptBundleRunResult runResult,
        bool resultReady,
        string requirementName,
        string routeKey,
        IReadOnlyCollection<string> automationTargets)
    {
        ArgumentNullException.ThrowIfNull(automationTargets);

        // Blank targets are dropped and duplicates are merged by ordinal equality before matching,
        // so ["a", "a", " "] needs only "a".
        var requiredTargets = automationTargets
            .Where(target => !string.IsNullOrWhiteSpace(target))
            .Distinct(StringComparer.Ordinal)
            .ToArray();
        // Without this guard, an empty target list would let All succeed for every prompt on the
        // route and count coverage that nothing backs.
        if (requiredTargets.Length == 0)
        {
            return (
                false,
                $"{requirementName} prompt coverage is missing because no automation targets were supplied.");
        }

        // A prompt matches when its route equals routeKey (a blank routeKey accepts any route) and
        // its ExpectedUiEvidenceTargets contain every required target. Blank prompt IDs are
        // skipped, and the hash set merges repeated IDs.
        var matchingPromptIds = snapshot.PromptQueue
            .Where(prompt =>
                (string.IsNullOrWhiteSpace(routeKey)
                    || string.Equals(prompt.RouteKey, routeKey, StringComparison.Ordinal))
                && requiredTargets.All(target => prompt.ExpectedUiEvidenceTargets.Contains(target, StringComparer.Ordinal)))
            .Select(prompt => prompt.PromptId)
            .Where(promptId => !string.IsNullOrWhiteSpace(promptId))
            .ToHashSet(StringComparer.Ordinal);
        // The evidence text lists the cleaned targets, so the missing coverage can be traced to
        // exact target strings.
        if (matchingPromptIds.Count == 0)
        {
            return (
                false,
                $"{requirementName} prompt coverage is missing from the rerunnable dogfood bundle for required target(s): {string.Join(", ", requiredTargets)}.");
        }

        // Only results for matching prompts are kept, as a set of IDs, so several results for one
        // prompt count once. This set is always a subset of matchingPromptIds.
        var matchingResultIds = runResult.PromptResults
            .Where(result => matchingPromptIds.Contains(result.PromptId))
            .Select(result => result.PromptId)
            .ToHashSet(StringComparer.Ordinal);
        // The matching result count is still reported when the run is not ready, so partial
        // progress stays visible even though the goal fails.
        if (!resultReady)
        {
            return (
                false,
                $"{requirementName} prompt coverage exists ({matchingPromptIds.Count.ToString(CultureInfo.InvariantCulture)} prompt(s)), but full local-model result evidence is still missing or not intake-ready. Returned matching result(s): {matchingResultIds.Count.ToString(CultureInfo.InvariantCulture)}.");
        }

        // Because result IDs are a subset of prompt IDs, equal counts mean every matching prompt
        // returned a result. For example, 3 matching prompts with 2 results give "only 2/3" and
        // fail.
        return matchingResultIds.Count == matchingPromptIds.Count
            ? (
                true,
                $"{requirementName} prompt coverage and full local-model result evidence are present: {matchingResultIds.Count.ToString(CultureInfo.InvariantCulture)} matching prompt result(s).")
            : (
                false,
                $"{requirementName} prompt coverage exists, but only {matchingResultIds.Count.ToString(CultureInfo.InvariantCulture)}/{matchingPromptIds.Count.ToString(CultureInfo.InvariantCulture)} matching prompt result(s) returned from the full local-model run.");
    }

    /// <summary>
    /// Picks one of three messages: evidence found, target set but not started, or nothing yet.
    /// Each message ends with the same raw progress counters and a fixed queue-gate note.
    /// </summary>
    private static string BuildLocalChatOrFullModelPathEvidence(
        LocalUiDogfoodGoalCoverageContext context)
    {
        // Joining the two summaries with a space and then trimming means that if one summary is
        // blank, the other is used alone. If both are blank, the result is empty, which selects
        // the prefix-free format below.
        var summaries = (context.PromptBundleChatGateSummary + " " + context.PromptBundleFullModelRunStatus)
            .Trim();
        // Invariant culture keeps the counters free of locale digit grouping, so the text stays
        // the same on every machine.
        var rawProgress = $"prepared {context.ChatGatePreparedPromptCount.ToString(CultureInfo.InvariantCulture)}; started {context.FullModelStartedPromptCount.ToString(CultureInfo.InvariantCulture)}; completed {context.FullModelCompletedPromptCount.ToString(CultureInfo.InvariantCulture)}; structured valid {context.FullModelStructuredValidPromptCount.ToString(CultureInfo.InvariantCulture)}; target {context.FullModelPromptRunTargetCount.ToString(CultureInfo.InvariantCulture)}";
        var queuedPromptGateEvidence = " First queued dogfood prompt readiness gate: prompt 0001 stays in the rerunnable AI prompt queue; provider/runtime failures must return as prompt-row results instead of hidden calibration or suitability blocker systems.";

        // This repeats the four-counter test from BuildCoverage, so the evidence text never claims
        // run-path progress that the pass flag does not also count.
        if (context.ChatGatePreparedPromptCount > 0
            || context.FullModelStartedPromptCount > 0
            || context.FullModelCompletedPromptCount > 0
            || context.FullModelStructuredValidPromptCount > 0)
        {
            return string.IsNullOrWhiteSpace(summaries)
                ? $"Local chat/full-model path evidence: {rawProgress}.{queuedPromptGateEvidence}"
                : $"{summaries} Local chat/full-model path evidence: {rawProgress}.{queuedPromptGateEvidence}";
        }

        // Reached only when all four progress counters are zero. A positive target records intent
        // only, so the message says it does not count toward the goal.
        if (context.FullModelPromptRunTargetCount > 0)
        {
            return $"Full-model target count is scheduling intent only, not run-path evidence. Prepare the local chat gate or start at least one full-model dogfood prompt before counting this goal. Local chat/full-model path evidence: {rawProgress}.{queuedPromptGateEvidence}";
        }

        return $"No local chat or full-model dogfood run-path evidence yet. Prepare the local chat gate or start a full-model dogfood prompt. Local chat/full-model path evidence: {rawProgress}.{queuedPromptGateEvidence}";
    }

    /// <summary>
    /// Copies its arguments into the item's properties unchanged, which keeps the long list in
    /// BuildCoverage positional and short.
    /// </summary>
    private static LocalUiDogfoodGoalCoverageItem GoalCoverageItem(
        string requirement,
        bool passed,
        string evidence,
        string automationTarget,
        string nextAction)
    {
        return new LocalUiDogfoodGoalCoverageItem
        {
            Requirement = requirement,
            Passed = passed,
            Evidence = evidence,
            AutomationTarget = automationTarget,
            NextAction = nextAction
        };
    }
}
