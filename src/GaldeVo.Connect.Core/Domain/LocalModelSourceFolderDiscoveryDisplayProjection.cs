/*
 * Turns a source-folder discovery result into counts and a one-line status text for display.
 * Create treats a null candidate list as empty. It counts ready, blocked and artifact-selection
 * candidates, clamps the skipped counts at zero, builds the status text with invariant-culture
 * numbers and appends any findings text.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Read-only display summary. Every candidate is counted as either ready or blocked, so those two
/// counts add up to CandidateCount.
/// </summary>
public sealed record LocalModelSourceFolderDiscoveryDisplayProjection
{
    [Display(Name = "Candidate Count")]
    public int CandidateCount { get; init; }

    [Display(Name = "Ready For Stage Count")]
    public int ReadyForStageCount { get; init; }

    [Display(Name = "Blocked Count")]
    public int BlockedCount { get; init; }

    [Display(Name = "Artifact Selection Required Count")]
    public int ArtifactSelectionRequiredCount { get; init; }

    [Display(Name = "Skipped Linked Folder Count")]
    public int SkippedLinkedFolderCount { get; init; }

    [Display(Name = "Skipped Unreadable Folder Count")]
    public int SkippedUnreadableFolderCount { get; init; }

    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    public static LocalModelSourceFolderDiscoveryDisplayProjection Create(
        LocalModelSourceFolderDiscoveryResult result)
    {
        ArgumentNullException.ThrowIfNull(result);

        var candidates = result.Candidates ?? Array.Empty<LocalModelSourceFolderDiscoveryCandidate>();
        var readyForStageCount = candidates.Count(candidate => candidate.ReadyForStage);
        var blockedCount = candidates.Count(candidate => !candidate.ReadyForStage);
        // This count overlaps the ready and blocked counts, because a candidate of either kind may
        // also require artifact selection.
        var artifactSelectionRequiredCount = candidates.Count(candidate => candidate.RequiresArtifactSelection);
        // Negative skip counts from the result are shown as 0.
        var skippedLinkedFolderCount = Math.Max(0, result.SkippedLinkedFolderCount);
        var skippedUnreadableFolderCount = Math.Max(0, result.SkippedUnreadableFolderCount);
        // With 3 candidates, 2 of them ready and none needing selection or skipped, this reads
        // "Scanned: 3 candidate folder(s), 2 ready for staging review, 1 blocked, 0 requiring
        // artifact selection, 0 linked skipped, 0 unreadable skipped." The prefix is "Blocked"
        // when the root was not scanned.
        var statusText =
            $"{(result.SourceRootScanned ? "Scanned" : "Blocked")}: {candidates.Count.ToString(CultureInfo.InvariantCulture)} candidate folder(s), {readyForStageCount.ToString(CultureInfo.InvariantCulture)} ready for staging review, {blockedCount.ToString(CultureInfo.InvariantCulture)} blocked, {artifactSelectionRequiredCount.ToString(CultureInfo.InvariantCulture)} requiring artifact selection, {skippedLinkedFolderCount.ToString(CultureInfo.InvariantCulture)} linked skipped, {skippedUnreadableFolderCount.ToString(CultureInfo.InvariantCulture)} unreadable skipped.";

        var findingsText = LocalModelFolderReviewDisplayProjection.CreateFindingsText(result.Findings);
        // Findings text is joined after one space only when it is non-empty, so no trailing space
        // is left.
        if (findingsText.Length > 0)
        {
            statusText = statusText + " " + findingsText;
        }

        return new LocalModelSourceFolderDiscoveryDisplayProjection
        {
            CandidateCount = candidates.Count,
            ReadyForStageCount = readyForStageCount,
            BlockedCount = blockedCount,
            ArtifactSelectionRequiredCount = artifactSelectionRequiredCount,
            SkippedLinkedFolderCount = skippedLinkedFolderCount,
            SkippedUnreadableFolderCount = skippedUnreadableFolderCount,
            StatusText = statusText
        };
    }
}
