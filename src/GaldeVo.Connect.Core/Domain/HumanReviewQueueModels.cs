/*
 * Defines immutable records for a human review queue snapshot and a safe-task checklist release:
 * release details, checklist items, status labels, redaction rules and runner endpoints. Every
 * property carries a Display name for presentation. All properties are init-only, so values are
 * fixed when each record is built, and changes are made by copying with a with-expression.
 */
using System;
using System.ComponentModel.DataAnnotations;
namespace GaldeVo.Connect.Core.Domain;
public sealed record HumanReviewQueueSummary
{
    [Display(Name = "Observed Utc")]
    public required DateTimeOffset ObservedUtc { get; init; }
    [Display(Name = "Total Count")]
    public required int TotalCount { get; init; }
    [Display(Name = "Newest Item Utc")]
    public DateTimeOffset? NewestItemUtc { get; init; }
    /// <summary>
    /// Derived on every read rather than stored: a TotalCount of 0 gives "No review items", and any
    /// other value, negative included, gives "Review required".
    /// </summary>
    [Display(Name = "Status")]
    public string Status => TotalCount == 0
        ? "No review items"
        : "Review required";
}
public sealed record HumanSafeTaskChecklistReleaseSummary
{
    /// <summary>
    /// SetsRequiredMembers lets callers write new HumanSafeTaskChecklistReleaseSummary() without
    /// assigning any required member. The string defaults below then apply, and GeneratedUtc stays
    /// default(DateTimeOffset) unless it is set.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    public HumanSafeTaskChecklistReleaseSummary()
    {
    }

    [Display(Name = "Release Phase")]
    public required string ReleasePhase { get; init; } = "Phase 2.35";
    [Display(Name = "Desktop Release Version")]
    public required string DesktopReleaseVersion { get; init; } = "0.2.31.0";
    [Display(Name = "Website Release Version")]
    public required string WebsiteReleaseVersion { get; init; } = "1.5.54";
    [Display(Name = "Release Name")]
    public required string ReleaseName { get; init; } =
        "Human Safe Task Checklist and Guided Repair Queue";
    [Display(Name = "Generated UTC")]
    public required DateTimeOffset GeneratedUtc { get; init; }
}
public sealed record HumanSafeTaskChecklistItem
{
    /// <summary>
    /// No constructor in this record carries SetsRequiredMembers, so an object initializer must
    /// assign every property, including those that have defaults.
    /// </summary>
    [Display(Name = "Task Key")]
    public required string TaskKey { get; init; } = string.Empty;
    [Display(Name = "Title")]
    public required string Title { get; init; } = string.Empty;
    [Display(Name = "Reason")]
    public required string Reason { get; init; } = string.Empty;
    [Display(Name = "Due Next Guidance")]
    public required string DueNextGuidance { get; init; } = string.Empty;
    [Display(Name = "Status")]
    public required string Status { get; init; } = "open";
    [Display(Name = "Risk Label")]
    public required string RiskLabel { get; init; } = "blue";
    [Display(Name = "Owner Notes Policy")]
    public required string OwnerNotesPolicy { get; init; } = string.Empty;
    [Display(Name = "Advisory Only")]
    public required bool AdvisoryOnly { get; init; } = true;
    [Display(Name = "Dispatches Desktop Commands")]
    public required bool DispatchesDesktopCommands { get; init; }
}
public sealed record HumanSafeTaskStatusLabel
{
    [Display(Name = "Status Key")]
    public required string StatusKey { get; init; } = string.Empty;
    [Display(Name = "Display Name")]
    public required string DisplayName { get; init; } = string.Empty;
    [Display(Name = "Meaning")]
    public required string Meaning { get; init; } = string.Empty;
}
public sealed record HumanSafeTaskRedactionRule
{
    [Display(Name = "Rule Key")]
    public required string RuleKey { get; init; } = string.Empty;
    [Display(Name = "Refused Content")]
    public required string RefusedContent { get; init; } = string.Empty;
    [Display(Name = "Handling Instruction")]
    public required string HandlingInstruction { get; init; } = string.Empty;
}
public sealed record HumanSafeTaskRunnerEndpoint
{
    [Display(Name = "Method")]
    public required string Method { get; init; } = string.Empty;
    [Display(Name = "Route")]
    public required string Route { get; init; } = string.Empty;
    [Display(Name = "Purpose")]
    public required string Purpose { get; init; } = string.Empty;
    [Display(Name = "Requires Session Token")]
    public required bool RequiresSessionToken { get; init; } = true;
    [Display(Name = "Dispatches Desktop Commands")]
    public required bool DispatchesDesktopCommands { get; init; }
}
