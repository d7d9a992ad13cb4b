/*
 * Immutable records that describe a review guide for human agent responses: a release summary,
 * review steps, recommendation labels, redaction rules, runner endpoints and plain non-claim
 * statements, all gathered under HumanAgentResponseInboxGuide. Each property carries a
 * DataAnnotations Display name, so any UI or tool that reads that metadata shows a readable label
 * instead of the property name. Properties are init-only with defaults, so an omitted text field
 * is an empty string and an omitted list is an empty array rather than null.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HumanAgentResponseInboxReleaseSummary
{
    [Display(Name = "Release Phase")]
    public string ReleasePhase { get; init; } = "Phase 2.40";

    [Display(Name = "Desktop Release Version")]
    public string DesktopReleaseVersion { get; init; } = "0.2.36.0";

    [Display(Name = "Website Release Version")]
    public string WebsiteReleaseVersion { get; init; } = "v1.5.59";

    [Display(Name = "Release Name")]
    public string ReleaseName { get; init; } =
        "Human Agent Response Inbox and Decision Review Console";

    /// <summary>
    /// GeneratedUtc has no initializer, so unless the creator sets it, it keeps
    /// default(DateTimeOffset), which is DateTimeOffset.MinValue.
    /// </summary>
    [Display(Name = "Generated Utc")]
    public DateTimeOffset GeneratedUtc { get; init; }
}

public sealed record HumanAgentResponseInboxReviewStep
{
    [Display(Name = "Step Key")]
    public string StepKey { get; init; } = string.Empty;

    [Display(Name = "Display Title")]
    public string DisplayTitle { get; init; } = string.Empty;

    [Display(Name = "Plain Language Explanation")]
    public string PlainLanguageExplanation { get; init; } = string.Empty;
}

public sealed record HumanAgentResponseInboxRecommendationLabel
{
    [Display(Name = "Label Key")]
    public string LabelKey { get; init; } = string.Empty;

    [Display(Name = "Risk Label")]
    public string RiskLabel { get; init; } = string.Empty;

    [Display(Name = "Explanation")]
    public string Explanation { get; init; } = string.Empty;
}

public sealed record HumanAgentResponseInboxRedactionRule
{
    [Display(Name = "Rule Key")]
    public string RuleKey { get; init; } = string.Empty;

    [Display(Name = "Refused Content")]
    public string RefusedContent { get; init; } = string.Empty;

    [Display(Name = "Handling Instruction")]
    public string HandlingInstruction { get; init; } = string.Empty;
}

public sealed record HumanAgentResponseInboxRunnerEndpoint
{
    [Display(Name = "Method")]
    public string Method { get; init; } = string.Empty;

    [Display(Name = "Route")]
    public string Route { get; init; } = string.Empty;

    [Display(Name = "Purpose")]
    public string Purpose { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to true, so an endpoint built without setting this flag is treated as needing a
    /// session token.
    /// </summary>
    [Display(Name = "Requires Session Token")]
    public bool RequiresSessionToken { get; init; } = true;

    /// <summary>
    /// Defaults to false, so an endpoint counts as dispatching desktop commands only when this is
    /// set explicitly.
    /// </summary>
    [Display(Name = "Dispatches Desktop Commands")]
    public bool DispatchesDesktopCommands { get; init; }
}

public sealed record HumanAgentResponseInboxGuide
{
    [Display(Name = "Release Summary")]
    public HumanAgentResponseInboxReleaseSummary ReleaseSummary { get; init; } = new();

    [Display(Name = "Plain Language Purpose")]
    public string PlainLanguagePurpose { get; init; } = string.Empty;

    [Display(Name = "Review Steps")]
    public IReadOnlyList<HumanAgentResponseInboxReviewStep> ReviewSteps { get; init; } =
        Array.Empty<HumanAgentResponseInboxReviewStep>();

    [Display(Name = "Recommendation Labels")]
    public IReadOnlyList<HumanAgentResponseInboxRecommendationLabel> RecommendationLabels { get; init; } =
        Array.Empty<HumanAgentResponseInboxRecommendationLabel>();

    [Display(Name = "Redaction Rules")]
    public IReadOnlyList<HumanAgentResponseInboxRedactionRule> RedactionRules { get; init; } =
        Array.Empty<HumanAgentResponseInboxRedactionRule>();

    [Display(Name = "Runner Endpoints")]
    public IReadOnlyList<HumanAgentResponseInboxRunnerEndpoint> RunnerEndpoints { get; init; } =
        Array.Empty<HumanAgentResponseInboxRunnerEndpoint>();

    [Display(Name = "Non Claims")]
    public IReadOnlyList<string> NonClaims { get; init; } = Array.Empty<string>();
}
