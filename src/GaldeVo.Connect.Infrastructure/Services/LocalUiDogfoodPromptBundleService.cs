/*
 * Builds queues of UI dogfood prompts from the shell route catalog, either a full suite that
 * cycles templates across routes or a single prompt seeded from owner feedback text. Both builders
 * read the clock and reject a non-UTC offset, take the route snapshot and reject an empty one,
 * then link each prompt to the next by ID, with "END" closing the chain. Each finished queue
 * becomes a bundle snapshot holding a contract hash and readiness checks. The checks recount the
 * queue: prompt count, route coverage, chain links, ID uniqueness, run links, lane and evidence
 * fields, and the shared report target. The snapshot also holds per-route and per-experience-area
 * coverage tallies.
 */
using System.Globalization;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed partial class LocalUiDogfoodPromptBundleService : ILocalUiDogfoodPromptBundleService
{
    /// <summary>
    /// Default size of a full-suite bundle and the exact count the full-suite "prompt-count" check
    /// demands; a smaller or larger request still builds but fails that check.
    /// </summary>
    private const int FullPromptBundleCount = 1000;
    /// <summary>
    /// Bundle kind that switches the readiness checks to their strict full-suite rules; the
    /// comparison with it is ordinal, so only this exact string enables them.
    /// </summary>
    private const string FullSuiteBundleKind = "full-suite";
    private const string ActionableFailedLaneIssueInstruction = "For any failed lane, issue text must name the concrete problem and must not be none, n/a, ok, passed, or blank.";

    private readonly IUiShellCatalogService shellCatalogService;
    private readonly IUtcClock clock;
    private readonly IAppDataPathProvider pathProvider;
    private readonly IFileSystem fileSystem;
    private readonly string appVersion;

    public LocalUiDogfoodPromptBundleService(
        IUiShellCatalogService shellCatalogService,
        IUtcClock clock,
        IAppDataPathProvider pathProvider,
        IFileSystem fileSystem,
        string? appVersion = null)
    {
        this.shellCatalogService = shellCatalogService;
        this.clock = clock;
        this.pathProvider = pathProvider;
        this.fileSystem = fileSystem;
        // A null, empty or whitespace-only version falls back to a fixed default; any other value
        // is stored trimmed.
        this.appVersion = string.IsNullOrWhiteSpace(appVersion) ? "0.2.242.0" : appVersion.Trim();
    }

    public LocalUiDogfoodPromptBundleSnapshot BuildFullPromptBundle(int requestedPromptCount = FullPromptBundleCount)
    {
        // Zero or negative sizes are rejected before the clock or the route catalog is read.
        if (requestedPromptCount <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(requestedPromptCount), requestedPromptCount, "UI dogfood prompt bundle size must be positive.");
        }

        var generatedUtc = clock.UtcNow();
        // A timestamp carrying any non-zero offset is refused outright rather than converted, so
        // the stored GeneratedUtc always has a zero offset.
        if (generatedUtc.Offset != TimeSpan.Zero)
        {
            throw new InvalidOperationException("UI dogfood prompt bundle timestamps must use UTC offsets.");
        }

        var routes = shellCatalogService.GetSnapshot().Routes;
        if (routes.Count == 0)
        {
            throw new InvalidOperationException("UI dogfood prompt bundle requires at least one shell route.");
        }

        // One report name per bundle, at day resolution ("report-" + yyyyMMdd + ".txt"), shared by
        // every prompt; bundles built on the same UTC day get the same name, which the
        // "report-target" check expects.
        var resultReportFileName = "report-" + generatedUtc.UtcDateTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".txt";
        var prompts = new List<LocalUiDogfoodPromptQueueItem>(requestedPromptCount);
        for (var i = 0; i < requestedPromptCount; i++)
        {
            // Templates repeat by modulo; with four templates, index 5 uses template 1 and index 8
            // uses template 0.
            var template = Templates[i % Templates.Length];
            var currentRoute = SelectPromptRoute(routes, i, template);
            // The next template and route are chosen exactly as the next iteration will choose
            // them. The predicted next ID therefore matches the ID built at position i + 2,
            // provided CreatePromptId gives the same result for the same inputs.
            var nextTemplate = Templates[(i + 1) % Templates.Length];
            var nextRoute = SelectPromptRoute(routes, i + 1, nextTemplate);
            // Queue positions and the numbers passed to CreatePromptId are one-based, while i is
            // zero-based.
            var promptId = CreatePromptId(i + 1, currentRoute.RouteKey, template.Key);
            // Only the last prompt points to "END", which is the terminator PromptChainIsComplete
            // looks for.
            var nextPromptId = i + 1 == requestedPromptCount
                ? "END"
                : CreatePromptId(i + 2, nextRoute.RouteKey, nextTemplate.Key);
            prompts.Add(BuildPrompt(
                queuePosition: i + 1,
                promptId: promptId,
                nextPromptId: nextPromptId,
                reportFileName: resultReportFileName,
                route: currentRoute,
                template: template));
        }

        // The bundle ID has one-second resolution, so two bundles generated within the same second
        // share an ID. The full suite leaves version and kind at the snapshot's defaults, but its
        // readiness checks use FullSuiteBundleKind.
        return new LocalUiDogfoodPromptBundleSnapshot
        {
            PromptBundleId = "galdevo.ui-dogfood.prompt-bundle." + generatedUtc.UtcDateTime.ToString("yyyyMMddTHHmmssZ", CultureInfo.InvariantCulture),
            PromptContractSha256 = ComputePromptContractSha256(prompts),
            GeneratedUtc = generatedUtc,
            RequestedPromptCount = requestedPromptCount,
            ExpectedRouteCount = routes.Count,
            ResultReportFileName = resultReportFileName,
            PromptQueue = prompts,
            PromptReadinessChecks = BuildPromptReadinessChecks(prompts, requestedPromptCount, routes.Count, FullSuiteBundleKind),
            PromptRouteCoverage = BuildPromptRouteCoverage(prompts),
            PromptExperienceCoverage = BuildPromptExperienceCoverage(prompts)
        };
    }

    public LocalUiDogfoodPromptBundleSnapshot BuildOwnerFeedbackPromptBundle(string ownerFeedback)
    {
        // Validation runs on the normalized text, so input that normalizes to empty or whitespace
        // is rejected like a null argument.
        var normalizedFeedback = NormalizeOwnerFeedback(ownerFeedback);
        if (string.IsNullOrWhiteSpace(normalizedFeedback))
        {
            throw new ArgumentException("Owner feedback is required before building a dogfood intake prompt.", nameof(ownerFeedback));
        }

        var generatedUtc = clock.UtcNow();
        if (generatedUtc.Offset != TimeSpan.Zero)
        {
            throw new InvalidOperationException("UI dogfood owner-feedback timestamps must use UTC offsets.");
        }

        var routes = shellCatalogService.GetSnapshot().Routes;
        if (routes.Count == 0)
        {
            throw new InvalidOperationException("UI dogfood owner-feedback intake requires at least one shell route.");
        }

        // Route choice depends only on the feedback text and the registered routes; see
        // SelectOwnerFeedbackRoute for the fallback order.
        var route = SelectOwnerFeedbackRoute(routes, normalizedFeedback);
        var resultReportFileName = ResolveOwnerFeedbackReportFileName(normalizedFeedback, generatedUtc);
        // An ad hoc template whose PreferredRouteKey is the route just chosen, so it agrees with
        // the route passed to BuildPrompt. The task text embeds the feedback cut by
        // TruncateForPrompt with a limit of 360.
        var template = new DogfoodPromptTemplate(
            Key: "owner-feedback-intake",
            Persona: "Owner feedback intake",
            ExperienceArea: "Owner feedback intake",
            Task: "Process owner feedback as a dogfood prompt seed: \"" + TruncateForPrompt(normalizedFeedback, 360) + "\". Inspect the selected app route, reproduce the confusion or blocker, and report functionality, clarity, easy-to-find, easy-to-understand, and easy-to-do issues.",
            ExpectedAction: "The owner feedback is converted into a rerunnable GaldeVo Connect AI prompt result with five score lanes, observed and missing UI evidence, and fix recommendations.",
            RequiresPlainLanguage: true,
            PreferredRouteKey: route.RouteKey);
        var promptId = CreatePromptId(1, route.RouteKey, template.Key);
        // The single prompt sits at position 1 with "END" as its next ID, which satisfies the
        // chain check for a one-item queue.
        var prompt = BuildPrompt(1, promptId, "END", resultReportFileName, route, template);

        // Readiness checks run with the owner-feedback kind, so the relaxed rules apply: the count
        // must only match the request of 1, and one covered route is enough.
        return new LocalUiDogfoodPromptBundleSnapshot
        {
            PromptBundleId = "galdevo.ui-dogfood.owner-feedback-intake." + generatedUtc.UtcDateTime.ToString("yyyyMMddTHHmmssZ", CultureInfo.InvariantCulture),
            PromptContractSha256 = ComputePromptContractSha256([prompt]),
            PromptBundleVersion = "1.1",
            BundleKind = "owner-feedback-intake",
            GeneratedUtc = generatedUtc,
            RequestedPromptCount = 1,
            ExpectedRouteCount = routes.Count,
            ResultReportFileName = resultReportFileName,
            PromptQueue = [prompt],
            PromptReadinessChecks = BuildPromptReadinessChecks([prompt], 1, routes.Count, "owner-feedback-intake"),
            PromptRouteCoverage = BuildPromptRouteCoverage([prompt]),
            PromptExperienceCoverage = BuildPromptExperienceCoverage([prompt])
        };
    }

    /// <summary>
    /// Three-stage fallback. Keyword rules come first, then any route whose key or display name
    /// appears in the feedback, then a route keyed "UxSmokeTest", and finally the first route.
    /// routes[0] is reachable only because callers reject an empty route list.
    /// </summary>
    private static UiShellRoute SelectOwnerFeedbackRoute(IReadOnlyList<UiShellRoute> routes, string ownerFeedback)
    {
        // Rules are tried in their declared order. The first rule that has a matching term and
        // whose route is registered wins; a rule that matches but names an unregistered route is
        // skipped, not treated as a failure.
        foreach (var rule in OwnerFeedbackRouteRules)
        {
            if (rule.Terms.Any(keyword => ownerFeedback.Contains(keyword, StringComparison.OrdinalIgnoreCase)))
            {
                var preferred = routes.FirstOrDefault(route => string.Equals(route.RouteKey, rule.RouteKey, StringComparison.OrdinalIgnoreCase));
                if (preferred is not null)
                {
                    return preferred;
                }
            }
        }

        // Routes are scanned in catalog order, so when the feedback mentions several routes, the
        // earliest registered one is chosen. All comparisons ignore case.
        return routes.FirstOrDefault(route =>
                ownerFeedback.Contains(route.RouteKey, StringComparison.OrdinalIgnoreCase)
                || ownerFeedback.Contains(route.DisplayName, StringComparison.OrdinalIgnoreCase))
            ?? routes.FirstOrDefault(route => string.Equals(route.RouteKey, "UxSmokeTest", StringComparison.OrdinalIgnoreCase))
            ?? routes[0];
    }

    /// <summary>
    /// A template's preferred route wins when it is registered; otherwise routes are assigned
    /// round-robin by index. With five routes, index 7 maps to routes[2]. Templates with preferred
    /// routes take slots that would otherwise rotate, which can leave routes uncovered and fail the
    /// full-suite route check.
    /// </summary>
    private static UiShellRoute SelectPromptRoute(IReadOnlyList<UiShellRoute> routes, int zeroBasedIndex, DogfoodPromptTemplate template)
    {
        if (!string.IsNullOrWhiteSpace(template.PreferredRouteKey))
        {
            var preferred = routes.FirstOrDefault(route => string.Equals(route.RouteKey, template.PreferredRouteKey, StringComparison.OrdinalIgnoreCase));
            if (preferred is not null)
            {
                return preferred;
            }
        }

        return routes[zeroBasedIndex % routes.Count];
    }

    private static IReadOnlyList<LocalUiDogfoodPromptCoverageItem> BuildPromptRouteCoverage(IReadOnlyList<LocalUiDogfoodPromptQueueItem> prompts)
    {
        return BuildPromptCoverage(
            prompts,
            coverageKind: "route",
            keySelector: prompt => prompt.RouteKey,
            nameSelector: prompt => prompt.RouteDisplayName);
    }

    private static IReadOnlyList<LocalUiDogfoodPromptCoverageItem> BuildPromptExperienceCoverage(IReadOnlyList<LocalUiDogfoodPromptQueueItem> prompts)
    {
        return BuildPromptCoverage(
            prompts,
            coverageKind: "experience",
            keySelector: prompt => prompt.ExperienceArea,
            nameSelector: prompt => prompt.ExperienceArea);
    }

    /// <summary>
    /// Prompts are sorted by queue position before grouping. GroupBy keeps encounter order, so each
    /// group's first and last items are its earliest and latest prompts, and the display name comes
    /// from the earliest. Keys are grouped ordinally, so keys differing only by case form separate
    /// entries. The output is sorted by name ignoring case, then by key.
    /// </summary>
    private static IReadOnlyList<LocalUiDogfoodPromptCoverageItem> BuildPromptCoverage(
        IReadOnlyList<LocalUiDogfoodPromptQueueItem> prompts,
        string coverageKind,
        Func<LocalUiDogfoodPromptQueueItem, string> keySelector,
        Func<LocalUiDogfoodPromptQueueItem, string> nameSelector)
    {
        return prompts
            .OrderBy(prompt => prompt.QueuePosition)
            .GroupBy(keySelector, StringComparer.Ordinal)
            .Select(group =>
            {
                var items = group.ToList();
                var first = items[0];
                var last = items[^1];
                return new LocalUiDogfoodPromptCoverageItem
                {
                    CoverageKind = coverageKind,
                    CoverageKey = group.Key,
                    CoverageName = nameSelector(first),
                    PromptCount = items.Count,
                    FirstPromptId = first.PromptId,
                    LastPromptId = last.PromptId
                };
            })
            .OrderBy(item => item.CoverageName, StringComparer.OrdinalIgnoreCase)
            .ThenBy(item => item.CoverageKey, StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// Recomputes readiness from the finished queue rather than trusting the generation loop. Each
    /// check reports a pass flag plus a human-readable count in Detail. An empty queue fails every
    /// check.
    /// </summary>
    private static IReadOnlyList<LocalUiDogfoodPromptReadinessItem> BuildPromptReadinessChecks(
        IReadOnlyList<LocalUiDogfoodPromptQueueItem> prompts,
        int requestedPromptCount,
        int expectedRouteCount,
        string bundleKind)
    {
        var actualCount = prompts.Count;
        var isFullSuite = string.Equals(bundleKind, FullSuiteBundleKind, StringComparison.Ordinal);
        // Blank route keys do not count as coverage, and keys differing only by case count as
        // different routes.
        var coveredRoutes = prompts.Select(prompt => prompt.RouteKey).Where(routeKey => !string.IsNullOrWhiteSpace(routeKey)).Distinct(StringComparer.Ordinal).Count();
        var uniquePromptIds = prompts.Select(prompt => prompt.PromptId).Where(promptId => !string.IsNullOrWhiteSpace(promptId)).Distinct(StringComparer.Ordinal).Count();
        // Links are counted distinct, so two prompts sharing a link lower the count below the
        // prompt total and fail the run-link check. Links without the app-local scheme prefix are
        // not counted.
        var copyableRunLinks = prompts
            .Select(prompt => prompt.PromptRunLink)
            .Where(link => link.StartsWith("galdevo://dogfood/prompts/", StringComparison.Ordinal))
            .Distinct(StringComparer.Ordinal)
            .Count();
        // The first prompt's report name is the reference every other prompt must match in the
        // "report-target" check.
        var sharedReportFileName = prompts.Count == 0 ? string.Empty : prompts[0].ResultReportFileName;
        var laneContractReady = actualCount > 0 && prompts.All(PromptHasFiveLaneContract);

        return
        [
            new LocalUiDogfoodPromptReadinessItem
            {
                // Full suite passes only when exactly 1000 were both requested and generated;
                // other kinds need a non-empty queue matching the request.
                CheckKey = "prompt-count",
                CheckName = isFullSuite ? "1000 queued prompts" : "Queued rerun prompts",
                Passed = isFullSuite
                    ? requestedPromptCount == FullPromptBundleCount && actualCount == FullPromptBundleCount
                    : requestedPromptCount == actualCount && actualCount > 0,
                Detail = actualCount.ToString(CultureInfo.InvariantCulture)
                    + " generated for request "
                    + requestedPromptCount.ToString(CultureInfo.InvariantCulture)
                    + "."
            },
            new LocalUiDogfoodPromptReadinessItem
            {
                CheckKey = "route-coverage",
                CheckName = isFullSuite ? "Every shell route covered" : "Rerun routes still registered",
                Passed = expectedRouteCount > 0 && coveredRoutes > 0 && (!isFullSuite || coveredRoutes == expectedRouteCount),
                Detail = coveredRoutes.ToString(CultureInfo.InvariantCulture) + " of " + expectedRouteCount.ToString(CultureInfo.InvariantCulture) + " registered routes covered."
            },
            new LocalUiDogfoodPromptReadinessItem
            {
                CheckKey = "prompt-chain",
                CheckName = "Prompt chain linked",
                Passed = PromptChainIsComplete(prompts),
                Detail = actualCount == 0
                    ? "No prompts are linked yet."
                    : "First prompt " + prompts[0].PromptId + "; last nextPromptId " + prompts[^1].NextPromptId + "."
            },
            new LocalUiDogfoodPromptReadinessItem
            {
                CheckKey = "unique-prompts",
                CheckName = "Prompt IDs unique",
                Passed = actualCount > 0 && uniquePromptIds == actualCount,
                Detail = uniquePromptIds.ToString(CultureInfo.InvariantCulture) + " unique prompt IDs for " + actualCount.ToString(CultureInfo.InvariantCulture) + " prompts."
            },
            new LocalUiDogfoodPromptReadinessItem
            {
                CheckKey = "prompt-run-links",
                CheckName = "Prompt run links copyable",
                Passed = actualCount > 0 && copyableRunLinks == actualCount,
                Detail = copyableRunLinks.ToString(CultureInfo.InvariantCulture) + " app-local prompt links for " + actualCount.ToString(CultureInfo.InvariantCulture) + " prompts."
            },
            new LocalUiDogfoodPromptReadinessItem
            {
                CheckKey = "local-chat-contract",
                CheckName = "Local chat contract ready",
                Passed = actualCount > 0 && prompts.All(prompt => prompt.IsLocalChatRunnable),
                Detail = prompts.Count(prompt => prompt.IsLocalChatRunnable).ToString(CultureInfo.InvariantCulture)
                    + " prompts have prompt text, schema, template, all lane fields, evidence fields, and nextPromptId."
            },
            new LocalUiDogfoodPromptReadinessItem
            {
                CheckKey = "lane-contract",
                CheckName = "Five scoring lanes modeled",
                Passed = laneContractReady,
                Detail = "Requires functionality, clarity, easy-to-find, easy-to-understand, and easy-to-do pass/fail fields."
            },
            new LocalUiDogfoodPromptReadinessItem
            {
                CheckKey = "ui-evidence-targets",
                CheckName = "UI signals and evidence targets present",
                Passed = actualCount > 0 && prompts.All(prompt => prompt.ExpectedUiSignals.Count > 0 && prompt.ExpectedUiEvidenceTargets.Count > 0),
                Detail = prompts.Count(prompt => prompt.ExpectedUiSignals.Count > 0 && prompt.ExpectedUiEvidenceTargets.Count > 0).ToString(CultureInfo.InvariantCulture)
                    + " prompts include both expected signals and stable evidence targets."
            },
            new LocalUiDogfoodPromptReadinessItem
            {
                CheckKey = "report-target",
                CheckName = "Shared dated report target",
                Passed = actualCount > 0
                    && !string.IsNullOrWhiteSpace(sharedReportFileName)
                    && prompts.All(prompt => string.Equals(prompt.ResultReportFileName, sharedReportFileName, StringComparison.Ordinal))
                    && sharedReportFileName.StartsWith("report-", StringComparison.Ordinal)
                    && sharedReportFileName.EndsWith(".txt", StringComparison.Ordinal),
                Detail = string.IsNullOrWhiteSpace(sharedReportFileName) ? "No report target selected." : "All prompts append to " + sharedReportFileName + "."
            }
        ];
    }

    /// <summary>
    /// Sorts by queue position, then requires positions to run 1..n without gaps or repeats. Each
    /// NextPromptId must equal the following prompt's ID, and the last must be "END". Positions 1,
    /// 2, 4 fail at the third item; a duplicated position also fails, because the second copy's
    /// expected position is one higher.
    /// </summary>
    private static bool PromptChainIsComplete(IReadOnlyList<LocalUiDogfoodPromptQueueItem> prompts)
    {
        if (prompts.Count == 0)
        {
            return false;
        }

        var ordered = prompts.OrderBy(prompt => prompt.QueuePosition).ToArray();
        for (var i = 0; i < ordered.Length; i++)
        {
            var expectedPosition = i + 1;
            if (ordered[i].QueuePosition != expectedPosition)
            {
                return false;
            }

            // Ordinal comparison, so a next ID differing only by case breaks the chain.
            var expectedNextPromptId = i + 1 == ordered.Length
                ? "END"
                : ordered[i + 1].PromptId;
            if (!string.Equals(ordered[i].NextPromptId, expectedNextPromptId, StringComparison.Ordinal))
            {
                return false;
            }
        }

        return true;
    }
}
