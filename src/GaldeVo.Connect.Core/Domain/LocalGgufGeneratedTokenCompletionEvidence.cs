/*
 * Checks the per-token event stream of a completed generation against that generation's token IDs
 * and its terminal completion event count. Create collects one finding per rule broken while
 * summing emitted events and streamed characters. It returns the counts with the findings
 * deduplicated, and accepts the evidence only when there are no findings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// One streamed token: its position, its vocabulary ID, whether an event was sent, and how many
/// content characters it carried.
/// </summary>
public sealed record LocalGgufGeneratedTokenObservation(
    int TokenIndex,
    int TokenId,
    bool TokenEventEmitted,
    int ContentCharacterCount);

public sealed record LocalGgufGeneratedTokenCompletionEvidence(
    bool IsAccepted,
    int CompletedReadOnlyTokenCount,
    int ObservedTokenCount,
    int EmittedTokenEventCount,
    int StreamedContentCharacterCount,
    int TerminalCompletionEventCount,
    IReadOnlyList<string> Findings)
{
    public static LocalGgufGeneratedTokenCompletionEvidence Create(
        ReadOnlySpan<int> completedReadOnlyTokenIds,
        IReadOnlyList<LocalGgufGeneratedTokenObservation>? observations,
        int terminalCompletionEventCount,
        string findingPrefix)
    {
        var findings = new List<string>();
        // A null list counts as zero observations.
        var observedTokenCount = observations?.Count ?? 0;
        var emittedTokenEventCount = 0;
        var streamedContentCharacterCount = 0;

        // This check runs before the null check, so a missing list with a wrong terminal count
        // reports both problems.
        if (terminalCompletionEventCount != 1)
        {
            findings.Add(findingPrefix + ": generated-token terminal completion event count must equal one.");
        }

        // The early return reports zero observed, emitted and streamed counts and is always
        // rejected.
        if (observations is null)
        {
            findings.Add(findingPrefix + ": generated-token observations are required.");
            return new LocalGgufGeneratedTokenCompletionEvidence(
                false,
                completedReadOnlyTokenIds.Length,
                0,
                0,
                0,
                terminalCompletionEventCount,
                findings);
        }

        // A count mismatch does not stop the loop: extra observations skip the ID comparison
        // below, and positions with no observation are never checked.
        if (observedTokenCount != completedReadOnlyTokenIds.Length)
        {
            findings.Add(findingPrefix + ": generated-token observation count does not match the completed read-only token result.");
        }

        for (var expectedIndex = 0; expectedIndex < observations.Count; expectedIndex++)
        {
            var observation = observations[expectedIndex];
            // TokenIndex must equal its list position; indices 0, 2, 3 fail at positions 1 and 2,
            // and the repeated message is merged at the end.
            if (observation.TokenIndex != expectedIndex)
            {
                findings.Add(findingPrefix + ": generated-token observations must be sequential.");
            }

            if (observation.TokenId < 0)
            {
                findings.Add(findingPrefix + ": generated-token observation token identifier cannot be negative.");
            }

            if (expectedIndex < completedReadOnlyTokenIds.Length && observation.TokenId != completedReadOnlyTokenIds[expectedIndex])
            {
                findings.Add(findingPrefix + ": generated-token observation token identifier does not match the completed read-only token result.");
            }

            if (observation.ContentCharacterCount < 0)
            {
                findings.Add(findingPrefix + ": generated-token observation content character count cannot be negative.");
            }

            // An emitted event needs at least one character, and a token that was not emitted must
            // carry none.
            if (observation.TokenEventEmitted)
            {
                emittedTokenEventCount++;
                if (observation.ContentCharacterCount <= 0)
                {
                    findings.Add(findingPrefix + ": generated-token observation cannot emit an empty token event.");
                }
            }
            else if (observation.ContentCharacterCount != 0)
            {
                findings.Add(findingPrefix + ": generated-token observation with content must be emitted as a token event.");
            }

            // Negative counts are clamped so they cannot shrink the total; counts 3, -2 and 4 sum
            // to 7.
            streamedContentCharacterCount += Math.Max(0, observation.ContentCharacterCount);
        }

        // Acceptance uses the count before deduplication, which is zero either way; Distinct only
        // collapses repeated messages.
        return new LocalGgufGeneratedTokenCompletionEvidence(
            findings.Count == 0,
            completedReadOnlyTokenIds.Length,
            observedTokenCount,
            emittedTokenEventCount,
            streamedContentCharacterCount,
            terminalCompletionEventCount,
            findings.Distinct(StringComparer.Ordinal).ToList());
    }
}
