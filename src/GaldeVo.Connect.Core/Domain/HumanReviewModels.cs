/*
 * Immutable records describe a human pre-flight review guide and an entry in a human review queue.
 * The guide nests a release summary and lists of checks, dry-run return reasons, runner endpoints,
 * redaction rules and non-claims. Each list starts as an empty array, so a guide built without
 * initializers has no null collections. Display attributes give each property a readable label. A
 * queue item is built from a talk-back request by copying its fields one to one.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

public sealed record HumanPreFlightReviewCheck
{
    [Display(Name = "Check Key")]
    public string CheckKey { get; init; } = string.Empty;

    [Display(Name = "Plain Language Check")]
    public string PlainLanguageCheck { get; init; } = string.Empty;

    [Display(Name = "Recommended Status")]
    public string RecommendedStatus { get; init; } = "return-to-dry-run";

    [Display(Name = "Required Before Local Action")]
    public bool RequiredBeforeLocalAction { get; init; } = true;
}

public sealed record HumanPreFlightDryRunReturnReason
{
    [Display(Name = "Reason Key")]
    public string ReasonKey { get; init; } = string.Empty;

    [Display(Name = "Human Explanation")]
    public string HumanExplanation { get; init; } = string.Empty;

    [Display(Name = "Risk Label")]
    public string RiskLabel { get; init; } = "yellow-return-to-dry-run";
}

public sealed record HumanPreFlightReviewRunnerEndpoint
{
    [Display(Name = "Method")]
    public string Method { get; init; } = string.Empty;

    [Display(Name = "Route")]
    public string Route { get; init; } = string.Empty;

    [Display(Name = "Purpose")]
    public string Purpose { get; init; } = string.Empty;

    /// <summary>
    /// By default, endpoints require a session token and do not dispatch desktop commands. A looser
    /// endpoint must set both values explicitly.
    /// </summary>
    [Display(Name = "Requires Session Token")]
    public bool RequiresSessionToken { get; init; } = true;

    [Display(Name = "Dispatches Desktop Commands")]
    public bool DispatchesDesktopCommands { get; init; } = false;
}

public sealed record HumanPreFlightReviewGuide
{
    [Display(Name = "Release Summary")]
    public HumanPreFlightReviewReleaseSummary ReleaseSummary { get; init; } = new();

    [Display(Name = "Plain Language Purpose")]
    public string PlainLanguagePurpose { get; init; } = string.Empty;

    [Display(Name = "Pre Flight Checks")]
    public IReadOnlyList<HumanPreFlightReviewCheck> PreFlightChecks { get; init; } = Array.Empty<HumanPreFlightReviewCheck>();

    [Display(Name = "Dry Run Return Reasons")]
    public IReadOnlyList<HumanPreFlightDryRunReturnReason> DryRunReturnReasons { get; init; } = Array.Empty<HumanPreFlightDryRunReturnReason>();

    [Display(Name = "Runner Endpoints")]
    public IReadOnlyList<HumanPreFlightReviewRunnerEndpoint> RunnerEndpoints { get; init; } = Array.Empty<HumanPreFlightReviewRunnerEndpoint>();

    [Display(Name = "Redaction Rules")]
    public IReadOnlyList<string> RedactionRules { get; init; } = Array.Empty<string>();

    [Display(Name = "Non Claims")]
    public IReadOnlyList<string> NonClaims { get; init; } = Array.Empty<string>();
}

public sealed record HumanReviewQueueItem
{
    [Display(Name = "Review Item")]
    public string ReviewItemId { get; init; } = string.Empty;

    [Display(Name = "Request Type")]
    public string RequestType { get; init; } = string.Empty;

    [Display(Name = "Triggering Context")]
    public string TriggeringContext { get; init; } = string.Empty;

    [Display(Name = "Blocked Operation")]
    public string BlockedOperation { get; init; } = string.Empty;

    [Display(Name = "No Op Justification")]
    public string NoOpJustification { get; init; } = string.Empty;

    [Display(Name = "Created Utc")]
    public DateTimeOffset CreatedUtc { get; init; }

    /// <summary>
    /// The talk-back request id becomes the review item id, so each queue item shares the
    /// identifier of its source request. A null request throws NullReferenceException on the first
    /// property read.
    /// </summary>
    public static HumanReviewQueueItem FromTalkBackRequest(TalkBackRequest request)
    {
        return new HumanReviewQueueItem
        {
            ReviewItemId = request.TalkBackRequestId,
            RequestType = request.RequestType,
            TriggeringContext = request.TriggeringContext,
            BlockedOperation = request.BlockedOperation,
            NoOpJustification = request.NoOpJustification,
            CreatedUtc = request.CreatedUtc
        };
    }
}
