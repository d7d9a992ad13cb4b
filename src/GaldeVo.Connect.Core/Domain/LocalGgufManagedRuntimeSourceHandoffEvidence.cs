/*
 * Turns runtime handoff archive evidence into an accepted-or-blocked verdict with a readable
 * explanation. Create accepts only when the archive state is Accepted and all six authority flags
 * are false. Otherwise CreateBlockers collects each failing check into a list, using
 * AddPathBlocker, OpenAuthorityFlags and Sample to format the entries. Create then joins that list
 * with "; " into the evidence text. No state is kept between calls.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalGgufManagedRuntimeSourceHandoffEvidence
{
    public bool Accepted { get; init; }

    public string Evidence { get; init; } = string.Empty;

    public static LocalGgufManagedRuntimeSourceHandoffEvidence Create(
        SolveliaLmRuntimeHandoffArchiveEvidence handoff)
    {
        ArgumentNullException.ThrowIfNull(handoff);

        // The boundary is closed only when every authority flag is false. A single true flag, such
        // as telemetry, blocks acceptance even when the state is Accepted.
        var boundaryClosed = !handoff.RuntimeExecutionAllowed &&
            !handoff.ProviderApisAllowed &&
            !handoff.NetworkAccessAllowed &&
            !handoff.CommandExecutionAllowed &&
            !handoff.TelemetryAllowed &&
            !handoff.ProductionGaldeVoAdoptionProven;
        // Acceptance rests on these two conditions alone. The hash, project, path and extraction
        // checks are read only to explain a rejection.
        if (handoff.State == SolveliaLmRuntimeHandoffArchiveState.Accepted && boundaryClosed)
        {
            return new LocalGgufManagedRuntimeSourceHandoffEvidence
            {
                Accepted = true,
                Evidence = "SolveliaLmRuntime handoff archive is accepted for bounded source review and does not grant runtime, provider API, network, command, telemetry, or production-adoption authority."
            };
        }

        // Reaching this line means the state is not Accepted or a flag is open, so CreateBlockers
        // always adds at least one of those two blockers.
        var blockers = CreateBlockers(handoff, boundaryClosed);
        return new LocalGgufManagedRuntimeSourceHandoffEvidence
        {
            Accepted = false,
            Evidence = "SolveliaLmRuntime handoff archive is blocked by " +
                string.Join("; ", blockers) +
                "."
        };
    }

    /// <summary>
    /// Checks run in a fixed order, and that order sets the order of blockers in the message. Each
    /// check adds at most one entry.
    /// </summary>
    private static IReadOnlyList<string> CreateBlockers(
        SolveliaLmRuntimeHandoffArchiveEvidence handoff,
        bool boundaryClosed)
    {
        var blockers = new List<string>();

        if (handoff.State != SolveliaLmRuntimeHandoffArchiveState.Accepted)
        {
            blockers.Add($"source archive state {handoff.State}");
        }

        if (!handoff.ArchiveSha256MatchesExpected)
        {
            blockers.Add("archive SHA-256 evidence mismatch");
        }

        if (!handoff.RequiredLocalProjectsPresent)
        {
            blockers.Add("missing required local runtime projects");
        }

        AddPathBlocker(blockers, "unsafe ZIP entry path", handoff.UnsafeEntryPaths);
        AddPathBlocker(blockers, "duplicate ZIP entry path", handoff.DuplicateEntryPaths);
        AddPathBlocker(blockers, "symbolic link ZIP entry path", handoff.SymlinkEntryPaths);
        AddPathBlocker(
            blockers,
            "executable payload entry path",
            handoff.UnexpectedExecutableEntryPaths);

        if (!handoff.CandidateSha256MatchesExpected)
        {
            blockers.Add("candidate SHA-256 evidence mismatch");
        }

        if (!handoff.PackageVersionMatchesExpected)
        {
            blockers.Add("package version evidence mismatch");
        }

        // A missing clean-extraction verification counts only when an extraction directory was
        // recorded. A blank directory adds no blocker.
        if (!handoff.CleanExtractionVerified && !string.IsNullOrWhiteSpace(handoff.CleanExtractionDirectory))
        {
            blockers.Add("clean extraction was not verified");
        }

        if (!boundaryClosed)
        {
            blockers.Add("open authority flag(s): " +
                string.Join(", ", OpenAuthorityFlags(handoff)));
        }

        if (handoff.ClaimBoundaryBlockers.Count > 0)
        {
            blockers.Add("claim-boundary blocker(s): " + Sample(handoff.ClaimBoundaryBlockers));
        }

        if (blockers.Count == 0)
        {
            blockers.Add("source handoff acceptance evidence not satisfied");
        }

        return blockers;
    }

    /// <summary>
    /// Adds one entry per category rather than one per path, for example "duplicate ZIP entry
    /// path(s): a, b". An empty list adds nothing.
    /// </summary>
    private static void AddPathBlocker(
        ICollection<string> blockers,
        string label,
        IReadOnlyList<string> paths)
    {
        if (paths.Count > 0)
        {
            blockers.Add(label + "(s): " + Sample(paths));
        }
    }

    /// <summary>
    /// Names the open flags in the same order as the boundary check in Create, so the message lists
    /// them predictably.
    /// </summary>
    private static IReadOnlyList<string> OpenAuthorityFlags(SolveliaLmRuntimeHandoffArchiveEvidence handoff)
    {
        var flags = new List<string>();
        if (handoff.RuntimeExecutionAllowed)
        {
            flags.Add("runtime execution");
        }

        if (handoff.ProviderApisAllowed)
        {
            flags.Add("provider APIs");
        }

        if (handoff.NetworkAccessAllowed)
        {
            flags.Add("network access");
        }

        if (handoff.CommandExecutionAllowed)
        {
            flags.Add("command execution");
        }

        if (handoff.TelemetryAllowed)
        {
            flags.Add("telemetry");
        }

        if (handoff.ProductionGaldeVoAdoptionProven)
        {
            flags.Add("production GaldeVo adoption claim");
        }

        return flags;
    }

    /// <summary>
    /// Caps the listed items at three. Values a, b, c, d and e give "a, b, c and 2 more", while
    /// three or fewer values are joined with no suffix.
    /// </summary>
    private static string Sample(IReadOnlyList<string> values)
    {
        var sample = values.Take(3).ToList();
        var suffix = values.Count > 3 ? $" and {values.Count - 3} more" : string.Empty;
        return string.Join(", ", sample) + suffix;
    }
}
