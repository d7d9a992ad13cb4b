/*
 * Judges whether a runtime backend inventory item is ready for native GPU generation, and records
 * the result as an immutable set of flags, per-lane counts and findings. Create reads the
 * backend's own flags and native asset state, counts its package lanes by each kind of evidence
 * they carry, and copies readiness details from the one lane that matches a fixed package ID.
 * Findings gather the lanes' own manifest and generation asset findings first, then the
 * backend-level checks, and are filtered and deduplicated at the end. IsAcceptedNativeAssetState
 * is the single test of a state against the accepted set, used by Create and open to other
 * callers.
 */
using System.ComponentModel.DataAnnotations;
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Every property is init-only and is filled by Create; the only values not read from a backend are
/// the defaults, which are what a null backend produces: every flag false, every count zero and the
/// fixed lane's readiness state "missing".
/// </summary>
public sealed record LocalModelRuntimeNativeGenerationAssetAcceptance
{
    /// <summary>
    /// The comparer ignores case, so "Ready" and "LOADED" match; leading and trailing spaces are
    /// trimmed by IsAcceptedNativeAssetState before the lookup, not by the set itself.
    /// </summary>
    public static readonly IReadOnlySet<string> AcceptedNativeAssetStates =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "loaded",
            "ready",
            "reviewed",
            "reviewed-generation-assets-present"
        };

    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    [Display(Name = "Backend Present")]
    public bool BackendPresent { get; init; }

    [Display(Name = "Backend Selectable")]
    public bool BackendSelectable { get; init; }

    [Display(Name = "Backend Supports GPU Execution")]
    public bool BackendSupportsGpuExecution { get; init; }

    [Display(Name = "Native Asset State")]
    public string NativeAssetState { get; init; } = string.Empty;

    [Display(Name = "Native Asset State Accepted")]
    public bool NativeAssetStateAccepted { get; init; }

    [Display(Name = "Native Asset Package Lane Count")]
    public int NativeAssetPackageLaneCount { get; init; }

    [Display(Name = "Accepted Native Asset Package Lane Count")]
    public int AcceptedNativeAssetPackageLaneCount { get; init; }

    /// <summary>
    /// Derived from the count rather than stored, so it cannot drift from
    /// AcceptedNativeAssetPackageLaneCount.
    /// </summary>
    [Display(Name = "Accepted Native Asset Package Lane Present")]
    public bool AcceptedNativeAssetPackageLanePresent => AcceptedNativeAssetPackageLaneCount > 0;

    [Display(Name = "Package Manifest Lane Binding Accepted Native Asset Package Lane Count")]
    public int PackageManifestLaneBindingAcceptedNativeAssetPackageLaneCount { get; init; }

    [Display(Name = "Generation Asset Lane Binding Accepted Native Asset Package Lane Count")]
    public int GenerationAssetLaneBindingAcceptedNativeAssetPackageLaneCount { get; init; }

    [Display(Name = "Lane Identity Binding Accepted Native Asset Package Lane Count")]
    public int LaneIdentityBindingAcceptedNativeAssetPackageLaneCount { get; init; }

    /// <summary>
    /// True only when at least one single lane has both its manifest binding and its generation
    /// asset binding accepted.
    /// </summary>
    [Display(Name = "Lane Identity Binding Accepted")]
    public bool LaneIdentityBindingAccepted => LaneIdentityBindingAcceptedNativeAssetPackageLaneCount > 0;

    [Display(Name = "Proof Receipt Present Native Asset Package Lane Count")]
    public int ProofReceiptPresentNativeAssetPackageLaneCount { get; init; }

    [Display(Name = "Proof Receipt Identity Accepted Native Asset Package Lane Count")]
    public int ProofReceiptIdentityAcceptedNativeAssetPackageLaneCount { get; init; }

    /// <summary>
    /// True only when some lane has both accepted generation assets and an accepted proof receipt
    /// identity.
    /// </summary>
    [Display(Name = "Proof Receipt Identity Accepted")]
    public bool ProofReceiptIdentityAccepted => ProofReceiptIdentityAcceptedNativeAssetPackageLaneCount > 0;

    [Display(Name = "Package Lane Readiness Accepted Native Asset Package Lane Count")]
    public int PackageLaneReadinessAcceptedNativeAssetPackageLaneCount { get; init; }

    [Display(Name = "Package Lane Readiness Accepted")]
    public bool PackageLaneReadinessAccepted => PackageLaneReadinessAcceptedNativeAssetPackageLaneCount > 0;

    /// <summary>
    /// Stays "missing" both when the backend is null and when no lane carries the fixed package ID.
    /// </summary>
    [Display(Name = "Tesla K80 Package Lane Readiness State")]
    public string TeslaK80PackageLaneReadinessState { get; init; } = "missing";

    [Display(Name = "Tesla K80 Package Lane Readiness Accepted")]
    public bool TeslaK80PackageLaneReadinessAccepted { get; init; }

    [Display(Name = "Tesla K80 Package Lane Proof Receipt Identity")]
    public string TeslaK80PackageLaneProofReceiptIdentity { get; init; } = string.Empty;

    [Display(Name = "Tesla K80 Package Lane Evidence Identity")]
    public string TeslaK80PackageLaneEvidenceIdentity { get; init; } = string.Empty;

    [Display(Name = "Tesla K80 Package Lane Generation Binary Candidate Identity Text")]
    public string TeslaK80PackageLaneGenerationBinaryCandidateIdentityText { get; init; } = string.Empty;

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Local GPU Generation Asset Acceptance";

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// All findings begin with findingPrefix, so callers can tell this check's messages apart when
    /// several reports are merged.
    /// </summary>
    public static LocalModelRuntimeNativeGenerationAssetAcceptance Create(
        LocalModelRuntimeBackendInventoryItem backend,
        string findingPrefix = "Runtime native generation assets")
    {
        var findings = new List<string>();
        // A null backend yields one finding and the default record, with BackendPresent and
        // IsAccepted both false.
        if (backend is null)
        {
            findings.Add($"{findingPrefix}: reviewed backend inventory is required before native GPU generation assets can be accepted.");
            return new LocalModelRuntimeNativeGenerationAssetAcceptance
            {
                Findings = findings
            };
        }

        // The trimmed value is what gets stored in NativeAssetState and tested against the
        // accepted set.
        var nativeAssetState = backend.NativeAssetState.Trim();
        var nativeAssetStateAccepted = IsAcceptedNativeAssetState(nativeAssetState);
        var nativeAssetPackageLaneCount = backend.NativeAssetPackageLanes.Count;
        var acceptedNativeAssetPackageLaneCount = backend.NativeAssetPackageLanes
            .Count(lane => lane.GenerationAssetsAccepted);
        var packageManifestLaneBindingAcceptedNativeAssetPackageLaneCount = backend.NativeAssetPackageLanes
            .Count(lane => lane.PackageManifestLaneBindingAccepted);
        var generationAssetLaneBindingAcceptedNativeAssetPackageLaneCount = backend.NativeAssetPackageLanes
            .Count(lane => lane.GenerationAssetLaneBindingAccepted);
        // Counts lanes where both bindings hold on the same lane; one lane with only a manifest
        // binding plus another with only a generation binding gives 0 here even though each
        // separate count is 1.
        var laneIdentityBindingAcceptedNativeAssetPackageLaneCount = backend.NativeAssetPackageLanes
            .Count(lane => lane.PackageManifestLaneBindingAccepted && lane.GenerationAssetLaneBindingAccepted);
        // Counts every lane with a receipt present, whether or not its generation assets were
        // accepted.
        var proofReceiptPresentNativeAssetPackageLaneCount = backend.NativeAssetPackageLanes
            .Count(lane => lane.GenerationAssetEvidence.GenerationExecutionEvidence.ProofReceiptPresent);
        // Stricter than the count above: a lane only counts when its generation assets are
        // accepted as well as its receipt identity.
        var proofReceiptIdentityAcceptedNativeAssetPackageLaneCount = backend.NativeAssetPackageLanes
            .Count(lane =>
                lane.GenerationAssetsAccepted
                && lane.GenerationAssetEvidence.GenerationExecutionEvidence.ProofReceiptIdentityAccepted);
        var packageLaneReadinessAcceptedNativeAssetPackageLaneCount = backend.NativeAssetPackageLanes
            .Count(lane => lane.PackageLaneReadiness.IsAccepted);
        // Only the first lane with this package ID, compared case-insensitively, is used; with no
        // match every derived field falls back to "missing" or an empty string.
        var k80PackageLane = backend.NativeAssetPackageLanes.FirstOrDefault(lane =>
            string.Equals(
                lane.PackageId,
                "SOLVELIA.LmRuntime.Backends.Cuda.LegacyK80.win-x64",
                StringComparison.OrdinalIgnoreCase));
        var k80Readiness = k80PackageLane?.PackageLaneReadiness;
        // Lane findings are added before the backend-level checks below, so they come first in the
        // list.
        findings.AddRange(backend.NativeAssetPackageLanes.SelectMany(lane => lane.PackageManifestEvidence.Findings));
        findings.AddRange(backend.NativeAssetPackageLanes.SelectMany(lane => lane.GenerationAssetEvidence.Findings));

        if (!backend.SelectionAllowed)
        {
            findings.Add(
                $"{findingPrefix}: backend ID '{backend.BackendId}' must be selectable before native GPU generation assets can be accepted.");
        }

        if (!backend.SupportsGpuExecution)
        {
            findings.Add(
                $"{findingPrefix}: backend ID '{backend.BackendId}' must support GPU execution before native GPU generation assets can be accepted.");
        }

        if (!nativeAssetStateAccepted)
        {
            // The message quotes the backend's status text, not the trimmed state that was tested.
            findings.Add(
                $"{findingPrefix}: native asset state '{backend.NativeAssetStatusText}' is not accepted as reviewed generation assets.");
        }

        // With no lanes at all only this one finding is given; the per-lane stage checks below are
        // skipped because every count would be zero.
        if (nativeAssetPackageLaneCount == 0)
        {
            findings.Add(
                $"{findingPrefix}: at least one reviewed native asset package lane is required before GPU generation handoff.");
        }
        else
        {
            if (packageManifestLaneBindingAcceptedNativeAssetPackageLaneCount == 0)
            {
                findings.Add(
                    $"{findingPrefix}: at least one native asset package lane must have package manifest evidence bound to the declared lane before GPU generation handoff.");
            }

            if (generationAssetLaneBindingAcceptedNativeAssetPackageLaneCount == 0)
            {
                findings.Add(
                    $"{findingPrefix}: at least one native asset package lane must have generation asset evidence bound to the declared lane before GPU generation handoff.");
            }

            // Only reported when each binding exists on some lane but never on the same lane; if
            // either binding count is zero its own finding above already covers the gap.
            if (laneIdentityBindingAcceptedNativeAssetPackageLaneCount == 0 &&
                packageManifestLaneBindingAcceptedNativeAssetPackageLaneCount > 0 &&
                generationAssetLaneBindingAcceptedNativeAssetPackageLaneCount > 0)
            {
                findings.Add(
                    $"{findingPrefix}: at least one native asset package lane must have manifest and generation asset evidence bound to the same declared lane before GPU generation handoff.");
            }

            // The stages are chained, so only the first missing one is reported: with 2 accepted
            // lanes and 0 proof identities, only the proof receipt finding appears, even if
            // readiness is also 0.
            if (acceptedNativeAssetPackageLaneCount == 0)
            {
                findings.Add(
                    $"{findingPrefix}: at least one native asset package lane must have accepted generation assets before GPU generation handoff.");
            }
            else if (proofReceiptIdentityAcceptedNativeAssetPackageLaneCount == 0)
            {
                findings.Add(
                    $"{findingPrefix}: at least one native asset package lane must have accepted proof receipt identity before GPU generation handoff.");
            }
            else if (packageLaneReadinessAcceptedNativeAssetPackageLaneCount == 0)
            {
                findings.Add(
                    $"{findingPrefix}: at least one native asset package lane must have accepted package lane readiness before GPU generation handoff.");
            }
        }

        // IsAccepted needs the backend to be selectable and GPU-capable, an accepted asset state
        // and at least one lane with accepted readiness; the findings list is not consulted when
        // setting it.
        return new LocalModelRuntimeNativeGenerationAssetAcceptance
        {
            IsAccepted = backend.SelectionAllowed &&
                         backend.SupportsGpuExecution &&
                         nativeAssetStateAccepted &&
                         packageLaneReadinessAcceptedNativeAssetPackageLaneCount > 0,
            BackendPresent = true,
            BackendSelectable = backend.SelectionAllowed,
            BackendSupportsGpuExecution = backend.SupportsGpuExecution,
            NativeAssetState = nativeAssetState,
            NativeAssetStateAccepted = nativeAssetStateAccepted,
            NativeAssetPackageLaneCount = nativeAssetPackageLaneCount,
            AcceptedNativeAssetPackageLaneCount = acceptedNativeAssetPackageLaneCount,
            PackageManifestLaneBindingAcceptedNativeAssetPackageLaneCount =
                packageManifestLaneBindingAcceptedNativeAssetPackageLaneCount,
            GenerationAssetLaneBindingAcceptedNativeAssetPackageLaneCount =
                generationAssetLaneBindingAcceptedNativeAssetPackageLaneCount,
            LaneIdentityBindingAcceptedNativeAssetPackageLaneCount =
                laneIdentityBindingAcceptedNativeAssetPackageLaneCount,
            ProofReceiptPresentNativeAssetPackageLaneCount = proofReceiptPresentNativeAssetPackageLaneCount,
            ProofReceiptIdentityAcceptedNativeAssetPackageLaneCount =
                proofReceiptIdentityAcceptedNativeAssetPackageLaneCount,
            PackageLaneReadinessAcceptedNativeAssetPackageLaneCount =
                packageLaneReadinessAcceptedNativeAssetPackageLaneCount,
            TeslaK80PackageLaneReadinessState = k80Readiness?.ReadinessState ?? "missing",
            TeslaK80PackageLaneReadinessAccepted = k80Readiness?.IsAccepted ?? false,
            TeslaK80PackageLaneProofReceiptIdentity = k80Readiness?.ProofReceiptIdentity ?? string.Empty,
            TeslaK80PackageLaneEvidenceIdentity = k80Readiness?.PackageLaneEvidenceIdentity ?? string.Empty,
            TeslaK80PackageLaneGenerationBinaryCandidateIdentityText =
                k80Readiness?.GenerationBinaryCandidateIdentityText ?? string.Empty,
            Findings = findings
                .Where(finding => !string.IsNullOrWhiteSpace(finding))
                .Distinct(StringComparer.Ordinal)
                .ToList()
        };
    }

    /// <summary>
    /// Returns false for null, empty or whitespace-only input; otherwise trims and looks the value
    /// up case-insensitively, so " ready " is accepted and "pending" is not.
    /// </summary>
    public static bool IsAcceptedNativeAssetState(string? nativeAssetState)
    {
        return !string.IsNullOrWhiteSpace(nativeAssetState) &&
               AcceptedNativeAssetStates.Contains(nativeAssetState.Trim());
    }
}
