using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Redaction;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Builds chat-control action plans from named macro recipes: the request's parameter values fill
/// the recipe's {name} placeholders, and the plan that results goes through the same validation as
/// a pasted plan.
/// </summary>
public sealed class ChatControlMacroPlanBuilderService : IChatControlMacroPlanBuilderService
{
    /// <summary>
    /// Each parameter's maximum length comes from DorteRioDesktopActionPolicy, so an over-long
    /// value is refused here before the plan is validated. MacroName also prefixes every generated
    /// action id.
    /// </summary>
    private static readonly ChatControlMacroRecipe[] Recipes =
    [
        new()
        {
            MacroName = "observe-desktop",
            DisplayName = "Observe the desktop",
            Description = "Read the active window title and count the visible windows.",
            ActionTemplates =
            [
                new() { ActionType = "read_active_window_title", ReasonTemplate = "Confirm which app is active.", RequiresOperatorApproval = false },
                new() { ActionType = "list_windows", ReasonTemplate = "Count the visible windows.", RequiresOperatorApproval = false }
            ],
            BoundaryStatements = ["Observation keeps a title and a count only; no screenshot or process path is stored."]
        },
        new()
        {
            MacroName = "focus-and-type",
            DisplayName = "Focus a window and type",
            Description = "Bring a window to the front and type text into it.",
            Parameters =
            [
                new() { Name = "windowTitle", Description = "Part of the target window's title.", MaximumLength = DorteRioDesktopActionPolicy.MaximumWindowTargetLength },
                new() { Name = "text", Description = "Plain text to type.", MaximumLength = DorteRioDesktopActionPolicy.MaximumTextLength }
            ],
            ActionTemplates =
            [
                new() { ActionType = "focus_window", TargetTemplate = "{windowTitle}", ReasonTemplate = "Bring {windowTitle} to the front before typing." },
                new() { ActionType = "type_text", TextTemplate = "{text}", ReasonTemplate = "Type the requested text into {windowTitle}." }
            ],
            BoundaryStatements = ["Typing never presses Enter; submitting stays with the operator."]
        },
        new()
        {
            MacroName = "open-web-page",
            DisplayName = "Open a web page",
            Description = "Open an http or https address in the default browser.",
            Parameters = [new() { Name = "url", Description = "The http or https address.", MaximumLength = DorteRioDesktopActionPolicy.MaximumUrlLength }],
            ActionTemplates = [new() { ActionType = "open_url", TargetTemplate = "{url}", ReasonTemplate = "Open {url} in the default browser." }],
            BoundaryStatements = ["Only http and https addresses open; the browser's own prompts stay in force."]
        }
    ];

    private readonly IChatControlPlanService planService;

    public ChatControlMacroPlanBuilderService(IChatControlPlanService planService)
    {
        ArgumentNullException.ThrowIfNull(planService);
        this.planService = planService;
    }

    /// <summary>
    /// The spread copies the array, so callers cannot reorder the static list; the recipe objects
    /// inside are still shared.
    /// </summary>
    public ChatControlMacroLibrary GetMacroLibrary(DateTimeOffset generatedUtc) => new()
    {
        GeneratedUtc = generatedUtc,
        Recipes = [.. Recipes],
        NonClaims =
        [
            "A macro plan is not Microsoft Store approval.",
            "A macro plan is not runtime safety certification and does not run by itself."
        ]
    };

    public ChatControlMacroPlanBuildResult BuildPlan(ChatControlMacroPlanRequest request, DateTimeOffset generatedUtc)
    {
        ArgumentNullException.ThrowIfNull(request);
        // A null or blank macro name becomes empty and fails the lookup, giving a refusal rather
        // than an exception. Names match ignoring case.
        var macroName = request.MacroName?.Trim() ?? string.Empty;
        var recipe = Recipes.FirstOrDefault(candidate => string.Equals(candidate.MacroName, macroName, StringComparison.OrdinalIgnoreCase));
        if (recipe is null)
        {
            return Refused(macroName, generatedUtc, $"Macro '{macroName}' is not in the local macro library.");
        }

        var errors = new List<string>();
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var parameter in recipe.Parameters)
        {
            // A blank given value counts as absent, so the default applies. The length check below
            // applies to a default value as well.
            var value = request.Parameters.TryGetValue(parameter.Name, out var given) && !string.IsNullOrWhiteSpace(given)
                ? given
                : parameter.DefaultValue;
            // A missing optional parameter is left out of the values, so any placeholder for it
            // stays as literal "{name}" text in the plan.
            if (string.IsNullOrWhiteSpace(value))
            {
                if (parameter.Required)
                {
                    errors.Add($"Parameter '{parameter.Name}' is required.");
                }

                continue;
            }

            if (value.Length > parameter.MaximumLength)
            {
                errors.Add($"Parameter '{parameter.Name}' is longer than {parameter.MaximumLength} characters.");
            }

            values[parameter.Name] = value;
        }

