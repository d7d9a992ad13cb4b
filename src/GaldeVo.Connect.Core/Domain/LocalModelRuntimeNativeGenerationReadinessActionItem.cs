/*
 * Turns one native asset package lane into a flat readiness action item. Create reads the lane's
 * package lane readiness and runtime package lane contract. From the package ID and version it
 * derives the expected proof receipt and execution artifact file names. It then collects a label
 * for each unmet readiness check and copies the remaining readiness details across unchanged.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelRuntimeNativeGenerationReadinessActionItem
{
    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    [Display(Name = "Is Tesla K80 Lane")]
    public bool IsTeslaK80Lane { get; init; }

    [Display(Name = "Package ID")]
    public string PackageId { get; init; } = string.Empty;

    [Display(Name = "Package Version")]
    public string PackageVersion { get; init; } = string.Empty;

    [Display(Name = "Runtime Identifier")]
    public string RuntimeIdentifier { get; init; } = string.Empty;

    [Display(Name = "Native Asset Package Path")]
    public string NativeAssetPackagePath { get; init; } = string.Empty;

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = string.Empty;

    /// <summary>
    /// Starts as "blocked" when the record is built without Create. Create replaces it with the
    /// readiness state.
    /// </summary>
    [Display(Name = "Readiness State")]
    public string ReadinessState { get; init; } = "blocked";

    [Display(Name = "Package Manifest Accepted")]
    public bool PackageManifestAccepted { get; init; }

    [Display(Name = "Expected Native Generation Binary File Name")]
    public string ExpectedNativeGenerationBinaryFileName { get; init; } = string.Empty;

    [Display(Name = "Expected Proof Receipt File Name")]
    public string ExpectedProofReceiptFileName { get; init; } = string.Empty;

    [Display(Name = "Expected Generation Execution Artifact File Name")]
    public string ExpectedGenerationExecutionArtifactFileName { get; init; } = string.Empty;

    [Display(Name = "Generation Binary Candidate Identity Text")]
    public string GenerationBinaryCandidateIdentityText { get; init; } = string.Empty;

    [Display(Name = "Proof Receipt Present")]
    public bool ProofReceiptPresent { get; init; }

    [Display(Name = "Proof Receipt Identity Accepted")]
    public bool ProofReceiptIdentityAccepted { get; init; }

    [Display(Name = "Proof Receipt Identity")]
    public string ProofReceiptIdentity { get; init; } = string.Empty;

    [Display(Name = "Package Lane Evidence Identity")]
    public string PackageLaneEvidenceIdentity { get; init; } = string.Empty;

    /// <summary>
    /// Holds one label per failed check in Create, in the order the checks run.
    /// </summary>
    [Display(Name = "Missing Required Evidence")]
    public IReadOnlyList<string> MissingRequiredEvidence { get; init; } = [];

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];

    public static LocalModelRuntimeNativeGenerationReadinessActionItem Create(
        LocalModelRuntimeNativeAssetPackageLane lane)
    {
        // A null lane throws here, before any of its members are read.
        ArgumentNullException.ThrowIfNull(lane);

        var readiness = lane.PackageLaneReadiness;
        var contract = lane.RuntimePackageLaneContract;
        // Prefers the contract's package ID and falls back to the readiness one when the
        // contract's is blank. This value feeds only the two file names below; the PackageId
        // property copies readiness.PackageId directly.
        var packageId = string.IsNullOrWhiteSpace(contract.PackageId)
            ? readiness.PackageId
            : contract.PackageId;
        // The version comes from the contract alone, with no fallback.
        var packageVersion = contract.PackageVersion;
        var proofReceiptFileName =
            LocalModelRuntimeNativeProofReceiptFileName.CreateExpectedFileName(packageId, packageVersion);
        var generationExecutionArtifactFileName =
            LocalModelRuntimeNativeGenerationExecutionArtifactFileName.CreateExpectedFileName(
                packageId,
                packageVersion);
        var missingEvidence = new List<string>();
        if (!readiness.PackageManifestAccepted)
        {
            missingEvidence.Add("Required For Accepted Native Package Manifest");
        }

        // A blank identity text and the fixed sentence below (matched case-insensitively) both
        // count as having no reviewed binary.
        if (string.IsNullOrWhiteSpace(readiness.GenerationBinaryCandidateIdentityText) ||
            string.Equals(
                readiness.GenerationBinaryCandidateIdentityText,
                "No reviewed native generation binary candidates",
                StringComparison.OrdinalIgnoreCase))
        {
            missingEvidence.Add("Required For Reviewed Native Generation Binary");
        }

        // Presence is checked separately from identity acceptance. A readiness with neither flag
        // set therefore adds both this label and the next one.
        if (!readiness.ProofReceiptPresent)
        {
            missingEvidence.Add("Required For Native Generation Proof Receipt");
        }

        if (!readiness.ProofReceiptIdentityAccepted)
        {
            missingEvidence.Add("Required For Accepted Native Generation Proof Receipt Identity");
        }

        // Asset acceptance is checked separately from IsAccepted, which is copied as is.
        if (!readiness.GenerationAssetsAccepted)
        {
            missingEvidence.Add("Required For Native Generation Asset Acceptance");
        }

        return new LocalModelRuntimeNativeGenerationReadinessActionItem
        {
            IsAccepted = readiness.IsAccepted,
            IsTeslaK80Lane = string.Equals(
                lane.PackageId,
                "SOLVELIA.LmRuntime.Backends.Cuda.LegacyK80.win-x64",
                StringComparison.OrdinalIgnoreCase),
            PackageId = readiness.PackageId,
            PackageVersion = packageVersion,
            RuntimeIdentifier = readiness.RuntimeIdentifier,
            NativeAssetPackagePath = lane.NativeAssetPackagePath,
            RequiredFor = lane.RequiredFor,
            ReadinessState = readiness.ReadinessState,
            PackageManifestAccepted = readiness.PackageManifestAccepted,
            ExpectedNativeGenerationBinaryFileName = contract.GenerationBinaryFileName,
            ExpectedProofReceiptFileName = proofReceiptFileName,
            ExpectedGenerationExecutionArtifactFileName = generationExecutionArtifactFileName,
            GenerationBinaryCandidateIdentityText = readiness.GenerationBinaryCandidateIdentityText,
            ProofReceiptPresent = readiness.ProofReceiptPresent,
            ProofReceiptIdentityAccepted = readiness.ProofReceiptIdentityAccepted,
            ProofReceiptIdentity = readiness.ProofReceiptIdentity,
            PackageLaneEvidenceIdentity = readiness.PackageLaneEvidenceIdentity,
            MissingRequiredEvidence = missingEvidence
                .Distinct(StringComparer.Ordinal)
                .ToList(),
            Findings = readiness.Findings
        };
    }
}
