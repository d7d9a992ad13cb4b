using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed partial class LocalUiDogfoodPromptBundleService : ILocalUiDogfoodPromptBundleService
{
    /// <summary>
    /// Zero-padded queue position first, so IDs sort in queue order, e.g.
    /// "ui-dogfood-0007-dashboard-pending-action".
    /// </summary>
    private static string CreatePromptId(int queuePosition, string routeKey, string templateKey) =>
        "ui-dogfood-" + queuePosition.ToString("0000", CultureInfo.InvariantCulture) + "-" + Sanitize(routeKey) + "-" + Sanitize(templateKey);

    /// <summary>
    /// Rerun IDs embed the failed prompt's full ID, e.g. position 3 for
    /// "ui-dogfood-0001-home-first-impression" gives
    /// "rerun-0003-ui-dogfood-0001-home-first-impression".
    /// </summary>
    private static string CreateRerunPromptId(int queuePosition, string sourcePromptId) =>
        "rerun-" + queuePosition.ToString("0000", CultureInfo.InvariantCulture) + "-" + sourcePromptId;

    /// <summary>
    /// Lower-case letters and digits are kept; every other run of characters becomes one hyphen,
    /// e.g. "First impression" gives "first-impression".
    /// </summary>
    private static string Sanitize(string value)
    {
        var builder = new StringBuilder(value.Length);
        foreach (var character in value.Trim().ToLowerInvariant())
        {
            if (char.IsAsciiLetterOrDigit(character))
            {
                builder.Append(character);
            }
            else if (builder.Length > 0 && builder[^1] != '-')
            {
                builder.Append('-');
            }
        }

        // Leading separators never get a hyphen because of the Length check; trailing ones leave
        // one, removed here. Non-ASCII letters count as separators, so "Café" gives "caf"; input
        // with no ASCII letter or digit gives an empty string.
        return builder.ToString().TrimEnd('-');
    }

    /// <summary>
    /// Hashes what a returned answer is checked against: IDs, chain, position, route, expected
    /// signals and targets, and the schema. Prompt wording and the dated report name stay out, so
    /// the same queue keeps its hash from day to day and checkpoints can resume.
    /// </summary>
    private static string ComputePromptContractSha256(IReadOnlyList<LocalUiDogfoodPromptQueueItem> prompts)
    {
        // Fields are split by newline, list items by unit separator (U+001F) and prompts by record
        // separator (U+001E), so moving an item across a field or prompt boundary changes the
        // hashed text. Prompt order is part of the input, so reordering the queue changes the
        // hash.
        var builder = new StringBuilder();
        foreach (var prompt in prompts)
        {
            builder
                .Append(prompt.QueuePosition.ToString(CultureInfo.InvariantCulture)).Append('\n')
                .Append(prompt.PromptId).Append('\n')
                .Append(prompt.NextPromptId).Append('\n')
                .Append(prompt.RouteKey).Append('\n')
                .Append(string.Join('\u001f', prompt.ExpectedUiSignals)).Append('\n')
                .Append(string.Join('\u001f', prompt.ExpectedUiEvidenceTargets)).Append('\n')
                .Append(prompt.StructuredResponseSchemaJson).Append('\u001e');
        }

        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(builder.ToString()))).ToLowerInvariant();
    }

    /// <summary>
    /// A stored hash is returned as is, without recomputing from the queue; only a blank one is
    /// computed.
    /// </summary>
    private static string ResolvePromptContractSha256(LocalUiDogfoodPromptBundleSnapshot snapshot) =>
        string.IsNullOrWhiteSpace(snapshot.PromptContractSha256)
            ? ComputePromptContractSha256(snapshot.PromptQueue)
            : snapshot.PromptContractSha256;

    private static string BuildPromptText(
        string promptId,
        string nextPromptId,
        string reportFileName,
        UiShellRoute route,
        DogfoodPromptTemplate template,
        IReadOnlyList<string> expectedUiSignals,
        IReadOnlyList<string> expectedUiEvidenceTargets)
    {
        var builder = new StringBuilder()
            .AppendLine($"GaldeVo Connect UI dogfood prompt {promptId} ({LocalUiDogfoodPromptQueueItem.CreatePromptRunLink(promptId)}).")
            .AppendLine($"Persona: {template.Persona}. Experience area: {template.ExperienceArea}.")
            .AppendLine($"Route: {route.DisplayName} ({route.RouteKey}).")
            .AppendLine($"Task: {template.Task}")
            .AppendLine($"Expected result: {template.ExpectedAction}")
            .AppendLine($"Expected UI signals: {FormatReportList(expectedUiSignals)}")
            .AppendLine($"Expected UI evidence targets: {FormatReportList(expectedUiEvidenceTargets)}");
        if (template.RequiresPlainLanguage)
        {
            builder.AppendLine("Judge the wording as a non-technical owner would read it.");
        }

        return AppendResponseInstructions(builder, nextPromptId, reportFileName);
    }

    private static string BuildRerunPromptText(
        string promptId,
        string nextPromptId,
        string reportFileName,
        LocalUiDogfoodPromptQueueItem sourcePrompt,
        LocalUiDogfoodPromptRunItemResult failedResult)
    {
        var builder = new StringBuilder()
            .AppendLine($"GaldeVo Connect UI dogfood rerun prompt {promptId}: re-run failed prompt {sourcePrompt.PromptId} after fixes.")
            .AppendLine($"Persona: {sourcePrompt.Persona}. Experience area: {sourcePrompt.ExperienceArea}.")
            .AppendLine($"Route: {sourcePrompt.RouteDisplayName} ({sourcePrompt.RouteKey}).")
            .AppendLine($"Task: {sourcePrompt.Task}")
            .AppendLine($"Expected result: {sourcePrompt.ExpectedAction}")
            .AppendLine($"Expected UI signals: {FormatReportList(sourcePrompt.ExpectedUiSignals)}")
            .AppendLine($"Expected UI evidence targets: {FormatReportList(sourcePrompt.ExpectedUiEvidenceTargets)}")
            .AppendLine("Previously failed lanes:");
        // Only failed lanes are listed; with none failed, the header is followed directly by the
        // missing-items lines.
        foreach (var (lane, passed, issues) in EnumerateLanes(failedResult).Where(item => !item.Passed))
        {
            builder.AppendLine($"- {lane}: {issues}");
        }

        builder
            .AppendLine($"Previously missing UI signals: {FormatReportList(failedResult.MissingUiSignals)}")
            .AppendLine($"Previously missing UI evidence targets: {FormatReportList(failedResult.MissingUiEvidenceTargets)}");
        return AppendResponseInstructions(builder, nextPromptId, reportFileName);
    }

    private static string AppendResponseInstructions(StringBuilder builder, string nextPromptId, string reportFileName) =>
        builder
            .AppendLine("Score five lanes as pass or fail: functionality, clarity, easy-to-find, easy-to-understand, and easy-to-do.")
            .AppendLine("List every expected UI signal and evidence target as observed or missing, never both.")
            .AppendLine(ActionableFailedLaneIssueInstruction)
            .AppendLine($"Return one JSON object matching StructuredResponseSchemaJson, append one line to {reportFileName}, then continue with nextPromptId {nextPromptId}.")
            .ToString()
            .TrimEnd();

    /// <summary>
    /// The JSON Schema a structured answer is validated against: exactly the seventeen
    /// StructuredResponsePropertyNames, all required, nothing else allowed.
    /// </summary>
    private static string BuildStructuredResponseSchemaJson() => """
            {"type":"object","additionalProperties":false,"required":["promptId","functionalityPass","functionalityIssues","clarityPass","clarityIssues","easyToFindPass","easyToFindIssues","easyToUnderstandPass","easyToUnderstandIssues","easyToDoPass","easyToDoIssues","observedUiSignals","missingUiSignals","observedUiEvidenceTargets","missingUiEvidenceTargets","fixRecommendations","nextPromptId"],"properties":{"promptId":{"type":"string"},"functionalityPass":{"type":"boolean"},"functionalityIssues":{"type":"string"},"clarityPass":{"type":"boolean"},"clarityIssues":{"type":"string"},"easyToFindPass":{"type":"boolean"},"easyToFindIssues":{"type":"string"},"easyToUnderstandPass":{"type":"boolean"},"easyToUnderstandIssues":{"type":"string"},"easyToDoPass":{"type":"boolean"},"easyToDoIssues":{"type":"string"},"observedUiSignals":{"type":"array","items":{"type":"string"}},"missingUiSignals":{"type":"array","items":{"type":"string"}},"observedUiEvidenceTargets":{"type":"array","items":{"type":"string"}},"missingUiEvidenceTargets":{"type":"array","items":{"type":"string"}},"fixRecommendations":{"type":"array","items":{"type":"string"}},"nextPromptId":{"type":"string"}}}
            """;

    /// <summary>
    /// A filled-in example of the answer shape for this prompt: its own IDs, every expected item
    /// listed as observed, and every lane passing with "none".
    /// </summary>
    private static string BuildStructuredResponseTemplateJson(
        string promptId,
        string nextPromptId,
        IReadOnlyList<string> expectedUiSignals,
        IReadOnlyList<string> expectedUiEvidenceTargets) =>
        JsonSerializer.Serialize(
            new
            {
                promptId,
                functionalityPass = true,
                functionalityIssues = "none",
                clarityPass = true,
                clarityIssues = "none",
                easyToFindPass = true,
                easyToFindIssues = "none",
                easyToUnderstandPass = true,
                easyToUnderstandIssues = "none",
                easyToDoPass = true,
                easyToDoIssues = "none",
                observedUiSignals = expectedUiSignals,
                missingUiSignals = Array.Empty<string>(),
                observedUiEvidenceTargets = expectedUiEvidenceTargets,
                missingUiEvidenceTargets = Array.Empty<string>(),
                fixRecommendations = new[] { "Name one concrete fix, or the regression check to keep when every lane passes." },
                nextPromptId
            },
            JsonOptions);

    /// <summary>
    /// Route catalog checks behind the functionality lane: the page and view model are named,
    /// the route is registered in navigation and DI, and its assets are set.
    /// </summary>
    private static IReadOnlyList<string> FindFunctionalityIssues(UiShellRoute route)
    {
        // Each check adds its own message, so a route can fail several at once; an empty list
        // means none fired.
        var issues = new List<string>();
        if (string.IsNullOrWhiteSpace(route.PageTypeName) || string.IsNullOrWhiteSpace(route.ViewModelTypeName))
        {
            issues.Add($"Route {route.RouteKey} has no page or view model.");
        }

        if (!route.IsRegisteredInNavigation)
        {
            issues.Add($"Route {route.RouteKey} is not registered in navigation.");
        }

        if (!route.IsRegisteredInDi)
        {
            issues.Add($"Route {route.RouteKey} view model is not registered for dependency injection.");
        }

        if (string.IsNullOrWhiteSpace(route.IconAssetPath) || string.IsNullOrWhiteSpace(route.HeroAssetPath))
        {
            issues.Add($"Route {route.RouteKey} is missing its icon or hero asset.");
        }

        return issues;
    }

    /// <summary>
    /// The route name and page notes must be present, and for plain-language prompts free of the
    /// PlainLanguageFrictionTerms (matched as written, ordinally).
    /// </summary>
    private static IReadOnlyList<string> FindClarityIssues(UiShellRoute route, DogfoodPromptTemplate template)
    {
        var issues = new List<string>();
        if (string.IsNullOrWhiteSpace(route.DisplayName) || string.IsNullOrWhiteSpace(route.Notes))
        {
            issues.Add($"Route {route.RouteKey} needs a display name and page notes.");
        }

        if (string.IsNullOrWhiteSpace(template.Task))
        {
            issues.Add("The prompt has no task for this persona.");
        }

        if (template.RequiresPlainLanguage)
        {
            var jargon = PlainLanguageFrictionTerms
                .Where(term => route.DisplayName.Contains(term, StringComparison.Ordinal) || route.Notes.Contains(term, StringComparison.Ordinal))
                .ToList();
            if (jargon.Count > 0)
            {
                // Each matched term is listed once, in PlainLanguageFrictionTerms order.
                issues.Add($"Route {route.DisplayName} uses expert terms for a plain-language persona: {string.Join(", ", jargon)}.");
            }
        }

        return issues;
    }

    private static IReadOnlyList<string> FindEasyToFindIssues(
        UiShellRoute route,
        DogfoodPromptTemplate template,
        IReadOnlyList<string> expectedUiEvidenceTargets)
    {
        var issues = new List<string>();
        if (!route.IsRegisteredInNavigation)
        {
            issues.Add($"{route.DisplayName} cannot be reached from navigation for {template.ExperienceArea}.");
        }

        // The prefixes are case-sensitive, so "Route:home" does not count. An empty target list
        // always adds this issue.
        if (!expectedUiEvidenceTargets.Any(target => target.StartsWith("route:", StringComparison.Ordinal) || target.StartsWith("automation:", StringComparison.Ordinal)))
        {
            issues.Add($"No stable route or automation anchor is named for {template.ExperienceArea}.");
        }

        return issues;
    }

    private static IReadOnlyList<string> FindEasyToUnderstandIssues(
        UiShellRoute route,
        DogfoodPromptTemplate template,
        IReadOnlyList<string> expectedUiSignals)
    {
        var issues = new List<string>();
        if (string.IsNullOrWhiteSpace(template.ExpectedAction))
        {
            issues.Add($"The prompt for {route.DisplayName} does not say what a good result looks like.");
        }

        // Duplicates are checked only once every signal is non-blank. Case is ignored, so ["Save",
        // "save"] gives one distinct signal against two and is reported as a repeat.
        if (expectedUiSignals.Count == 0 || expectedUiSignals.Any(string.IsNullOrWhiteSpace))
        {
            issues.Add($"The prompt for {route.DisplayName} has blank or no expected UI signals.");
        }
        else if (expectedUiSignals.Distinct(StringComparer.OrdinalIgnoreCase).Count() != expectedUiSignals.Count)
        {
            issues.Add($"The prompt for {route.DisplayName} repeats an expected UI signal, so the cues are not separate.");
        }

        return issues;
    }

    private static IReadOnlyList<string> FindEasyToDoIssues(
        UiShellRoute route,
        DogfoodPromptTemplate template,
        IReadOnlyList<string> expectedUiSignals,
        IReadOnlyList<string> expectedUiEvidenceTargets)
    {
        // Only emptiness matters here; blank entries still count toward the totals.
        return expectedUiSignals.Count > 0 && expectedUiEvidenceTargets.Count > 0
            ? []
            : [$"The {template.ExperienceArea} prompt for {route.DisplayName} lacks expected signals or evidence targets to execute and report the task."];
    }

    /// <summary>
    /// One recommendation per failed lane, in lane order; a prompt with no failed lane still gets
    /// a regression recommendation, since every answer must carry at least one.
    /// </summary>
    private static IReadOnlyList<string> BuildFixRecommendations(
        UiShellRoute route,
        DogfoodPromptTemplate template,
        IReadOnlyList<string> functionalityIssues,
        IReadOnlyList<string> clarityIssues,
        IReadOnlyList<string> easyToFindIssues,
        IReadOnlyList<string> easyToUnderstandIssues,
        IReadOnlyList<string> easyToDoIssues)
    {
        var recommendations = new List<string>();
        foreach (var (lane, issues) in new[]
        {
            ("functionality", functionalityIssues),
            ("clarity", clarityIssues),
            ("easy-to-find", easyToFindIssues),
            ("easy-to-understand", easyToUnderstandIssues),
            ("easy-to-do", easyToDoIssues)
        })
        {
            // All issues of one lane are joined with spaces into a single recommendation, so a
            // lane yields at most one.
            if (issues.Count > 0)
            {
                recommendations.Add($"Fix {lane} on {route.DisplayName}: {string.Join(" ", issues)}");
            }
        }

        if (recommendations.Count == 0)
        {
            recommendations.Add($"Keep {route.DisplayName} passing for {template.ExperienceArea} and rerun this prompt after UI changes.");
        }

        return recommendations;
    }

    /// <summary>
    /// The preview result of one queued prompt: its catalog check states become the five lanes,
    /// every expected item counts as observed, and the run kind is "preview-report".
    /// </summary>
    private static LocalUiDogfoodPromptRunItemResult BuildPromptRunResult(LocalUiDogfoodPromptQueueItem prompt)
    {
        // The result is serialized twice: first without a run kind, then again by
        // StampPromptRunKind with "preview-report" in the line. A passed lane reports "none"; a
        // failed one reports the queued finding. Missing lists are always empty here.
        return StampPromptRunKind(
            CreatePromptRunResult(
                prompt,
                prompt.FunctionalityPassed,
                prompt.FunctionalityPassed ? "none" : prompt.FunctionalityFinding,
                prompt.ClarityPassed,
                prompt.ClarityPassed ? "none" : prompt.ClarityFinding,
                prompt.EasyToFindPassed,
                prompt.EasyToFindPassed ? "none" : prompt.EasyToFindFinding,
                prompt.EasyToUnderstandPassed,
                prompt.EasyToUnderstandPassed ? "none" : prompt.EasyToUnderstandFinding,
                prompt.EasyToDoPassed,
                prompt.EasyToDoPassed ? "none" : prompt.EasyToDoFinding,
                prompt.ExpectedUiSignals,
                Array.Empty<string>(),
                prompt.ExpectedUiEvidenceTargets,
                Array.Empty<string>(),
                prompt.FixRecommendations,
                prompt.NextPromptId,
                false),
            "preview-report");
    }

    private static LocalUiDogfoodPromptRunItemResult CreatePromptRunResult(
        LocalUiDogfoodPromptQueueItem prompt,
        bool functionalityPass,
        string functionalityIssues,
        bool clarityPass,
        string clarityIssues,
        bool easyToFindPass,
        string easyToFindIssues,
        bool easyToUnderstandPass,
        string easyToUnderstandIssues,
        bool easyToDoPass,
        string easyToDoIssues,
        IReadOnlyList<string> observedUiSignals,
        IReadOnlyList<string> missingUiSignals,
        IReadOnlyList<string> observedUiEvidenceTargets,
        IReadOnlyList<string> missingUiEvidenceTargets,
        IReadOnlyList<string> fixRecommendations,
        string nextPromptId,
        bool infrastructureFailure)
    {
        var result = new LocalUiDogfoodPromptRunItemResult
        {
            PromptId = prompt.PromptId,
            PromptRunLink = prompt.PromptRunLink,
            QueuePosition = prompt.QueuePosition,
            NextPromptId = nextPromptId,
            RouteKey = prompt.RouteKey,
            RouteDisplayName = prompt.RouteDisplayName,
            InfrastructureFailure = infrastructureFailure,
            FunctionalityPass = functionalityPass,
            FunctionalityIssues = functionalityIssues,
            ClarityPass = clarityPass,
            ClarityIssues = clarityIssues,
            EasyToFindPass = easyToFindPass,
            EasyToFindIssues = easyToFindIssues,
            EasyToUnderstandPass = easyToUnderstandPass,
            EasyToUnderstandIssues = easyToUnderstandIssues,
            EasyToDoPass = easyToDoPass,
            EasyToDoIssues = easyToDoIssues,
            ObservedUiSignals = observedUiSignals,
            MissingUiSignals = missingUiSignals,
            ObservedUiEvidenceTargets = observedUiEvidenceTargets,
            MissingUiEvidenceTargets = missingUiEvidenceTargets,
            FixRecommendations = fixRecommendations
        };
        // The report line is built last, from the finished record, so it carries every field
        // above. RunKind is not set here, which is why the preview path stamps it afterwards.
        return result with { ReportLine = BuildReportLine(result) };
    }

    /// <summary>
    /// Sets the run kind and rewrites the report line, which carries it.
    /// </summary>
    private static LocalUiDogfoodPromptRunItemResult StampPromptRunKind(LocalUiDogfoodPromptRunItemResult result, string runKind)
    {
        var stamped = result with { RunKind = runKind };
        // The second step is needed because BuildReportLine reads RunKind from its argument;
        // building the line from result would serialize the old kind.
        return stamped with { ReportLine = BuildReportLine(stamped) };
    }

    /// <summary>
    /// One report line is one compact JSON object: the structured answer plus the binding fields
    /// (link, position, route), the run kind and the infrastructure-failure flag.
    /// ParseReturnedPromptReport reads the same shape back.
    /// </summary>
    private static string BuildReportLine(LocalUiDogfoodPromptRunItemResult result) =>
        JsonSerializer.Serialize(new
        {
            promptId = result.PromptId,
            promptRunLink = result.PromptRunLink,
            queuePosition = result.QueuePosition,
            routeKey = result.RouteKey,
            runKind = result.RunKind,
            infrastructureFailure = result.InfrastructureFailure,
            functionalityPass = result.FunctionalityPass,
            functionalityIssues = result.FunctionalityIssues,
            clarityPass = result.ClarityPass,
            clarityIssues = result.ClarityIssues,
            easyToFindPass = result.EasyToFindPass,
            easyToFindIssues = result.EasyToFindIssues,
            easyToUnderstandPass = result.EasyToUnderstandPass,
            easyToUnderstandIssues = result.EasyToUnderstandIssues,
            easyToDoPass = result.EasyToDoPass,
            easyToDoIssues = result.EasyToDoIssues,
            observedUiSignals = result.ObservedUiSignals,
            missingUiSignals = result.MissingUiSignals,
            observedUiEvidenceTargets = result.ObservedUiEvidenceTargets,
            missingUiEvidenceTargets = result.MissingUiEvidenceTargets,
            fixRecommendations = result.FixRecommendations,
            nextPromptId = result.NextPromptId
        });

    /// <summary>
    /// Only the five lanes count; an infrastructure failure with all lanes passing has no failed
    /// lane.
    /// </summary>
    private static bool HasFailedLane(LocalUiDogfoodPromptRunItemResult result) =>
        !result.FunctionalityPass ||
        !result.ClarityPass ||
        !result.EasyToFindPass ||
        !result.EasyToUnderstandPass ||
        !result.EasyToDoPass;

    /// <summary>
    /// Only a live local-model run proves the full model; imports prove it through their lines.
    /// </summary>
    private static bool RunKindProvesFullLocalModel(string? runKind) =>
        string.Equals(runKind, "model-run", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Lane names and order must match BuildFixRecommendations, since fix IDs and recommendations
    /// use the same lane strings. The fields are read lazily, when the sequence is enumerated.
    /// </summary>
    private static IEnumerable<(string Lane, bool Passed, string Issues)> EnumerateLanes(LocalUiDogfoodPromptRunItemResult result)
    {
        yield return ("functionality", result.FunctionalityPass, result.FunctionalityIssues);
        yield return ("clarity", result.ClarityPass, result.ClarityIssues);
        yield return ("easy-to-find", result.EasyToFindPass, result.EasyToFindIssues);
        yield return ("easy-to-understand", result.EasyToUnderstandPass, result.EasyToUnderstandIssues);
        yield return ("easy-to-do", result.EasyToDoPass, result.EasyToDoIssues);
    }

    /// <summary>
    /// One fix item per failed lane of each model-scored result, in queue order; infrastructure
    /// failures stay out, so the count equals CountFailedResultLanes.
    /// </summary>
    private static IReadOnlyList<LocalUiDogfoodFixQueueItem> BuildFixQueue(
        IReadOnlyList<LocalUiDogfoodPromptRunItemResult> results,
        string reportFileName)
    {
        // OrderBy is stable, so results at the same position keep input order, and each result's
        // items follow lane order. Every item of one result shares the same joined recommendation
        // text.
        return results
            .Where(result => !result.InfrastructureFailure)
            .OrderBy(result => result.QueuePosition)
            .SelectMany(result => EnumerateLanes(result)
                .Where(lane => !lane.Passed)
                .Select(lane => new LocalUiDogfoodFixQueueItem
                {
                    FixId = "fix-" + result.PromptId + "-" + lane.Lane,
                    PromptId = result.PromptId,
                    PromptRunLink = result.PromptRunLink,
                    QueuePosition = result.QueuePosition,
                    RouteKey = result.RouteKey,
                    RouteDisplayName = result.RouteDisplayName,
                    ResultLane = lane.Lane,
                    Issue = lane.Issues,
                    Recommendation = FormatReportList(result.FixRecommendations),
                    ObservedUiSignals = result.ObservedUiSignals,
                    MissingUiSignals = result.MissingUiSignals,
                    ObservedUiEvidenceTargets = result.ObservedUiEvidenceTargets,
                    MissingUiEvidenceTargets = result.MissingUiEvidenceTargets,
                    Severity = lane.Lane == "functionality" ? "High" : "Medium",
                    ReportFileName = reportFileName
                }))
            .ToList();
    }

    /// <summary>
    /// An empty list prints "none", the same word a passing lane reports.
    /// </summary>
    private static string FormatReportList(IReadOnlyList<string> items) =>
        items.Count == 0 ? "none" : string.Join("; ", items);

    /// <summary>
    /// Every property must be one of StructuredResponsePropertyNames and every one of them must be
    /// present.
    /// </summary>
    private static void ValidateStructuredResponsePropertySet(JsonElement root)
    {
        var names = new HashSet<string>(StringComparer.Ordinal);
        foreach (var property in root.EnumerateObject())
        {
            if (!StructuredResponsePropertyNames.Contains(property.Name))
            {
                throw new FormatException($"Structured UI dogfood response has unknown property '{property.Name}'.");
            }

            names.Add(property.Name);
        }

        // Every missing name is reported at once, in StructuredResponsePropertyNames order.
        var missing = StructuredResponsePropertyNames.Where(name => !names.Contains(name)).ToList();
        if (missing.Count > 0)
        {
            throw new FormatException("Structured UI dogfood response is missing " + string.Join(", ", missing) + ".");
        }
    }

    /// <summary>
    /// A JSON null has kind Null, not String, so it is rejected here and GetString cannot return
    /// null.
    /// </summary>
    private static string ReadRequiredString(JsonElement root, string propertyName) =>
        root.TryGetProperty(propertyName, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()!
            : throw new FormatException($"UI dogfood response property '{propertyName}' must be a string.");

    private static bool ReadRequiredBool(JsonElement root, string propertyName) =>
        root.TryGetProperty(propertyName, out var value) && value.ValueKind is JsonValueKind.True or JsonValueKind.False
            ? value.GetBoolean()
            : throw new FormatException($"UI dogfood response property '{propertyName}' must be true or false.");

    /// <summary>
    /// An empty array is accepted. Any null or non-string element rejects the whole property.
    /// </summary>
    private static IReadOnlyList<string> ReadRequiredStringArray(JsonElement root, string propertyName)
    {
        if (!root.TryGetProperty(propertyName, out var value) ||
            value.ValueKind != JsonValueKind.Array ||
            value.EnumerateArray().Any(item => item.ValueKind != JsonValueKind.String))
        {
            throw new FormatException($"UI dogfood response property '{propertyName}' must be an array of strings.");
        }

        return value.EnumerateArray().Select(item => item.GetString()!).ToList();
    }

    private static string? ReadString(JsonElement root, string propertyName) =>
        root.TryGetProperty(propertyName, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

    /// <summary>
    /// A fractional number or one beyond Int32 range gives null, so the queued position is used
    /// instead.
    /// </summary>
    private static int? ReadInt(JsonElement root, string propertyName) =>
        root.TryGetProperty(propertyName, out var value) && value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out var number) ? number : null;

    /// <summary>
    /// Anything other than a JSON boolean, including the string "true", gives null; the parser then
    /// treats it as false.
    /// </summary>
    private static bool? ReadBool(JsonElement root, string propertyName) =>
        root.TryGetProperty(propertyName, out var value) && value.ValueKind is JsonValueKind.True or JsonValueKind.False ? value.GetBoolean() : null;

    /// <summary>
    /// Reads a returned report, one JSON object a line (blank lines skipped), as the queue's
    /// prompts. A line that is not JSON, names an unknown prompt, lacks a lane or evidence field,
    /// leaves an expected item unclassified, or fails a lane without actionable text rejects the
    /// whole report. Binding fields and the run kind are kept as returned, so the intake checks
    /// can judge them; an absent link, position or route falls back to the queued prompt's.
    /// </summary>
    private static IReadOnlyList<LocalUiDogfoodPromptRunItemResult> ParseReturnedPromptReport(
        string reportContent,
        IReadOnlyDictionary<string, LocalUiDogfoodPromptQueueItem> promptsById)
    {
        // The first bad line throws and no partial results are returned. Two lines for the same
        // prompt are both kept. Extra properties such as promptRunLink are not rejected here.
        var results = new List<LocalUiDogfoodPromptRunItemResult>();
        var lineNumber = 0;
        // Splitting on '\n' and trimming also strips the '\r' of Windows line ends. Blank lines
        // still advance lineNumber, so reported numbers match the file's own 1-based lines.
        foreach (var rawLine in reportContent.Split('\n'))
        {
            lineNumber++;
            var line = rawLine.Trim();
            if (line.Length == 0)
            {
                continue;
            }

            JsonDocument document;
            try
            {
                document = JsonDocument.Parse(line);
            }
            catch (JsonException exception)
            {
                throw new FormatException($"Returned UI dogfood prompt report line {lineNumber.ToString(CultureInfo.InvariantCulture)} is not JSON.", exception);
            }

            using (document)
            {
                var root = document.RootElement;
                if (root.ValueKind != JsonValueKind.Object)
                {
                    throw new FormatException($"Returned UI dogfood prompt report line {lineNumber.ToString(CultureInfo.InvariantCulture)} is not a JSON object.");
                }

                var promptId = ReadRequiredString(root, "promptId");
                if (!promptsById.TryGetValue(promptId, out var prompt))
                {
                    // An unknown prompt raises InvalidOperationException, not FormatException, so
                    // callers that catch only format errors will not catch it.
                    throw new InvalidOperationException($"Returned UI dogfood prompt report line {lineNumber.ToString(CultureInfo.InvariantCulture)} names unknown prompt '{promptId}'.");
                }

                var functionalityPass = ReadRequiredBool(root, "functionalityPass");
                var functionalityIssues = ReadRequiredString(root, "functionalityIssues");
                var clarityPass = ReadRequiredBool(root, "clarityPass");
                var clarityIssues = ReadRequiredString(root, "clarityIssues");
                var easyToFindPass = ReadRequiredBool(root, "easyToFindPass");
                var easyToFindIssues = ReadRequiredString(root, "easyToFindIssues");
                var easyToUnderstandPass = ReadRequiredBool(root, "easyToUnderstandPass");
                var easyToUnderstandIssues = ReadRequiredString(root, "easyToUnderstandIssues");
                var easyToDoPass = ReadRequiredBool(root, "easyToDoPass");
                var easyToDoIssues = ReadRequiredString(root, "easyToDoIssues");
                // Lanes are checked before the evidence lists, so a line that breaks both rules
                // reports the lane error.
                if (!AllFailedLanesHaveActionableIssues(functionalityPass, functionalityIssues, clarityPass, clarityIssues, easyToFindPass, easyToFindIssues, easyToUnderstandPass, easyToUnderstandIssues, easyToDoPass, easyToDoIssues))
                {
                    throw new FormatException($"Returned UI dogfood prompt report line {lineNumber.ToString(CultureInfo.InvariantCulture)} has a failed lane without actionable issue text.");
                }

                var observedUiSignals = ReadRequiredStringArray(root, "observedUiSignals");
                var missingUiSignals = ReadRequiredStringArray(root, "missingUiSignals");
                var observedUiEvidenceTargets = ReadRequiredStringArray(root, "observedUiEvidenceTargets");
                var missingUiEvidenceTargets = ReadRequiredStringArray(root, "missingUiEvidenceTargets");
                if (!ResultCoversExpectedItems(prompt.ExpectedUiSignals, observedUiSignals, missingUiSignals) ||
                    !ResultCoversExpectedItems(prompt.ExpectedUiEvidenceTargets, observedUiEvidenceTargets, missingUiEvidenceTargets))
                {
                    throw new FormatException($"Returned UI dogfood prompt report line {lineNumber.ToString(CultureInfo.InvariantCulture)} must list every expected UI signal and evidence target as observed or missing, not both.");
                }

                var result = CreatePromptRunResult(
                    prompt,
                    functionalityPass,
                    functionalityIssues,
                    clarityPass,
                    clarityIssues,
                    easyToFindPass,
                    easyToFindIssues,
                    easyToUnderstandPass,
                    easyToUnderstandIssues,
                    easyToDoPass,
                    easyToDoIssues,
                    observedUiSignals,
                    missingUiSignals,
                    observedUiEvidenceTargets,
                    missingUiEvidenceTargets,
                    ReadRequiredStringArray(root, "fixRecommendations"),
                    ReadRequiredString(root, "nextPromptId"),
                    ReadBool(root, "infrastructureFailure") ?? false);
                // Binding fields come from the line itself, falling back to the queued prompt only
                // when absent. RunKind stays empty when the line has none. ReportLine becomes the
                // trimmed returned text, not the rebuilt one, so the stored line is exactly what
                // came back.
                results.Add(result with
                {
                    PromptRunLink = ReadString(root, "promptRunLink") ?? prompt.PromptRunLink,
                    QueuePosition = ReadInt(root, "queuePosition") ?? prompt.QueuePosition,
                    RouteKey = ReadString(root, "routeKey") ?? prompt.RouteKey,
                    RunKind = ReadString(root, "runKind") ?? string.Empty,
                    ReportLine = line
                });
            }
        }

        return results;
    }

    /// <summary>
    /// A returned report is read only from inside the app's own data folder.
    /// </summary>
    private void EnsureAppLocalPath(string fullPath)
    {
        // The separator is appended so a sibling folder whose name only starts with the root's
        // name does not pass; with root "C:\Data\", the path "C:\DataX\r.txt" is refused. The
        // comparison ignores case. fullPath must already be a full path, because ".." segments are
        // not resolved here.
        var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(pathProvider.GetRootDirectory())) + Path.DirectorySeparatorChar;
        if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
        {
            throw new UnauthorizedAccessException("Returned UI dogfood prompt reports must be inside the app data folder " + root + ".");
        }
    }

    private string GetPromptRunCheckpointDirectory() =>
        Path.Combine(pathProvider.GetRootDirectory(), "UxDogfood", "PromptRunCheckpoints");

    /// <summary>
    /// There is one checkpoint file per run kind, and safeRunKind goes straight into the file name.
    /// </summary>
    private string GetPromptRunCheckpointPath(string safeRunKind) =>
        Path.Combine(GetPromptRunCheckpointDirectory(), "local-ui-dogfood-prompt-run-checkpoint-" + safeRunKind + ".json");

    /// <summary>
    /// Keeps the stored checkpoint's results only when it was written for the same prompt contract
    /// and app version, then lays this chunk's results over them by prompt ID. Results whose prompt
    /// and queue position are not in the current queue are dropped. Ordered by queue position.
    /// </summary>
    private async Task<IReadOnlyList<LocalUiDogfoodPromptRunItemResult>> BuildCumulativeCheckpointResultsAsync(
        LocalUiDogfoodPromptBundleSnapshot snapshot,
        IReadOnlyList<LocalUiDogfoodPromptRunItemResult> chunkResults,
        string safeRunKind,
        string checkpointPath,
        CancellationToken cancellationToken)
    {
        // ToDictionary throws if the queue holds the same prompt ID twice.
        var queuePositions = snapshot.PromptQueue.ToDictionary(prompt => prompt.PromptId, prompt => prompt.QueuePosition, StringComparer.Ordinal);
        var merged = new Dictionary<string, LocalUiDogfoodPromptRunItemResult>(StringComparer.Ordinal);
        if (fileSystem.FileExists(checkpointPath))
        {
            var stored = JsonSerializer.Deserialize<LocalUiDogfoodPromptRunCheckpoint>(
                await fileSystem.ReadAllTextAsync(checkpointPath, cancellationToken).ConfigureAwait(false),
                JsonOptions);
            // On any mismatch of run kind, contract hash or app version, the stored results are
            // ignored and the merge starts from this chunk alone.
            if (stored is not null &&
                string.Equals(stored.RunKind, safeRunKind, StringComparison.Ordinal) &&
                string.Equals(stored.PromptContractSha256, ResolvePromptContractSha256(snapshot), StringComparison.Ordinal) &&
                string.Equals(stored.AppVersion, appVersion, StringComparison.Ordinal))
            {
                foreach (var result in stored.PromptResults)
                {
                    merged[result.PromptId] = result;
                }
            }
        }

        foreach (var result in chunkResults)
        {
            // Chunk results are applied after the stored ones, so a rerun of a prompt replaces its
            // stored result.
            merged[result.PromptId] = result;
        }

        // A result is kept only if its prompt ID is still queued at the same position; a prompt
        // that moved keeps none of its earlier results.
        return merged.Values
            .Where(result => queuePositions.TryGetValue(result.PromptId, out var position) && position == result.QueuePosition)
            .OrderBy(result => result.QueuePosition)
            .ToList();
    }

    /// <summary>
    /// The first position in 1..promptCount that no result holds, or 0 when none is missing.
    /// </summary>
    private static int FindFirstMissingQueuePosition(IReadOnlyList<LocalUiDogfoodPromptRunItemResult> results, int promptCount)
    {
        // Positions outside 1..promptCount are ignored. E.g. positions 1, 2 and 4 with promptCount
        // 5 give 3; promptCount 0 gives 0.
        var positions = results.Select(result => result.QueuePosition).ToHashSet();
        for (var position = 1; position <= promptCount; position++)
        {
            if (!positions.Contains(position))
            {
                return position;
            }
        }

        return 0;
    }

    /// <summary>
    /// Collapses every run of whitespace to one space and trims; null gives an empty string.
    /// </summary>
    private static string NormalizeOwnerFeedback(string? ownerFeedback) =>
        string.Join(' ', (ownerFeedback ?? string.Empty).Split(default(char[]), StringSplitOptions.RemoveEmptyEntries));

    /// <summary>
    /// Feedback that names a returned report ("report-….txt") keeps appending to it; otherwise the
    /// day's shared report name is used.
    /// </summary>
    private static string ResolveOwnerFeedbackReportFileName(string ownerFeedback, DateTimeOffset generatedUtc)
    {
        // The first match wins. The prefix is case-sensitive and the middle may be empty, so
        // "report-.txt" matches. E.g. "see report-run_2.txt" gives "report-run_2.txt".
        var named = Regex.Match(ownerFeedback, @"report-[A-Za-z0-9_.-]*\.txt", RegexOptions.CultureInvariant);
        return named.Success
            ? named.Value
            : "report-" + generatedUtc.UtcDateTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".txt";
    }

    private static string TruncateForPrompt(string value, int maximumLength) =>
        value.Length <= maximumLength ? value : value[..(maximumLength - 3)].TrimEnd() + "...";
}
