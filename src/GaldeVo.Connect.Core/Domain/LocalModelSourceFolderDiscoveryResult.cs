using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Stores the result of discovering local model package folders below
/// a source root.
/// </summary>
public sealed record LocalModelSourceFolderDiscoveryResult
{
    /// <summary>
    /// Stores when discovery completed.
    /// </summary>
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    /// <summary>
    /// Stores the source root display name.
    /// </summary>
    [Display(Name = "Source Root Name")]
    public string SourceRootName { get; init; } = string.Empty;

    /// <summary>
    /// Stores the recursive discovery depth relative to the source root.
    /// </summary>
    [Display(Name = "Maximum Depth")]
    public int MaximumDepth { get; init; }

    /// <summary>
    /// Stores whether the declared source root was scanned.
    /// </summary>
    [Display(Name = "Source Root Scanned")]
    public bool SourceRootScanned { get; init; }

    /// <summary>
    /// Stores detected candidate folders.
    /// </summary>
    [Display(Name = "Candidates")]
    public IReadOnlyList<LocalModelSourceFolderDiscoveryCandidate> Candidates { get; init; } = [];

    /// <summary>
    /// Stores how many candidate folders were detected.
    /// </summary>
    [Display(Name = "Candidate Count")]
    public int CandidateCount => Candidates.Count;

    /// <summary>
    /// Stores how many candidate folders are ready for app-local staging.
    /// </summary>
    [Display(Name = "Ready For Stage Count")]
    public int ReadyForStageCount
        => Candidates.Count(candidate => candidate.ReadyForStage);

    /// <summary>
    /// Stores how many candidate folders are not ready for staging.
    /// </summary>
    [Display(Name = "Blocked Count")]
    public int BlockedCount
        => Candidates.Count(candidate => !candidate.ReadyForStage);

    /// <summary>
    /// Stores how many candidate folders require artifact selection.
    /// </summary>
    [Display(Name = "Artifact Selection Required Count")]
    public int ArtifactSelectionRequiredCount
        => Candidates.Count(candidate => candidate.RequiresArtifactSelection);

    /// <summary>
    /// Stores how many nested linked folders were skipped.
    /// </summary>
    [Display(Name = "Skipped Linked Folder Count")]
    public int SkippedLinkedFolderCount { get; init; }

    /// <summary>
    /// Stores how many nested folders were skipped because they could not be read.
    /// </summary>
    [Display(Name = "Skipped Unreadable Folder Count")]
    public int SkippedUnreadableFolderCount { get; init; }

    /// <summary>
    /// Stores whether runtime execution is allowed.
    /// </summary>
    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    /// <summary>
    /// Stores informational findings.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}
