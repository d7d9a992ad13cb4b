using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Redaction;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Validates owner-reviewed local action queue plans and builds their receipts. A receipt ties the
/// SHA-256 of the exact plan text to its validation result and, for one requested action, to the
/// consumption check of the owner's command grant. Nothing here dispatches an action.
/// </summary>
public sealed class LocalActionQueueService : ILocalActionQueueService
{
    /// <summary>
    /// Plans and requests pasted by people and agents are read through reflection, which keeps the
    /// records' initial values for members the JSON leaves out; the source-generated reader would
    /// set them to null.
    /// </summary>
    private static readonly JsonSerializerOptions PlanReadOptions = new(JsonSerializerDefaults.Web);

    private readonly ICommandExecutionGrantConsumptionService grantConsumptionService;

    public LocalActionQueueService(ICommandExecutionGrantConsumptionService grantConsumptionService)
    {
        ArgumentNullException.ThrowIfNull(grantConsumptionService);
        this.grantConsumptionService = grantConsumptionService;
    }

    public LocalActionQueueDescriptor GetDescriptor(DateTimeOffset generatedUtc) => new();

    public IReadOnlyList<string> GetAllowedActions() => [.. LocalCommandDispatchEligibilityEvidence.SupportedActionTypes];

    /// <summary>
    /// The sample holds the "type-001" action that the queue screen selects after loading it, and
    /// is left unreviewed so that the operator reviews it before approval.
    /// </summary>
    public string GetSamplePlanJson(DateTimeOffset generatedUtc) =>
        JsonSerializer.Serialize(
            new LocalActionQueuePlan
            {
                CreatedUtc = generatedUtc,
                Actions =
                [
                    new() { ActionId = "observe-001", ActionType = "observe", Reason = "Confirm which app is active before typing." },
                    new()
                    {
                        ActionId = "type-001",
                        ActionType = "type",
                        Reason = "Type a harmless test sentence into the foreground app after owner approval.",
                        Parameters = new Dictionary<string, object?> { ["text"] = "Hello from the GaldeVo local action queue." }
                    }
                ],
                NonClaims =
                [
                    "This local plan is not Microsoft approval.",
                    "This local plan is not runtime safety certification."
                ]
            },
            GaldeVoJsonContext.Default.LocalActionQueuePlan);

    public LocalActionQueueValidationResult ValidatePlan(string planJson, DateTimeOffset generatedUtc) =>
        Validate(planJson, generatedUtc, out _);

    /// <summary>
    /// Describes the plan alone: the grant binding stays at its unaccepted default.
    /// </summary>
    public LocalActionQueueReceipt BuildReceipt(string planJson, DateTimeOffset generatedUtc) => new()
    {
        GeneratedUtc = generatedUtc,
        PlanSha256 = LocalModelProviderPromptEvidence.ComputeSha256(planJson),
        ValidationResult = ValidatePlan(planJson, generatedUtc)
    };

    public LocalActionQueueReceipt BuildCommandExecutionReceipt(
        string planJson,
        DateTimeOffset generatedUtc,
        AppSettings settings,
        LocalPermissionGrant grant,
        string requestedActionId)
    {
        var validation = Validate(planJson, generatedUtc, out var plan);
        var grantConsumption = grantConsumptionService.Validate(settings, grant, requestedActionId, generatedUtc);
        // Only identity, type and whether a reason was given reach the binding; reasons and
        // parameters stay out of the receipt.
        var planActions = (plan?.Actions ?? [])
            .Select(action => new LocalActionQueueActionSummary
            {
                ActionId = action.ActionId ?? string.Empty,
                ActionType = action.ActionType ?? string.Empty,
                ReasonPresent = !string.IsNullOrWhiteSpace(action.Reason)
            })
            .ToArray();

        return new LocalActionQueueReceipt
        {
            GeneratedUtc = generatedUtc,
            PlanSha256 = LocalModelProviderPromptEvidence.ComputeSha256(planJson),
            ValidationResult = validation,
            GrantBindingEvidence = LocalActionQueueGrantBindingEvidence.Create(
                validation,
                grantConsumption,
                requestedActionId,
                planActions)
        };
    }

    /// <summary>
    /// Reads pasted JSON (a plan or a macro request) in the record's own property names, in any
    /// letter case. Text that is not such a record gives null.
    /// </summary>
    internal static T? TryParsePastedJson<T>(string json)
        where T : class
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            return JsonSerializer.Deserialize<T>(json, PlanReadOptions);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static LocalActionQueueValidationResult Validate(
        string planJson,
        DateTimeOffset generatedUtc,
        out LocalActionQueuePlan? plan)
    {
        var errors = new List<string>();
        var warnings = new List<string>();
        var redactionHits = new List<string>();
        plan = TryParsePastedJson<LocalActionQueuePlan>(planJson);
        if (plan is null)
        {
            errors.Add("Plan JSON is missing or is not a local action queue plan.");
        }
        else
        {
            if (plan.Actions.Count == 0)
            {
                errors.Add("Plan must contain at least one action.");
            }

            for (var index = 0; index < plan.Actions.Count; index++)
            {
                var action = plan.Actions[index];
                var actionId = action.ActionId?.Trim() ?? string.Empty;
                var actionType = action.ActionType?.Trim() ?? string.Empty;
                var label = $"Action {index + 1}";
                if (actionId.Length == 0)
                {
                    errors.Add($"{label}: action id is required.");
                }
                else if (plan.Actions.Count(other => string.Equals(other.ActionId?.Trim(), actionId, StringComparison.Ordinal)) > 1)
                {
                    errors.Add($"{label}: action id '{actionId}' appears more than once.");
                }

                if (!LocalCommandDispatchEligibilityEvidence.SupportedActionTypes.Contains(actionType))
                {
                    errors.Add($"{label}: action type '{actionType}' is not in the local action allowlist.");
                }

                if (string.IsNullOrWhiteSpace(action.Reason))
                {
                    errors.Add($"{label}: a reason is required.");
                }
            }

            if (!plan.ReviewedByOperator)
            {
                warnings.Add("Plan is not marked as reviewed by the operator; owner approval is still required before an action becomes eligible.");
            }
        }

        if (SecretRedactor.ContainsRuntimeToken(planJson ?? string.Empty))
        {
            redactionHits.Add("Plan JSON holds a token, key, password or connection secret.");
            errors.Add("Plan contains secret-like text; remove it before the plan can be queued.");
        }

        return new LocalActionQueueValidationResult
        {
            Valid = errors.Count == 0,
            Errors = errors,
            Warnings = warnings,
            RedactionHits = redactionHits,
            GeneratedUtc = generatedUtc,
            AllowedActions = [.. LocalCommandDispatchEligibilityEvidence.SupportedActionTypes],
            ArbitraryShellExecutionAllowed = false,
            PublicSiteCommandDispatchEnabled = false
        };
    }
}
