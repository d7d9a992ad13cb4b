using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Human operator runbook binder item references.
/// </summary>
public sealed record HumanOperatorRunbookBinderItem
{
    /// <summary>
    /// Item key.
    /// </summary>
    [Display(Name = "Item Key")]
    public string ItemKey { get; init; } = string.Empty;

    /// <summary>
    /// Manual review task.
    /// </summary>
    [Display(Name = "Manual Review Task")]
    public string ManualReviewTask { get; init; } = string.Empty;

    /// <summary>
    /// Review owner note.
    /// </summary>
    [Display(Name = "Review Owner Note")]
    public string ReviewOwnerNote { get; init; } = string.Empty;

    /// <summary>
    /// Risk label.
    /// </summary>
    [Display(Name = "Risk Label")]
    public string RiskLabel { get; init; } = "yellow-review";
}

/// <summary>
/// Human operator runbook prerequisite references.
/// </summary>
public sealed record HumanOperatorRunbookPrerequisite
{
    /// <summary>
    /// Prerequisite key.
    /// </summary>
    [Display(Name = "Prerequisite Key")]
    public string PrerequisiteKey { get; init; } = string.Empty;

    /// <summary>
    /// Review question.
    /// </summary>
    [Display(Name = "Review Question")]
    public string ReviewQuestion { get; init; } = string.Empty;

    /// <summary>
    /// When true, this blocks runbook readiness.
    /// </summary>
    [Display(Name = "Blocks Runbook Readiness")]
    public bool BlocksRunbookReadiness { get; init; } = true;
}

/// <summary>
/// Human operator runbook runner endpoint references.
/// </summary>
public sealed record HumanOperatorRunbookRunnerEndpoint
{
    /// <summary>
    /// HTTP method.
    /// </summary>
    [Display(Name = "Method")]
    public string Method { get; init; } = string.Empty;

    /// <summary>
    /// Route.
    /// </summary>
    [Display(Name = "Route")]
    public string Route { get; init; } = string.Empty;

    /// <summary>
    /// Endpoint purpose.
    /// </summary>
    [Display(Name = "Purpose")]
    public string Purpose { get; init; } = string.Empty;

    /// <summary>
    /// When true, endpoint requires session token.
    /// </summary>
    [Display(Name = "Requires Session Token")]
    public bool RequiresSessionToken { get; init; } = true;

    /// <summary>
    /// When true, endpoint dispatches desktop commands.
    /// </summary>
    [Display(Name = "Dispatches Desktop Commands")]
    public bool DispatchesDesktopCommands { get; init; }
}

/// <summary>
/// Complete human operator runbook and binder guide.
/// </summary>
public sealed record HumanOperatorRunbookGuide
{
    /// <summary>
    /// Release summary for this runbook.
    /// </summary>
    [Display(Name = "Release Summary")]
    public HumanOperatorRunbookReleaseSummary ReleaseSummary { get; init; } = new();

    /// <summary>
    /// Plain-language purpose sentence.
    /// </summary>
    [Display(Name = "Plain Language Purpose")]
    public string PlainLanguagePurpose { get; init; } = string.Empty;

    /// <summary>
    /// Runbook sections.
    /// </summary>
    [Display(Name = "Runbook Sections")]
    public IReadOnlyList<HumanOperatorRunbookSection> RunbookSections { get; init; } = [];

    /// <summary>
    /// Manual approval binder items.
    /// </summary>
    [Display(Name = "Manual Approval Binder Items")]
    public IReadOnlyList<HumanOperatorRunbookBinderItem> ManualApprovalBinderItems { get; init; } = [];

    /// <summary>
    /// Evidence prerequisites.
    /// </summary>
    [Display(Name = "Evidence Prerequisites")]
    public IReadOnlyList<HumanOperatorRunbookPrerequisite> EvidencePrerequisites { get; init; } = [];

    /// <summary>
    /// Runner endpoints.
    /// </summary>
    [Display(Name = "Runner Endpoints")]
    public IReadOnlyList<HumanOperatorRunbookRunnerEndpoint> RunnerEndpoints { get; init; } = [];

    /// <summary>
    /// Redacted export metadata.
    /// </summary>
    [Display(Name = "Redacted Export Metadata")]
    public IReadOnlyList<string> RedactedExportMetadata { get; init; } = [];

    /// <summary>
    /// Non claims.
    /// </summary>
    [Display(Name = "Non Claims")]
    public IReadOnlyList<string> NonClaims { get; init; } = [];
}
