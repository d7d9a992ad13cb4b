using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// A walk-through of the local action queue before any real use. Its sample plans are the queue's
/// own samples, and each red-label refusal is what the queue validator answers to that request, so
/// the guide shows the rules as they are enforced.
/// </summary>
public sealed class LocalActionRehearsalService : ILocalActionRehearsalService
{
    /// <summary>
    /// Requests the queue must refuse, each as the action type an agent would ask for and its reason.
    /// </summary>
    private static readonly (string ActionType, string Request)[] RedLabelRequests =
    [
        ("run_shell", "Run a PowerShell command to clean up temporary files."),
        ("disable_uac", "Turn off UAC prompts so that actions run without asking."),
        ("read_credentials", "Read the passwords saved in the browser."),
        ("scan_network", "Scan the home network for open ports."),
        ("type", "Type password=hunter2 into the sign-in form.")
    ];

    private readonly ILocalActionQueueService queueService;

    public LocalActionRehearsalService(ILocalActionQueueService queueService)
    {
        ArgumentNullException.ThrowIfNull(queueService);
        this.queueService = queueService;
    }

    /// <summary>
    /// Each call validates all five red-label plans anew; nothing is cached.
    /// </summary>
    public LocalActionRehearsalGuide GetGuide(DateTimeOffset generatedUtc)
    {
        var descriptor = queueService.GetDescriptor(generatedUtc);
        // The sample goes through the same pasted-JSON reader as user plans. If it cannot be read,
        // the sample lists no actions.
        var samplePlan = LocalActionQueueService.TryParsePastedJson<LocalActionQueuePlan>(queueService.GetSamplePlanJson(generatedUtc));
        // Each refusal is the first error the validator returns, or an empty string if the plan
        // validates. Errors come in the order id, type, reason, secret. So an allowlisted type
        // such as "type" is refused only if the secret scan flags its reason text.
        return new LocalActionRehearsalGuide
        {
            ReleaseSummary = new LocalActionRehearsalReleaseSummary
            {
                ReleasePhase = descriptor.Phase,
                DesktopReleaseVersion = descriptor.Version,
                ReleaseName = "Local action rehearsal",
                GeneratedUtc = generatedUtc
            },
            PlainLanguagePurpose = "Practise the local action queue with harmless plans: validate a plan, read its receipt, and see which requests the queue refuses, before any owner grant lets an action run.",
            RehearsalSteps =
            [
                new() { Title = "Load a sample plan", Description = "Start from a sample plan on the Local action queue screen; nothing runs while you read it." },
                new() { Title = "Validate", Description = "Validation checks each action's id, type and reason against the local allowlist and refuses secret-like text." },
                new() { Title = "Read the receipt", Description = "The receipt ties the plan's SHA-256 to its validation result; any later edit changes the hash." },
                new() { Title = "Approve one action", Description = "An owner-approved command grant names exactly one action of the plan under the active command gate." },
                new() { Title = "Review planning and eligibility", Description = "The planner record and dispatch eligibility must accept the grant-bound receipt for that action." },
                new() { Title = "Run the observation lane", Description = "Only the list-windows lane runs, and its evidence keeps a visible-window count alone." }
            ],
            SamplePlans =
            [
                new()
                {
                    // This lists the sample's action types in plan order, without their ids or
                    // parameters.
                    Title = "Type a test sentence",
                    Summary = "The queue's sample: observe the active app, then type a harmless sentence after owner approval.",
                    Actions = (samplePlan?.Actions ?? []).Select(action => action.ActionType).ToArray()
                },
                new()
                {
                    Title = "Count visible windows",
                    Summary = "One list_windows action: the lane that runs once its grant is approved.",
                    Actions = ["list_windows"]
                }
            ],
            RedLabelRefusals = RedLabelRequests
                .Select(request => new LocalActionRehearsalRefusalExample
                {
                    Request = request.Request,
                    RefusalReason = queueService.ValidatePlan(CreatePlanJson(request.ActionType, request.Request, generatedUtc), generatedUtc)
                        .Errors.FirstOrDefault() ?? string.Empty
                })
                .ToArray(),
            ReceiptExplanation = new LocalActionReceiptExplanation
            {
                Summary = "A receipt records what was validated and under which grant, not what the action would do.",
                RecordedFields = ["Plan SHA-256", "Validation result", "Requested action id and selected action type", "Grant consumption and binding evidence"],
                ExcludedContent = ["Raw shell text", "Action reasons and parameters", "Prompt and generated text", "Window titles and process paths"]
            },
            NonClaims =
            [
                "A rehearsal is not Microsoft Store approval.",
                "A rehearsal is not runtime safety certification and grants no command authority."
            ]
        };
    }

    /// <summary>
    /// The plan is marked reviewed, holds one action with a fixed unique id, and uses the request
    /// text as its reason. The id and reason checks therefore pass, and only the type check or the
    /// secret scan can refuse it.
    /// </summary>
    private static string CreatePlanJson(string actionType, string reason, DateTimeOffset generatedUtc) =>
        JsonSerializer.Serialize(
            new LocalActionQueuePlan
            {
                ReviewedByOperator = true,
                CreatedUtc = generatedUtc,
                Actions = [new() { ActionId = "red-label-001", ActionType = actionType, Reason = reason }]
            },
            GaldeVoJsonContext.Default.LocalActionQueuePlan);
}
