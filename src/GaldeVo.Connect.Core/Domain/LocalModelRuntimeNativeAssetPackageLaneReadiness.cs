/*
 * Turns a native asset package lane into a readiness verdict. Create reads the lane's contract,
 * manifest, generation asset and proof receipt evidence, and sets acceptance from three of those
 * results. It also gathers findings: first the lane's own and its contract's findings, then a
 * prefixed message for each failed check, with blanks and duplicates removed at the end. A helper
 * builds a semicolon-joined identity string from the package, runtime and candidate text.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelRuntimeNativeAssetPackageLaneReadiness
{
    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    [Display(Name = "Readiness State")]
    public string ReadinessState { get; init; } = "blocked";

    [Display(Name = "Package ID")]
    public string PackageId { get; init; } = string.Empty;

    [Display(Name = "Runtime Identifier")]
    public string RuntimeIdentifier { get; init; } = string.Empty;

    [Display(Name = "Package Manifest Accepted")]
    public bool PackageManifestAccepted { get; init; }

    [Display(Name = "Generation Assets Accepted")]
    public bool GenerationAssetsAccepted { get; init; }

    [Display(Name = "Proof Receipt Present")]
    public bool ProofReceiptPresent { get; init; }

    [Display(Name = "Proof Receipt Identity Accepted")]
    public bool ProofReceiptIdentityAccepted { get; init; }

    [Display(Name = "Proof Receipt Identity")]
    public string ProofReceiptIdentity { get; init; } = string.Empty;

    [Display(Name = "Package Lane Evidence Identity")]
    public string PackageLaneEvidenceIdentity { get; init; } = string.Empty;

    [Display(Name = "Generation Binary Candidate Identity Text")]
    public string GenerationBinaryCandidateIdentityText { get; init; } = string.Empty;

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Native Asset Package Lane Readiness";

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// The findingPrefix is prepended to every finding this method adds, so callers can label where
    /// a message came from.
    /// </summary>
    public static LocalModelRuntimeNativeAssetPackageLaneReadiness Create(
        LocalModelRuntimeNativeAssetPackageLane? lane,
        string findingPrefix = "Runtime native asset package lane readiness")
    {
        if (lane is null)
        {
            // With no lane, the result keeps every default: blocked, not accepted, empty
            // identities, and a single finding.
            return new LocalModelRuntimeNativeAssetPackageLaneReadiness
            {
                Findings = new[] { findingPrefix + ": reviewed native asset package lane is required." }
            };
        }

        var proofReceipt = lane.GenerationAssetEvidence.GenerationExecutionEvidence;
        // A receipt identity counts only when its flag is set and the text is non-blank; a true
        // flag with an identity of "  " still blocks.
        var proofIdentityAccepted = proofReceipt.ProofReceiptIdentityAccepted && !string.IsNullOrWhiteSpace(proofReceipt.ProofReceiptIdentity);
        // Acceptance rests only on the contract, generation assets and proof identity. The
        // manifest, candidate count, native asset state, lane binding and receipt-present checks
        // below add findings but do not enter this flag.
        var accepted = lane.RuntimePackageLaneContractAccepted && lane.GenerationAssetsAccepted && proofIdentityAccepted;
        // Copying into a new list lets the added findings accumulate without touching the lane's
        // own collection.
        var findings = new List<string>(lane.Findings);
        findings.AddRange(lane.RuntimePackageLaneContract.Findings);
        if (!lane.RuntimePackageLaneContractAccepted)
        {
            findings.Add(findingPrefix + ": accepted typed runtime package-lane contract is required for native package lane readiness.");
        }

        if (!lane.PackageManifestAccepted)
        {
            findings.Add(findingPrefix + ": package manifest evidence must be accepted and bound to the declared lane.");
        }

        if (lane.PackageManifestEvidence.GenerationBinaryCandidateIdentities.Count == 0)
        {
            findings.Add(findingPrefix + ": reviewed native generation binary candidate identity is required.");
        }

        if (!lane.NativeAssetStateAccepted)
        {
            findings.Add(findingPrefix + ": native asset state must indicate reviewed generation assets.");
        }

        if (!lane.GenerationAssetEvidence.IsAccepted)
        {
            findings.Add(findingPrefix + ": generation asset evidence must be accepted for the declared lane.");
        }

        if (!lane.GenerationAssetLaneBindingAccepted)
        {
            findings.Add(findingPrefix + ": generation asset evidence must be bound to the declared lane.");
        }

        if (!proofReceipt.ProofReceiptPresent)
        {
            findings.Add(findingPrefix + ": local proof receipt is required for native package lane readiness.");
        }

        if (!proofIdentityAccepted)
        {
            findings.Add(findingPrefix + ": accepted proof receipt identity is required for native package lane readiness.");
        }

        // The proof identity is exposed only when accepted and is otherwise blanked. Findings drop
        // blank entries and ordinal duplicates while keeping first-occurrence order, so a message
        // repeated by both the lane and its contract appears once.
        return new LocalModelRuntimeNativeAssetPackageLaneReadiness
        {
            IsAccepted = accepted,
            ReadinessState = accepted ? "accepted" : "blocked",
            PackageId = lane.PackageId,
            RuntimeIdentifier = lane.RuntimeIdentifier,
            PackageManifestAccepted = lane.PackageManifestAccepted,
            GenerationAssetsAccepted = lane.GenerationAssetsAccepted,
            ProofReceiptPresent = proofReceipt.ProofReceiptPresent,
            ProofReceiptIdentityAccepted = proofIdentityAccepted,
            ProofReceiptIdentity = proofIdentityAccepted ? proofReceipt.ProofReceiptIdentity : string.Empty,
            PackageLaneEvidenceIdentity = CreatePackageLaneEvidenceIdentity(lane),
            GenerationBinaryCandidateIdentityText = lane.PackageManifestEvidence.GenerationBinaryCandidateIdentityText,
            Findings = findings
                .Where(finding => !string.IsNullOrWhiteSpace(finding))
                .Distinct(StringComparer.Ordinal)
                .ToList()
        };
    }

    /// <summary>
    /// Builds a key from trimmed values. For example, package "pkg-a " with runtime "win-x64" and
    /// candidate "bin1" gives "package=pkg-a;runtime=win-x64;candidate=bin1".
    /// </summary>
    private static string CreatePackageLaneEvidenceIdentity(LocalModelRuntimeNativeAssetPackageLane lane)
    {
        var parts = new List<string>
        {
            "package=" + lane.PackageId.Trim(),
            "runtime=" + lane.RuntimeIdentifier.Trim()
        };

        var candidateText = lane.PackageManifestEvidence.GenerationBinaryCandidateIdentityText.Trim();
        // A blank candidate text leaves out the third part, so the example would yield just
        // "package=pkg-a;runtime=win-x64".
        if (!string.IsNullOrWhiteSpace(candidateText))
        {
            parts.Add("candidate=" + candidateText);
        }

        return string.Join(";", parts);
    }
}
