/*
 * Carries every input that the candidate execution evidence check reads: the runtime handoff
 * archive evidence, the real-machine smoke packet, nine review states, a coverage percentage and
 * the smoke packet's export flag and SHA-256 text. Each review state starts as Pending and the
 * coverage starts at zero. A snapshot built without initializers therefore comes out Blocked on
 * the coverage floor, unless its handoff already reports current managed execution evidence.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalGgufManagedRuntimeAdoptionEvidenceSnapshot
{
    public SolveliaLmRuntimeHandoffArchiveEvidence HandoffArchiveEvidence { get; init; } = new();

    public LocalGgufSmokeTestEvidencePacket SmokePacket { get; init; } = new();

    /// <summary>
    /// Each of these nine states is sorted by name into the blocker or pending list. Passed adds
    /// nothing, Blocked is a blocker, and any other value is pending.
    /// </summary>
    public LocalGgufManagedRuntimeAdoptionReviewState SolveliaContextMappingState { get; init; } = LocalGgufManagedRuntimeAdoptionReviewState.Pending;

    public LocalGgufManagedRuntimeAdoptionReviewState SolveliaContextFailClosedState { get; init; } = LocalGgufManagedRuntimeAdoptionReviewState.Pending;

    public LocalGgufManagedRuntimeAdoptionReviewState SessionIdentityState { get; init; } = LocalGgufManagedRuntimeAdoptionReviewState.Pending;

    public LocalGgufManagedRuntimeAdoptionReviewState JsonlSessionIdentityState { get; init; } = LocalGgufManagedRuntimeAdoptionReviewState.Pending;

    public LocalGgufManagedRuntimeAdoptionReviewState ReviewedGgufExpectationState { get; init; } = LocalGgufManagedRuntimeAdoptionReviewState.Pending;

    public LocalGgufManagedRuntimeAdoptionReviewState GeneratedTokenObservationState { get; init; } = LocalGgufManagedRuntimeAdoptionReviewState.Pending;

    public LocalGgufManagedRuntimeAdoptionReviewState CompletionTokenComparisonState { get; init; } = LocalGgufManagedRuntimeAdoptionReviewState.Pending;

    public LocalGgufManagedRuntimeAdoptionReviewState RegistryAuditPrivacyState { get; init; } = LocalGgufManagedRuntimeAdoptionReviewState.Pending;

    public LocalGgufManagedRuntimeAdoptionReviewState DeterministicFixtureState { get; init; } = LocalGgufManagedRuntimeAdoptionReviewState.Pending;

    /// <summary>
    /// Compared against an inclusive 93 percent floor. A value of 93 passes, while 92.99 or the
    /// default zero is a blocker.
    /// </summary>
    public decimal DesktopOwnedSourceCoveragePercent { get; init; }

    /// <summary>
    /// This flag and a well-formed hash are both required. If either is missing, the item is only
    /// pending, not blocking.
    /// </summary>
    public bool RealMachineSmokePacketExported { get; init; }

    /// <summary>
    /// Counts as well formed only at exactly 64 hex digits, in either letter case and with no
    /// surrounding whitespace. The empty default fails.
    /// </summary>
    public string SmokePacketSha256 { get; init; } = string.Empty;
}
