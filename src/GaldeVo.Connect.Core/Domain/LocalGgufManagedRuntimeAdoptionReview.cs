/*
 * Builds a managed GGUF runtime adoption review from an evidence snapshot by turning each evidence
 * source into a review item with a Passed, Pending or Blocked state, plus explanatory text. Create
 * assembles thirteen items in a fixed order. Most items go through EvidenceBackedItem, which
 * combines a source-side boolean with a scaffold-side state. Coverage and real-machine smoke items
 * apply their own rules. The items are then reduced to one overall state, where Blocked outranks
 * Pending and Pending outranks Passed, and that state drives the summary text, the findings list
 * and the ProductionGaldeVoAdoptionProven flag.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;
using System.Globalization;

/// <summary>
/// Aggregate GaldeVo-owned managed GGUF runtime adoption review from source handoff, scaffold evidence, coverage, and smoke artifacts.
/// </summary>
public sealed record LocalGgufManagedRuntimeAdoptionReview
{
    /// <summary>
    /// Inclusive floor compared in CoverageItem, so exactly 93 passes and 92.99 is blocked; it is
    /// also printed in the item text as "93".
    /// </summary>
    private const decimal CoverageFloorPercent = 93m;

    /// <summary>
    /// Gets the aggregate adoption review state.
    /// </summary>
    [Display(Name = "Overall State")]
    public LocalGgufManagedRuntimeAdoptionReviewState OverallState { get; init; } = LocalGgufManagedRuntimeAdoptionReviewState.Pending;

    /// <summary>
    /// Gets whether the GaldeVo-owned managed GGUF runtime is adoption-proven.
    /// </summary>
    [Display(Name = "Production GaldeVo Adoption Proven")]
    public bool ProductionGaldeVoAdoptionProven => OverallState is LocalGgufManagedRuntimeAdoptionReviewState.Passed;

    /// <summary>
    /// Gets a user-facing adoption review summary.
    /// </summary>
    [Display(Name = "Summary")]
    public string Summary { get; init; } = string.Empty;

    /// <summary>
    /// Gets the review items.
    /// </summary>
    [Display(Name = "Items")]
    public IReadOnlyList<LocalGgufManagedRuntimeAdoptionReviewItem> Items { get; init; } = [];

    /// <summary>
    /// Gets deterministic review findings.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];

    /// <summary>
    /// Creates an aggregate review from deterministic evidence objects.
    /// </summary>
    public static LocalGgufManagedRuntimeAdoptionReview Create(LocalGgufManagedRuntimeAdoptionEvidenceSnapshot snapshot)
    {
        // Only the snapshot itself is null-checked here; its handoff and smoke members are read
        // directly below.
        ArgumentNullException.ThrowIfNull(snapshot);

        var handoff = snapshot.HandoffArchiveEvidence;
        var smoke = snapshot.SmokePacket;
        // Candidate execution evidence is derived from the whole snapshot and supplies its own
        // state and text, which CandidateBoundManagedExecutionItem passes through unchanged.
        var candidateBoundManagedExecutionEvidence = LocalGgufManagedRuntimeCandidateExecutionEvidence.Create(snapshot);
        // The order of this list is the order of Items and of the per-item lines in Findings.
        // Items given a literal true as source evidence depend only on their scaffold state. Items
        // given a handoff or smoke check are blocked whenever that check fails.
        var items = new List<LocalGgufManagedRuntimeAdoptionReviewItem>
        {
            HandoffArchiveItem(handoff),
            CandidateBoundManagedExecutionItem(candidateBoundManagedExecutionEvidence),
            EvidenceBackedItem(
                "SOLVELIA runtime-context field mapping",
                handoff.SolveliaRuntimeContextFieldCount == LocalSolveliaRuntimeContextEvidence.RequiredProtocolFieldNames.Count,
                snapshot.SolveliaContextMappingState,
                passedEvidence: "All 17 galdevo.worker.request.v1 SOLVELIA runtime-context fields map into LocalSolveliaRuntimeContext.",
                blockedEvidence: "SOLVELIA runtime-context field count evidence is missing or does not match the worker contract.",
                requiredFor: "Required For Managed Runtime SOLVELIA Context Mapping"),
            EvidenceBackedItem(
                "SOLVELIA runtime-context fail-closed gate",
                true,
                snapshot.SolveliaContextFailClosedState,
                passedEvidence: "Missing, malformed, non-isolated, and authority-bearing SOLVELIA context cases are blocked before managed runtime allocation.",
                blockedEvidence: "SOLVELIA runtime-context fail-closed evidence is blocked.",
                requiredFor: "Required For Managed Runtime SOLVELIA Context Safety"),
            EvidenceBackedItem(
                "Worker request session identity",
                true,
                snapshot.SessionIdentityState,
                passedEvidence: "Worker request sessionId is preserved as LocalGgufSessionContext.SessionId.",
                blockedEvidence: "Worker request session identity evidence is blocked.",
                requiredFor: "Required For Managed Runtime Session Identity"),
            EvidenceBackedItem(
                "JSONL event session identity",
                true,
                snapshot.JsonlSessionIdentityState,
                passedEvidence: "Every emitted GaldeVo JSONL event carries the LocalGgufSession.SessionId value.",
                blockedEvidence: "JSONL session identity evidence is blocked.",
                requiredFor: "Required For Managed Runtime JSONL Event Identity"),
            EvidenceBackedItem(
                "Reviewed GGUF expectation",
                true,
                snapshot.ReviewedGgufExpectationState,
                passedEvidence: "LocalGgufFileExpectation uses reviewed SHA-256 plus byte count and is reverified before load or cached reuse.",
                blockedEvidence: "Reviewed GGUF expectation evidence is blocked.",
                requiredFor: "Required For Reviewed GGUF Model Load Safety"),
            EvidenceBackedItem(
                "Ordered generated-token observations",
                true,
                snapshot.GeneratedTokenObservationState,
                passedEvidence: "LocalGgufGeneratedToken observations map to ordered token events.",
                blockedEvidence: "Generated-token observation evidence is blocked.",
                requiredFor: "Required For Managed GGUF Token Observation Mapping"),
            EvidenceBackedItem(
                "Completion token comparison",
                true,
                snapshot.CompletionTokenComparisonState,
                passedEvidence: "Observed token IDs compare with the completed read-only token result before one terminal completion event.",
                blockedEvidence: "Completion token comparison evidence is blocked.",
                requiredFor: "Required For Managed GGUF Token Completion Validation"),
            RegistryAuditPrivacyItem(handoff, smoke, snapshot.RegistryAuditPrivacyState),
            EvidenceBackedItem(
                "Deterministic fixture",
                handoff.DeterministicFixtureBehaviorVerified,
                snapshot.DeterministicFixtureState,
                passedEvidence: "Deterministic fixture proves AB to token IDs 1,2 to token ID 4 to D through the managed GGUF path.",
                blockedEvidence: "Deterministic fixture evidence is missing or does not match AB to token IDs 1,2 to token ID 4 to D.",
                requiredFor: "Required For Managed GGUF Deterministic Fixture Evidence"),
            CoverageItem(snapshot.DesktopOwnedSourceCoveragePercent),
            RealMachineSmokeItem(snapshot)
        };

        // The overall state is resolved first because both the summary and the second findings
        // line are derived from it.
        var overallState = ResolveOverallState(items);
        return new LocalGgufManagedRuntimeAdoptionReview
        {
            OverallState = overallState,
            Summary = CreateSummary(overallState),
            Items = items,
            Findings = CreateFindings(overallState, items)
        };
    }

    private static LocalGgufManagedRuntimeAdoptionReviewItem HandoffArchiveItem(SolveliaLmRuntimeHandoffArchiveEvidence handoff)
    {
        // Acceptance and evidence text come entirely from the source handoff evidence, so this
        // item is only ever Passed or Blocked and never Pending.
        var evidence = LocalGgufManagedRuntimeSourceHandoffEvidence.Create(handoff);
        return Item(
            "Source handoff claim boundary",
            evidence.Accepted ? LocalGgufManagedRuntimeAdoptionReviewState.Passed : LocalGgufManagedRuntimeAdoptionReviewState.Blocked,
            evidence.Evidence,
            requiredFor: "Required For Managed Runtime Source Handoff Boundary");
    }

    private static LocalGgufManagedRuntimeAdoptionReviewItem CandidateBoundManagedExecutionItem(
        LocalGgufManagedRuntimeCandidateExecutionEvidence evidence)
    {
        // No mapping is applied here, so a Pending candidate state stays Pending in the review.
        return Item(
            "Candidate-bound managed execution",
            evidence.State,
            evidence.Evidence,
            requiredFor: "Required For Candidate-Bound Managed Runtime Execution Evidence");
    }

    private static LocalGgufManagedRuntimeAdoptionReviewItem RegistryAuditPrivacyItem(
        SolveliaLmRuntimeHandoffArchiveEvidence handoff,
        LocalGgufSmokeTestEvidencePacket smoke,
        LocalGgufManagedRuntimeAdoptionReviewState scaffoldState)
    {
        // Privacy passes only when the handoff reports passing privacy evidence and none of the
        // four registry or latest-worker prompt/generated-text persistence flags is set. Any
        // single persisted flag blocks the item, whatever the scaffold state is.
        var privacyEvidencePassed = handoff.PrivacyEvidencePassed &&
                                    !smoke.RegistryPromptTextPersisted &&
                                    !smoke.RegistryGeneratedTextPersisted &&
                                    !smoke.LatestWorkerPromptTextPersisted &&
                                    !smoke.LatestWorkerGeneratedTextPersisted;
        return EvidenceBackedItem(
            "Registry and audit privacy",
            privacyEvidencePassed,
            scaffoldState,
            passedEvidence: "Registry and audit artifacts contain no prompt text or generated text.",
            blockedEvidence: "Registry or audit privacy evidence indicates prompt/generated-text persistence.",
            requiredFor: "Required For Managed Worker Registry And Audit Privacy");
    }

    private static LocalGgufManagedRuntimeAdoptionReviewItem CoverageItem(decimal desktopOwnedSourceCoveragePercent)
    {
        // Decimal comparison avoids binary rounding. For example, 93.456 passes and is shown as
        // "93.46" by the "0.##" format, while 92.5 is blocked and shown as "92.5".
        var passed = desktopOwnedSourceCoveragePercent >= CoverageFloorPercent;
        return Item(
            "Desktop owned-source coverage",
            passed ? LocalGgufManagedRuntimeAdoptionReviewState.Passed : LocalGgufManagedRuntimeAdoptionReviewState.Blocked,
            passed
                ? $"Desktop owned-source coverage is {desktopOwnedSourceCoveragePercent.ToString("0.##", CultureInfo.InvariantCulture)} percent, which satisfies the {CoverageFloorPercent.ToString(CultureInfo.InvariantCulture)} percent gate."
                : $"Desktop owned-source coverage is {desktopOwnedSourceCoveragePercent.ToString("0.##", CultureInfo.InvariantCulture)} percent, which does not satisfy the {CoverageFloorPercent.ToString(CultureInfo.InvariantCulture)} percent gate.",
            requiredFor: "Required For Desktop Coverage Gate");
    }

    private static LocalGgufManagedRuntimeAdoptionReviewItem RealMachineSmokeItem(LocalGgufManagedRuntimeAdoptionEvidenceSnapshot snapshot)
    {
        // A blocked smoke packet is checked first, so it blocks this item even when an export and
        // a valid hash are present.
        if (snapshot.SmokePacket.OverallState == LocalGgufSmokeTestEvidenceState.Blocked)
        {
            return Item(
                "Real-machine GGUF smoke packet",
                LocalGgufManagedRuntimeAdoptionReviewState.Blocked,
                "Real-machine GGUF smoke packet is blocked by local smoke evidence.",
                requiredFor: "Required For Real-Machine GGUF Smoke Evidence");
        }

        // Once an export is claimed, the hash must be well-formed. An exported packet with a
        // malformed or empty hash becomes Blocked rather than Pending.
        if (snapshot.RealMachineSmokePacketExported && !IsSha256(snapshot.SmokePacketSha256))
        {
            return Item(
                "Real-machine GGUF smoke packet",
                LocalGgufManagedRuntimeAdoptionReviewState.Blocked,
                "Exported GGUF smoke packet SHA-256 evidence is missing or malformed.",
                requiredFor: "Required For Real-Machine GGUF Smoke Evidence");
        }

        // Reaching this point means any exported packet has a valid hash, so the result is Pending
        // unless the packet was exported and its smoke state is Passed. For example, a packet that
        // is not exported but has a Passed smoke state stays Pending.
        var passed = snapshot.RealMachineSmokePacketExported &&
                     snapshot.SmokePacket.OverallState == LocalGgufSmokeTestEvidenceState.Passed &&
                     IsSha256(snapshot.SmokePacketSha256);
        return Item(
            "Real-machine GGUF smoke packet",
            passed ? LocalGgufManagedRuntimeAdoptionReviewState.Passed : LocalGgufManagedRuntimeAdoptionReviewState.Pending,
            passed
                ? $"Exported real-machine GGUF smoke packet passed with SHA-256 {snapshot.SmokePacketSha256}."
                : "Real-machine GGUF smoke packet export is still required.",
            requiredFor: "Required For Real-Machine GGUF Smoke Evidence");
    }

    private static LocalGgufManagedRuntimeAdoptionReviewItem EvidenceBackedItem(
        string displayName,
        bool sourceEvidencePassed,
        LocalGgufManagedRuntimeAdoptionReviewState scaffoldState,
        string passedEvidence,
        string blockedEvidence,
        string requiredFor)
    {
        // A failed source check wins over the scaffold state, so the result is Blocked with
        // blockedEvidence even if the scaffold reports Passed.
        if (!sourceEvidencePassed)
        {
            return Item(
                displayName,
                LocalGgufManagedRuntimeAdoptionReviewState.Blocked,
                blockedEvidence,
                requiredFor);
        }

        // Passed and Blocked scaffold states are kept with their matching text. Any other value
        // becomes Pending with generated text, for example "Deterministic fixture scaffold
        // evidence is still required."
        return scaffoldState switch
        {
            LocalGgufManagedRuntimeAdoptionReviewState.Passed => Item(
                displayName,
                scaffoldState,
                passedEvidence,
                requiredFor),
            LocalGgufManagedRuntimeAdoptionReviewState.Blocked => Item(
                displayName,
                scaffoldState,
                blockedEvidence,
                requiredFor),
            _ => Item(
                displayName,
                LocalGgufManagedRuntimeAdoptionReviewState.Pending,
                $"{displayName} scaffold evidence is still required.",
                requiredFor)
        };
    }

    /// <summary>
    /// Every item built here is marked as blocking production adoption, so ResolveOverallState's
    /// filter keeps every item that Create produces.
    /// </summary>
    private static LocalGgufManagedRuntimeAdoptionReviewItem Item(
        string displayName,
        LocalGgufManagedRuntimeAdoptionReviewState state,
        string evidence,
        string requiredFor) => new()
    {
        DisplayName = displayName,
        State = state,
        Evidence = evidence,
        RequiredFor = requiredFor,
        BlocksProductionAdoption = true
    };

    /// <summary>
    /// Precedence is Blocked, then Pending, then Passed. One blocked item makes the whole review
    /// Blocked even when others are still pending. An empty item list would resolve to Passed, but
    /// Create always supplies thirteen items.
    /// </summary>
    private static LocalGgufManagedRuntimeAdoptionReviewState ResolveOverallState(
        IReadOnlyList<LocalGgufManagedRuntimeAdoptionReviewItem> items)
    {
        // The list is materialized once so the two Any scans below do not re-run the filter.
        var blockingItems = items.Where(static item => item.BlocksProductionAdoption).ToList();
        if (blockingItems.Any(static item => item.State == LocalGgufManagedRuntimeAdoptionReviewState.Blocked))
        {
            return LocalGgufManagedRuntimeAdoptionReviewState.Blocked;
        }

        return blockingItems.Any(static item => item.State == LocalGgufManagedRuntimeAdoptionReviewState.Pending)
            ? LocalGgufManagedRuntimeAdoptionReviewState.Pending
            : LocalGgufManagedRuntimeAdoptionReviewState.Passed;
    }

    private static string CreateSummary(LocalGgufManagedRuntimeAdoptionReviewState state)
    {
        // The summary is chosen only from the aggregate state. Any value other than Passed or
        // Blocked gets the pending wording.
        return state switch
        {
            LocalGgufManagedRuntimeAdoptionReviewState.Passed => "Managed GGUF runtime adoption review passed: source handoff, scaffold checks, coverage, privacy, deterministic fixture, and real-machine smoke evidence are present.",
            LocalGgufManagedRuntimeAdoptionReviewState.Blocked => "Managed GGUF runtime adoption review blocked: failing or contradictory evidence is present.",
            _ => "Managed GGUF runtime adoption review pending: real-machine smoke and scaffold-side evidence must still be completed."
        };
    }

    private static IReadOnlyList<string> CreateFindings(
        LocalGgufManagedRuntimeAdoptionReviewState state,
        IReadOnlyList<LocalGgufManagedRuntimeAdoptionReviewItem> items)
    {
        // Two fixed header lines come first. The second embeds the enum name of the aggregate
        // state, for example "Managed GGUF runtime adoption aggregate state: Pending."
        var findings = new List<string>
        {
            "Managed GGUF runtime adoption review source: GaldeVo-owned handoff archive evidence, scaffold regression evidence, coverage evidence, and real-machine GGUF smoke packet evidence.",
            $"Managed GGUF runtime adoption aggregate state: {state}."
        };

        // Each item adds one line in item order, formatted as name, state and evidence, for
        // example "Desktop owned-source coverage: Blocked - Desktop owned-source coverage is 92.5
        // percent, which does not satisfy the 93 percent gate."
        findings.AddRange(items.Select(static item => $"{item.DisplayName}: {item.State} - {item.Evidence}"));
        return findings;
    }

    private static bool IsSha256(string value)
    {
        // A valid hash is exactly 64 characters, all hexadecimal. Uri.IsHexDigit accepts both
        // upper and lower case, so mixed-case digests pass, while a 63-character or non-hex value
        // fails.
        return value.Length == 64 && value.All(Uri.IsHexDigit);
    }
}
