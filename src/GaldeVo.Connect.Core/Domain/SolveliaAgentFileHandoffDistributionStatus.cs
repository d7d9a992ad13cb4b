using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Owner-visible SOLVELIA Agent File handoff distribution status.
/// </summary>
public sealed record SolveliaAgentFileHandoffDistributionStatus
{
    /// <summary>
    /// Gets the UTC timestamp when the status was generated.
    /// </summary>
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    /// <summary>
    /// Gets whether the workspace was found from candidate local roots.
    /// </summary>
    [Display(Name = "Workspace Found")]
    public bool WorkspaceFound { get; init; }

    /// <summary>
    /// Gets the resolved workspace root.
    /// </summary>
    [Display(Name = "Workspace Root")]
    public string WorkspaceRoot { get; init; } = string.Empty;

    /// <summary>
    /// Gets the active Agent Content directory.
    /// </summary>
    [Display(Name = "Content Directory")]
    public string ContentDirectory { get; init; } = string.Empty;

    /// <summary>
    /// Gets the active Agent Improvement directory.
    /// </summary>
    [Display(Name = "Improvement Directory")]
    public string ImprovementDirectory { get; init; } = string.Empty;

    /// <summary>
    /// Gets the active non-README Agent Content file count.
    /// </summary>
    [Display(Name = "Content Active Non README Count")]
    public int ContentActiveNonReadmeCount { get; init; }

    /// <summary>
    /// Gets the active non-README Agent Improvement file count.
    /// </summary>
    [Display(Name = "Improvement Active Non README Count")]
    public int ImprovementActiveNonReadmeCount { get; init; }

    /// <summary>
    /// Gets the combined active non-README count across both buckets.
    /// </summary>
    [Display(Name = "Total Active Non README Count")]
    public int TotalActiveNonReadmeCount => ContentActiveNonReadmeCount + ImprovementActiveNonReadmeCount;

    /// <summary>
    /// Gets the README-declared active count for Agent Content when it can be parsed.
    /// </summary>
    [Display(Name = "Content README Declared Active Count")]
    public int? ContentReadmeDeclaredActiveCount { get; init; }

    /// <summary>
    /// Gets the README-declared active count for Agent Improvement when it can be parsed.
    /// </summary>
    [Display(Name = "Improvement README Declared Active Count")]
    public int? ImprovementReadmeDeclaredActiveCount { get; init; }

    /// <summary>
    /// Gets whether a README-declared active count mismatches the observed active count.
    /// </summary>
    [Display(Name = "Has README Count Mismatch")]
    public bool HasReadmeCountMismatch { get; init; }

    /// <summary>
    /// Gets whether both active buckets are clear and no README count mismatch exists.
    /// </summary>
    [Display(Name = "Active Buckets Clear")]
    public bool ActiveBucketsClear =>
        WorkspaceFound &&
        TotalActiveNonReadmeCount == 0 &&
        !HasReadmeCountMismatch;

    /// <summary>
    /// Gets the status label.
    /// </summary>
    [Display(Name = "Status")]
    public string Status { get; init; } = string.Empty;

    /// <summary>
    /// Gets the recommended next action.
    /// </summary>
    [Display(Name = "Next Action")]
    public string NextAction { get; init; } = string.Empty;

    /// <summary>
    /// Gets the evidence summary.
    /// </summary>
    [Display(Name = "Evidence Summary")]
    public string EvidenceSummary { get; init; } = string.Empty;

    /// <summary>
    /// Gets the rendered evidence check count.
    /// </summary>
    [Display(Name = "Evidence Check Count")]
    public int EvidenceCheckCount { get; init; }

    /// <summary>
    /// Gets the passed evidence check count.
    /// </summary>
    [Display(Name = "Evidence Check Passed Count")]
    public int EvidenceCheckPassedCount { get; init; }

    /// <summary>
    /// Gets whether all required evidence checks passed.
    /// </summary>
    [Display(Name = "Required Evidence Present")]
    public bool RequiredEvidencePresent { get; init; }

    /// <summary>
    /// Gets required evidence check rows.
    /// </summary>
    [Display(Name = "Evidence Checks")]
    public IReadOnlyList<SolveliaAgentFileHandoffEvidenceCheck> EvidenceChecks { get; init; } = [];

    /// <summary>
    /// Gets active file rows.
    /// </summary>
    [Display(Name = "Active Files")]
    public IReadOnlyList<SolveliaAgentFileHandoffActiveFile> ActiveFiles { get; init; } = [];
}
