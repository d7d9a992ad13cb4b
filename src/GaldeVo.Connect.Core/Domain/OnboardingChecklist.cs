/*
 * Records that describe a local onboarding checklist: each row carries a completion flag, and the
 * snapshot derives its completed count, total count and progress label from its rows each time
 * they are read, so no tally is stored alongside the rows.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// One non-secret local onboarding checklist row.
/// </summary>
public sealed record OnboardingChecklistItem
{
    public OnboardingChecklistItem()
    {
        ChecklistKey = string.Empty;
        Title = string.Empty;
        Description = string.Empty;
    }

    [Display(Name = "Checklist Key")]
    public string ChecklistKey { get; init; }

    [Display(Name = "Title")]
    public string Title { get; init; }

    [Display(Name = "Description")]
    public string Description { get; init; }

    [Display(Name = "Is Complete")]
    public bool IsComplete { get; init; }

    /// <summary>
    /// Computed from IsComplete on every read, so it cannot drift from the flag.
    /// </summary>
    [Display(Name = "Status")]
    public string Status => IsComplete ? "Complete" : "Not complete";
}

/// <summary>
/// Local-only onboarding checklist snapshot shown before the HelixDB memory settings form.
/// </summary>
public sealed record OnboardingChecklistSnapshot
{
    public OnboardingChecklistSnapshot()
    {
        // With no rows, both counts are zero and the label reads "0/0 complete".
        Items = Array.Empty<OnboardingChecklistItem>();
    }

    [Display(Name = "Generated Utc")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Items")]
    public IReadOnlyList<OnboardingChecklistItem> Items { get; init; }

    [Display(Name = "Completed Count")]
    public int CompletedCount => Items.Count(item => item.IsComplete);

    [Display(Name = "Total Count")]
    public int TotalCount => Items.Count;

    /// <summary>
    /// For three rows with two complete, this gives "2/3 complete".
    /// </summary>
    [Display(Name = "Progress Label")]
    public string ProgressLabel => $"{CompletedCount}/{TotalCount} complete";
}