        // All parameter errors are gathered before refusing, so the caller sees every problem at
        // once.
        if (errors.Count > 0)
        {
            return Refused(recipe.MacroName, generatedUtc, [.. errors]);
        }

        // Ids use the recipe's own name, not the request's casing, e.g. "focus-and-type-001" and
        // "focus-and-type-002". An action counts as approved when the request was approved or its
        // template needs no approval. A null reason template becomes empty, which plan validation
        // reports as a missing reason.
        var plan = new ChatControlActionPlan
        {
            WorkspaceLabel = request.WorkspaceLabel,
            ApprovalMode = request.ApprovalMode,
            ApprovedByOperator = request.ApprovedByOperator,
            CreatedUtc = generatedUtc,
            Actions = recipe.ActionTemplates
                .Select((template, index) => new ChatControlAction
                {
                    ActionId = $"{recipe.MacroName}-{index + 1:000}",
                    ActionType = template.ActionType,
                    Target = Fill(template.TargetTemplate, values),
                    Text = Fill(template.TextTemplate, values),
                    Hotkey = template.Hotkey,
                    Seconds = template.Seconds,
                    Reason = Fill(template.ReasonTemplate, values) ?? string.Empty,
                    ApprovedByOperator = request.ApprovedByOperator || !template.RequiresOperatorApproval
                })
                .ToArray(),
            NonClaims = GetMacroLibrary(generatedUtc).NonClaims
        };
        // The plan is serialized and then validated as text, so it passes through exactly the same
        // path as a pasted plan. The hash covers this serialized string, so changing the
        // serializer context changes the hash.
        var planJson = JsonSerializer.Serialize(plan, GaldeVoJsonContext.Default.ChatControlActionPlan);
        var validation = planService.ValidatePlan(planJson, generatedUtc);
        // The JSON and its hash are returned even when validation fails.
        return new ChatControlMacroPlanBuildResult
        {
            Valid = validation.Valid,
            Errors = validation.Errors,
            Warnings = validation.Warnings,
            MacroName = recipe.MacroName,
            PlanJson = planJson,
            GeneratedUtc = generatedUtc,
            PlanSha256 = LocalModelProviderPromptEvidence.ComputeSha256(planJson)
        };
    }

    public ChatControlMacroPlanBuildResult BuildPlanFromJson(string requestJson, DateTimeOffset generatedUtc)
    {
        // Unparseable or missing JSON gives a refusal with an empty macro name, not an exception.
        var request = LocalActionQueueService.TryParsePastedJson<ChatControlMacroPlanRequest>(requestJson);
        return request is null
            ? Refused(string.Empty, generatedUtc, "Macro request JSON is missing or is not a macro plan request.")
            : BuildPlan(request, generatedUtc);
    }

    /// <summary>
    /// Replaces each {name} with its value; a placeholder without a value stays as written.
    /// </summary>
    private static string? Fill(string? template, IReadOnlyDictionary<string, string> values) =>
        template is null
            ? null
            : SecretRedactor.TemplatePlaceholderRegex().Replace(
                template,
                match => values.TryGetValue(match.Groups[1].Value, out var value) ? value : match.Value);

    /// <summary>
    /// Refusals carry no plan JSON and no hash.
    /// </summary>
    private static ChatControlMacroPlanBuildResult Refused(string macroName, DateTimeOffset generatedUtc, params string[] errors) => new()
    {
        Valid = false,
        Errors = errors,
        MacroName = macroName,
        GeneratedUtc = generatedUtc
    };
}
