/*
 * Defines immutable records that carry trusted auto-approval data: category rows, app rows,
 * installed-app candidates, installed-app rows and a single decision, with every property labelled
 * by a Display name for the UI. Only the installed-app candidate holds logic. Its factory trims
 * the inputs and passes the app identifier through LocalTrustedAutoApprovalPolicy.NormalizeAppId,
 * so that AppId and ProcessName come from one value and the display name gets a fallback. Every
 * string property has a non-null default, so an initializer that sets nothing still yields empty
 * strings or fixed text rather than nulls.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace GaldeVo.Connect.Core.Domain;

[SuppressMessage(
    "Maintainability",
    "CA1515:Consider making public types internal",
    Justification = "LocalTrustedAutoApproval* records are public data contracts returned from public service APIs; Blazor components consume these immutable records directly.")]
public sealed record LocalTrustedAutoApprovalCategoryRow
{
    /// <summary>
    /// Defaults to a new instance so a row built without a category never carries a null Category.
    /// </summary>
    [Display(Name = "Category")]
    public LocalTrustedAutoApprovalCategory Category { get; init; } = new();

    [Display(Name = "Auto Approved")]
    public bool IsAutoApproved { get; init; }

    /// <summary>
    /// Set independently of IsAutoApproved; nothing in this record ties the two flags together.
    /// </summary>
    [Display(Name = "Configured Approved")]
    public bool IsConfiguredApproved { get; init; }

    [Display(Name = "Approval Reason")]
    public string ApprovalReason { get; init; } = string.Empty;
}

[SuppressMessage(
    "Maintainability",
    "CA1515:Consider making public types internal",
    Justification = "LocalTrustedAutoApproval* records are public data contracts returned from public service APIs; Blazor components consume these immutable records directly.")]
public sealed record LocalTrustedAutoApprovalAppRow
{
    [Display(Name = "App")]
    public LocalTrustedAutoApprovalApp App { get; init; } = new();

    [Display(Name = "Auto Approved")]
    public bool IsAutoApproved { get; init; }

    [Display(Name = "Configured Approved")]
    public bool IsConfiguredApproved { get; init; }

    [Display(Name = "Approval Reason")]
    public string ApprovalReason { get; init; } = string.Empty;
}

[SuppressMessage(
    "Maintainability",
    "CA1515:Consider making public types internal",
    Justification = "LocalTrustedAutoApproval* records are public data contracts returned from public service APIs; Blazor components consume these immutable records directly.")]
public sealed record LocalTrustedAutoApprovalInstalledAppCandidate
{
    [Display(Name = "Name")]
    public string Name { get; init; } = string.Empty;

    [Display(Name = "App ID")]
    public string AppId { get; init; } = string.Empty;

    [Display(Name = "Process Name")]
    public string ProcessName { get; init; } = string.Empty;

    [Display(Name = "Source")]
    public string Source { get; init; } = string.Empty;

    /// <summary>
    /// One identifier argument feeds both AppId and ProcessName, so candidates built here always
    /// have equal values in those two properties.
    /// </summary>
    public static LocalTrustedAutoApprovalInstalledAppCandidate Create(
        string? name,
        string? appIdOrProcessName,
        string? source)
    {
        return new LocalTrustedAutoApprovalInstalledAppCandidate
        {
            Name = NormalizeName(name, appIdOrProcessName),
            AppId = LocalTrustedAutoApprovalPolicy.NormalizeAppId(appIdOrProcessName),
            ProcessName = LocalTrustedAutoApprovalPolicy.NormalizeAppId(appIdOrProcessName),
            Source = (source ?? string.Empty).Trim()
        };
    }

    /// <summary>
    /// Picks the display name in order: the trimmed name, then the normalized fallback identifier,
    /// then a fixed placeholder.
    /// </summary>
    private static string NormalizeName(
        string? name,
        string? fallback)
    {
        var normalized = (name ?? string.Empty).Trim();

        if (normalized.Length > 0)
        {
            return normalized;
        }

        // Normalizes the fallback the same way Create normalizes AppId, so a fallback name matches
        // the candidate's AppId.
        var fallbackAppId = LocalTrustedAutoApprovalPolicy.NormalizeAppId(fallback);

        // Example: a name of "   " and an identifier that normalizes to empty both fail their
        // length checks, so Name becomes "Unknown app".
        return fallbackAppId.Length == 0
            ? "Unknown app"
            : fallbackAppId;
    }
}

/// <summary>
/// Flattens the category and risk details into plain strings, so a grid can show an installed app
/// without resolving the nested category or app records.
/// </summary>
[SuppressMessage(
    "Maintainability",
    "CA1515:Consider making public types internal",
    Justification = "LocalTrustedAutoApproval* records are public data contracts returned from public service APIs; Blazor components consume these immutable records directly.")]
public sealed record LocalTrustedAutoApprovalInstalledAppRow
{
    [Display(Name = "App ID")]
    public string AppId { get; init; } = string.Empty;

    [Display(Name = "Name")]
    public string Name { get; init; } = string.Empty;

    [Display(Name = "Process Name")]
    public string ProcessName { get; init; } = string.Empty;

    [Display(Name = "Source")]
    public string Source { get; init; } = string.Empty;

    [Display(Name = "Category ID")]
    public string CategoryId { get; init; } = string.Empty;

    [Display(Name = "Category Name")]
    public string CategoryName { get; init; } = string.Empty;

    [Display(Name = "Risk Level")]
    public string RiskLevel { get; init; } = string.Empty;

    [Display(Name = "Risk Warning")]
    public string RiskWarning { get; init; } = string.Empty;

    [Display(Name = "Configured Approved")]
    public bool IsConfiguredApproved { get; init; }

    [Display(Name = "Auto Approved")]
    public bool IsAutoApproved { get; init; }

    [Display(Name = "Approval Reason")]
    public string ApprovalReason { get; init; } = string.Empty;

    [Display(Name = "Suggested Posture")]
    public string SuggestedPosture { get; init; } = string.Empty;
}

[SuppressMessage(
    "Maintainability",
    "CA1515:Consider making public types internal",
    Justification = "LocalTrustedAutoApproval* records are public data contracts returned from public service APIs; Blazor components consume these immutable records directly.")]
public sealed record LocalTrustedAutoApprovalDecision
{
    [Display(Name = "Auto Approved")]
    public bool IsAutoApproved { get; init; }

    /// <summary>
    /// These defaults describe the no-match outcome: a decision built without setting any property
    /// is not approved, matched by "none", with "Unknown" risk and a warning that no match was
    /// found.
    /// </summary>
    [Display(Name = "Matched By")]
    public string MatchedBy { get; init; } = "none";

    [Display(Name = "Risk Level")]
    public string RiskLevel { get; init; } = "Unknown";

    [Display(Name = "Risk Warning")]
    public string RiskWarning { get; init; } = "No trusted auto-approval match was found.";

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Trusted Machine Auto-Approval Decision";
}
