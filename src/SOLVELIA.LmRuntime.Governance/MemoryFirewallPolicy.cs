using System;
using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Represents deterministic admission policy for memory packets.
/// </summary>
public sealed class MemoryFirewallPolicy
{
    /// <summary>
    /// Gets the maximum allowed entropy score.
    /// </summary>
    [Display(Name = "Maximum Entropy Score")]
    public double MaximumEntropyScore { get; init; } = 0.75;

    /// <summary>
    /// Gets the minimum trust score.
    /// </summary>
    [Display(Name = "Minimum Trust Score")]
    public double MinimumTrustScore { get; init; } = 0.5;

    /// <summary>
    /// Gets the maximum age allowed for short-term memory.
    /// </summary>
    [Display(Name = "Maximum Short Term Age")]
    public TimeSpan MaximumShortTermAge { get; init; } = TimeSpan.FromHours(8);

    /// <summary>
    /// Gets the maximum age allowed for medium-term memory by default.
    /// </summary>
    [Display(Name = "Maximum Medium Term Age")]
    public TimeSpan MaximumMediumTermAge { get; init; } = TimeSpan.FromDays(30);

    /// <summary>
    /// Gets the maximum age allowed for long-term memory by default.
    /// </summary>
    [Display(Name = "Maximum Long Term Age")]
    public TimeSpan MaximumLongTermAge { get; init; } = TimeSpan.FromDays(365);

    /// <summary>
    /// Gets the minimum evidence count required for long-term promotion.
    /// </summary>
    [Display(Name = "Minimum Long Term Evidence References")]
    public int MinimumLongTermEvidenceReferences { get; init; } = 1;

    /// <summary>
    /// Gets a value indicating whether long-term promotion requires human review.
    /// </summary>
    [Display(Name = "Require Human Review For Long Term")]
    public bool RequireHumanReviewForLongTerm { get; init; } = true;

    /// <summary>
    /// Gets a value indicating whether contradictions require review.
    /// </summary>
    [Display(Name = "Review Contradictions")]
    public bool ReviewContradictions { get; init; } = true;
}
