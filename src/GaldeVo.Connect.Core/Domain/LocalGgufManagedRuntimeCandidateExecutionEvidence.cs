/*
 * Reduces an adoption evidence snapshot to one review state and a readable evidence sentence.
 * Create returns Passed at once if the handoff reports current managed execution evidence.
 * Otherwise it sorts each unmet requirement into a blocker list or a pending list. Any blocker
 * makes the result Blocked, and pending items alone make it Pending. With neither, the result is
 * Passed only if inherited managed execution evidence was accepted, and Blocked if not.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalGgufManagedRuntimeCandidateExecutionEvidence
{
    /// <summary>
    /// The comparison below uses strict less-than, so exactly 93 meets the floor.
    /// </summary>
    private const decimal CoverageFloorPercent = 93m;

    public LocalGgufManagedRuntimeAdoptionReviewState State { get; init; } = LocalGgufManagedRuntimeAdoptionReviewState.Pending;

    public string Evidence { get; init; } = string.Empty;

    public static LocalGgufManagedRuntimeCandidateExecutionEvidence Create(
        LocalGgufManagedRuntimeAdoptionEvidenceSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        var handoff = snapshot.HandoffArchiveEvidence;
        // This early return skips every other check, so failing states, low coverage or persisted
        // text elsewhere in the snapshot do not change the result.
        if (handoff.CurrentManagedExecutionEvidencePresent)
        {
            return Passed(
                "Current candidate-bound managed execution evidence is present in the runtime source handoff.");
        }

        var blockers = new List<string>();
        var pending = new List<string>();

        AddRequirementState(pending, blockers, "SOLVELIA runtime-context field mapping", snapshot.SolveliaContextMappingState);
        AddRequirementState(pending, blockers, "SOLVELIA runtime-context fail-closed gate", snapshot.SolveliaContextFailClosedState);
        AddRequirementState(pending, blockers, "worker request session identity", snapshot.SessionIdentityState);
        AddRequirementState(pending, blockers, "JSONL event session identity", snapshot.JsonlSessionIdentityState);
        AddRequirementState(pending, blockers, "reviewed GGUF expectation", snapshot.ReviewedGgufExpectationState);
        AddRequirementState(pending, blockers, "ordered generated-token observations", snapshot.GeneratedTokenObservationState);
        AddRequirementState(pending, blockers, "completion token comparison", snapshot.CompletionTokenComparisonState);
        AddRequirementState(pending, blockers, "registry and audit privacy", snapshot.RegistryAuditPrivacyState);
        AddRequirementState(pending, blockers, "deterministic fixture", snapshot.DeterministicFixtureState);

        if (handoff.State != SolveliaLmRuntimeHandoffArchiveState.Accepted)
        {
            blockers.Add("accepted runtime source handoff");
        }

        // The message names 17 fields, but the comparison uses the count of the required-name
        // list. Any field count other than that list's length, higher or lower, is a blocker.
        if (handoff.SolveliaRuntimeContextFieldCount != LocalSolveliaRuntimeContextEvidence.RequiredProtocolFieldNames.Count)
        {
            blockers.Add("17-field SOLVELIA runtime-context source evidence");
        }

        if (!handoff.DeterministicFixtureBehaviorVerified)
        {
            blockers.Add("deterministic AB to D fixture source evidence");
        }

        if (!handoff.PrivacyEvidencePassed)
        {
            blockers.Add("runtime privacy source evidence");
        }

        if (snapshot.DesktopOwnedSourceCoveragePercent < CoverageFloorPercent)
        {
            blockers.Add("desktop coverage at or above 93 percent");
        }

        var packet = snapshot.SmokePacket;
        // Only a Blocked packet is a blocker. Any other state that is not Passed leaves the packet
        // pending.
        if (packet.OverallState == LocalGgufSmokeTestEvidenceState.Blocked)
        {
            blockers.Add("passed real-machine GGUF smoke packet");
        }
        else if (packet.OverallState != LocalGgufSmokeTestEvidenceState.Passed)
        {
            pending.Add("passed real-machine GGUF smoke packet");
        }

        // For example, an exported packet whose hash is 63 characters long still adds this pending
        // item.
        if (!snapshot.RealMachineSmokePacketExported || !IsSha256(snapshot.SmokePacketSha256))
        {
            pending.Add("exported real-machine GGUF smoke packet SHA-256");
        }

        // Any one of the four persistence flags is a blocker, whatever the packet's overall state
        // is.
        if (packet.RegistryPromptTextPersisted ||
            packet.RegistryGeneratedTextPersisted ||
            packet.LatestWorkerPromptTextPersisted ||
            packet.LatestWorkerGeneratedTextPersisted)
        {
            blockers.Add("prompt/generated-text no-persistence smoke evidence");
        }

        // Blockers take precedence, so a Blocked message lists only the blockers and leaves out
        // any pending items.
        if (blockers.Count > 0)
        {
            return new LocalGgufManagedRuntimeCandidateExecutionEvidence
            {
                State = LocalGgufManagedRuntimeAdoptionReviewState.Blocked,
                Evidence = "Current GaldeVo candidate-bound managed execution evidence is blocked by: " +
                    string.Join(", ", blockers) + "."
            };
        }

        // Distinct with ordinal comparison keeps the names in first-seen order and drops only
        // exact duplicates.
        if (pending.Count > 0)
        {
            return new LocalGgufManagedRuntimeCandidateExecutionEvidence
            {
                State = LocalGgufManagedRuntimeAdoptionReviewState.Pending,
                Evidence = "Current GaldeVo candidate-bound managed execution evidence is still required for: " +
                    string.Join(", ", pending.Distinct(StringComparer.Ordinal)) + "."
            };
        }

        // Reaching this point means nothing is blocked or pending but there is no current
        // evidence. The result then depends only on the inherited flag.
        if (handoff.InheritedManagedExecutionEvidenceAccepted)
        {
            return Passed(
                "Current GaldeVo candidate-bound managed execution evidence passed from scaffold " +
                "build, coverage, fixture, context, session, token, privacy, and real-machine smoke evidence; " +
                "inherited runtime archive evidence remains bounded source-review evidence only.");
        }

        // Even with every requirement met, the lack of both current and accepted inherited
        // evidence makes the result Blocked.
        return new LocalGgufManagedRuntimeCandidateExecutionEvidence
        {
            State = LocalGgufManagedRuntimeAdoptionReviewState.Blocked,
            Evidence = "Current or source-byte-identical inherited managed execution evidence is missing from the runtime source handoff."
        };
    }

    private static LocalGgufManagedRuntimeCandidateExecutionEvidence Passed(string evidence)
    {
        return new LocalGgufManagedRuntimeCandidateExecutionEvidence
        {
            State = LocalGgufManagedRuntimeAdoptionReviewState.Passed,
            Evidence = evidence
        };
    }

    /// <summary>
    /// Passed adds nothing, Blocked goes to the blocker list, and every other enum value, including
    /// Pending, goes to the pending list.
    /// </summary>
    private static void AddRequirementState(
        ICollection<string> pending,
        ICollection<string> blockers,
        string name,
        LocalGgufManagedRuntimeAdoptionReviewState state)
    {
        switch (state)
        {
            case LocalGgufManagedRuntimeAdoptionReviewState.Passed:
                break;
            case LocalGgufManagedRuntimeAdoptionReviewState.Blocked:
                blockers.Add(name);
                break;
            default:
                pending.Add(name);
                break;
        }
    }

    /// <summary>
    /// Checks the length first. Uri.IsHexDigit accepts 0-9, a-f and A-F, so mixed-case hashes pass.
    /// </summary>
    private static bool IsSha256(string value)
    {
        return value.Length == 64 && value.All(Uri.IsHexDigit);
    }
}
