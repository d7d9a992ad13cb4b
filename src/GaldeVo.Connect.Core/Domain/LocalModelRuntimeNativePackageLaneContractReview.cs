/*
 * Reviews a native generation package-lane contract and produces an immutable verdict that pairs
 * the trimmed contract values with a list of human-readable findings. Create compares each
 * supplied value with an expected catalog value, a fixed schema constant or a wording rule. Each
 * failed check appends one finding, plus whatever findings the separate proof receipt file name
 * review returns. The contract counts as accepted only when that list ends up empty. CreateMissing
 * covers the case where no contract exists: it records just the package coordinates and one fixed
 * finding, so the result is never accepted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Every property is init-only, so a review cannot be changed once built; the two factory methods
/// are the way instances get their values.
/// </summary>
public sealed record LocalModelRuntimeNativePackageLaneContractReview
{
    /// <summary>
    /// Both schema constants must match exactly after trimming, because the comparison is ordinal:
    /// a schema differing only in letter case still produces a finding.
    /// </summary>
    private const string ExpectedProofReceiptSchema =
        "galdevo.native-generation-execution-proof.v1";
    private const string ExpectedEvidenceArtifactSchema =
        "galdevo.native-generation-execution-artifact.v1";

    /// <summary>
    /// Create sets this from the findings count alone; CreateMissing leaves it at its default of
    /// false.
    /// </summary>
    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    /// <summary>
    /// Create sets this to true, while CreateMissing leaves it false, which separates a rejected
    /// contract from an absent one.
    /// </summary>
    [Display(Name = "Contract Present")]
    public bool ContractPresent { get; init; }

    [Display(Name = "Package ID")]
    public string PackageId { get; init; } = string.Empty;

    [Display(Name = "Package Version")]
    public string PackageVersion { get; init; } = string.Empty;

    [Display(Name = "Runtime Identifier")]
    public string RuntimeIdentifier { get; init; } = string.Empty;

    [Display(Name = "Backend ID")]
    public string BackendId { get; init; } = string.Empty;

    [Display(Name = "Backend API")]
    public string BackendApiName { get; init; } = string.Empty;

    [Display(Name = "Native Asset Package Path")]
    public string NativeAssetPackagePath { get; init; } = string.Empty;

    [Display(Name = "Generation Binary File Name")]
    public string GenerationBinaryFileName { get; init; } = string.Empty;

    [Display(Name = "Generation Binary Identity")]
    public string GenerationBinaryIdentity { get; init; } = string.Empty;

    [Display(Name = "Proof Receipt File Name")]
    public string ProofReceiptFileName { get; init; } = string.Empty;

    [Display(Name = "Proof Receipt Schema")]
    public string ProofReceiptSchema { get; init; } = string.Empty;

    [Display(Name = "Evidence Artifact Schema")]
    public string EvidenceArtifactSchema { get; init; } = string.Empty;

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = string.Empty;

    [Display(Name = "Current Package State")]
    public string CurrentPackageState { get; init; } = string.Empty;

    /// <summary>
    /// The two inclusion flags are only copied onto the result; no check in Create turns their
    /// value into a finding.
    /// </summary>
    [Display(Name = "Native Generation Binary Included")]
    public bool NativeGenerationBinaryIncluded { get; init; }

    [Display(Name = "Proof Receipt Included")]
    public bool ProofReceiptIncluded { get; init; }

    [Display(Name = "Runtime Execution Authority Granted")]
    public bool RuntimeExecutionAuthorityGranted { get; init; }

    [Display(Name = "GaldeVo Production Adoption Granted")]
    public bool GaldeVoProductionAdoptionGranted { get; init; }

    [Display(Name = "Required Device Display Name Contains")]
    public string RequiredDeviceDisplayNameContains { get; init; } = string.Empty;

    /// <summary>
    /// Both capability parts stay null when not given and, like the device name fragment, are
    /// recorded without being checked.
    /// </summary>
    [Display(Name = "Required Device Compute Capability Major")]
    public int? RequiredDeviceComputeCapabilityMajor { get; init; }

    [Display(Name = "Required Device Compute Capability Minor")]
    public int? RequiredDeviceComputeCapabilityMinor { get; init; }

    [Display(Name = "Authority Boundary Closed")]
    public bool AuthorityBoundaryClosed { get; init; }

    /// <summary>
    /// Holds the evidence list after blank entries are dropped and the rest trimmed, not the list
    /// exactly as the caller passed it.
    /// </summary>
    [Display(Name = "Required Evidence")]
    public IReadOnlyList<string> RequiredEvidence { get; init; } = System.Array.Empty<string>();

    /// <summary>
    /// Findings follow the order of the checks in Create, with the proof receipt findings placed
    /// between the binary identity check and the schema checks.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = System.Array.Empty<string>();

    /// <summary>
    /// Each string is trimmed and null becomes empty, and the path is normalized the same way as in
    /// Create, so both factories report coordinates in one format.
    /// </summary>
    public static LocalModelRuntimeNativePackageLaneContractReview CreateMissing(
        string packageId,
        string packageVersion,
        string runtimeIdentifier,
        string nativeAssetPackagePath)
    {
        return new LocalModelRuntimeNativePackageLaneContractReview
        {
            PackageId = (packageId ?? string.Empty).Trim(),
            PackageVersion = (packageVersion ?? string.Empty).Trim(),
            RuntimeIdentifier = (runtimeIdentifier ?? string.Empty).Trim(),
            NativeAssetPackagePath = NormalizeNativeAssetPackagePath(nativeAssetPackagePath),
            Findings = new[]
            {
                "Runtime native package lane contract: typed backend package-lane contract is Required For native generation lane review."
            }
        };
    }

    /// <summary>
    /// Runs every check without stopping at the first failure, so a single call reports all
    /// problems at once. Expected values come first and supplied values after, in the same order as
    /// the properties they fill.
    /// </summary>
    public static LocalModelRuntimeNativePackageLaneContractReview Create(
        string expectedPackageId,
        string expectedPackageVersion,
        string expectedRuntimeIdentifier,
        string expectedNativeAssetPackagePath,
        string expectedBackendId,
        string packageId,
        string packageVersion,
        string runtimeIdentifier,
        string backendId,
        string backendApiName,
        string nativeAssetPackagePath,
        string generationBinaryFileName,
        string generationBinaryIdentity,
        string proofReceiptFileName,
        string proofReceiptSchema,
        string evidenceArtifactSchema,
        string requiredFor,
        string currentPackageState,
        bool nativeGenerationBinaryIncluded,
        bool proofReceiptIncluded,
        bool runtimeExecutionAuthorityGranted,
        bool galdeVoProductionAdoptionGranted,
        string requiredDeviceDisplayNameContains,
        int? requiredDeviceComputeCapabilityMajor,
        int? requiredDeviceComputeCapabilityMinor,
        bool authorityBoundaryClosed,
        IReadOnlyList<string> requiredEvidence)
    {
        // Only the evidence list may not be null; null strings elsewhere are treated as empty. As
        // a result, a null expected value and a blank supplied value compare as equal and raise no
        // finding.
        ArgumentNullException.ThrowIfNull(requiredEvidence);

        var expectedPackageIdentity = (expectedPackageId ?? string.Empty).Trim();
        var expectedVersion = (expectedPackageVersion ?? string.Empty).Trim();
        var expectedRuntime = (expectedRuntimeIdentifier ?? string.Empty).Trim();
        var expectedNativePath = NormalizeNativeAssetPackagePath(expectedNativeAssetPackagePath);
        var expectedBackend = (expectedBackendId ?? string.Empty).Trim();
        var normalizedPackageId = (packageId ?? string.Empty).Trim();
        var normalizedPackageVersion = (packageVersion ?? string.Empty).Trim();
        var normalizedRuntimeIdentifier = (runtimeIdentifier ?? string.Empty).Trim();
        var normalizedBackendId = (backendId ?? string.Empty).Trim();
        var normalizedBackendApiName = (backendApiName ?? string.Empty).Trim();
        var normalizedNativePath = NormalizeNativeAssetPackagePath(nativeAssetPackagePath);
        var normalizedBinaryFileName = (generationBinaryFileName ?? string.Empty).Trim();
        var normalizedBinaryIdentity = (generationBinaryIdentity ?? string.Empty).Trim();
        var normalizedProofReceiptFileName = (proofReceiptFileName ?? string.Empty).Trim();
        var normalizedProofReceiptSchema = (proofReceiptSchema ?? string.Empty).Trim();
        var normalizedEvidenceArtifactSchema = (evidenceArtifactSchema ?? string.Empty).Trim();
        var normalizedRequiredFor = (requiredFor ?? string.Empty).Trim();
        var normalizedPackageState = (currentPackageState ?? string.Empty).Trim();
        var normalizedDeviceFragment = (requiredDeviceDisplayNameContains ?? string.Empty).Trim();
        // Whitespace-only entries are removed before counting, so a list of only blanks, such as {
        // " ", "" }, fails the later check as empty instead of failing the wording check.
        var normalizedRequiredEvidence = requiredEvidence
            .Where(item => !string.IsNullOrWhiteSpace(item))
            .Select(item => item.Trim())
            .ToList();

        var findings = new List<string>();

        // The package ID, version, runtime and backend are compared ordinally, so case matters:
        // "Win-x64" does not match "win-x64".
        if (!string.Equals(normalizedPackageId, expectedPackageIdentity, StringComparison.Ordinal))
        {
            findings.Add("Runtime native package lane contract: package ID must match the GaldeVo package catalog.");
        }

        if (!string.Equals(normalizedPackageVersion, expectedVersion, StringComparison.Ordinal))
        {
            findings.Add("Runtime native package lane contract: package version must match the GaldeVo package catalog.");
        }

        if (!string.Equals(normalizedRuntimeIdentifier, expectedRuntime, StringComparison.Ordinal))
        {
            findings.Add("Runtime native package lane contract: runtime identifier must match the GaldeVo package catalog.");
        }

        if (!string.Equals(normalizedBackendId, expectedBackend, StringComparison.Ordinal))
        {
            findings.Add("Runtime native package lane contract: backend ID must match the reviewed backend.");
        }

        if (string.IsNullOrWhiteSpace(normalizedBackendApiName))
        {
            findings.Add("Runtime native package lane contract: backend API name is required.");
        }

        // The native path is the only catalog value compared case-insensitively, after both sides
        // are normalized. Given the inputs "Runtimes\Win-x64\Native" and
        // "runtimes/win-x64/native/", both become slash-ended forward-slash paths and match.
        if (!string.Equals(normalizedNativePath, expectedNativePath, StringComparison.OrdinalIgnoreCase))
        {
            findings.Add("Runtime native package lane contract: native asset path must match the GaldeVo package catalog.");
        }

        if (!IsDisplaySafeNativeBinaryFileName(normalizedBinaryFileName))
        {
            findings.Add("Runtime native package lane contract: generation binary file name must be display-safe and native-library shaped.");
        }

        // Uses the expected package and runtime but the supplied binary name. For a package Pkg,
        // runtime win-x64 and binary gen.dll, the identity must be
        // "package=Pkg;runtime=win-x64;binary=gen.dll". A wrong package ID therefore also makes
        // this check fail.
        var expectedBinaryIdentity =
            "package=" + expectedPackageIdentity +
            ";runtime=" + expectedRuntime +
            ";binary=" + normalizedBinaryFileName;
        if (!string.Equals(normalizedBinaryIdentity, expectedBinaryIdentity, StringComparison.Ordinal))
        {
            findings.Add("Runtime native package lane contract: generation binary identity must bind package ID, runtime identifier, and binary file name.");
        }

        // The proof receipt file name is checked against the expected catalog package and version,
        // not the supplied ones, and its findings are added as they come.
        var proofReceiptReview = LocalModelRuntimeNativeProofReceiptFileName.ReviewDeclared(
            expectedPackageIdentity,
            expectedVersion,
            normalizedProofReceiptFileName,
            "Runtime native package lane contract");
        findings.AddRange(proofReceiptReview.Findings);

        if (!string.Equals(normalizedProofReceiptSchema, ExpectedProofReceiptSchema, StringComparison.Ordinal))
        {
            findings.Add("Runtime native package lane contract: proof receipt schema must match the GaldeVo proof contract.");
        }

        if (!string.Equals(normalizedEvidenceArtifactSchema, ExpectedEvidenceArtifactSchema, StringComparison.Ordinal))
        {
            findings.Add("Runtime native package lane contract: evidence artifact schema must match the GaldeVo identity-only artifact contract.");
        }

        // The prefix includes a trailing space and is case-sensitive, so "Required For lane
        // review" passes while "Required For" alone or "required for review" fails.
        if (!normalizedRequiredFor.StartsWith("Required For ", StringComparison.Ordinal))
        {
            findings.Add("Runtime native package lane contract: requiredFor must use Required For wording.");
        }

        if (string.IsNullOrWhiteSpace(normalizedPackageState))
        {
            findings.Add("Runtime native package lane contract: current package state is required.");
        }

        // Either grant flag set to true is a finding, and so is an open authority boundary; an
        // accepted contract must leave both grants false and the boundary closed.
        if (runtimeExecutionAuthorityGranted)
        {
            findings.Add("Runtime native package lane contract: package state must not grant runtime execution authority.");
        }

        if (galdeVoProductionAdoptionGranted)
        {
            findings.Add("Runtime native package lane contract: package state must not grant GaldeVo production adoption.");
        }

        if (!authorityBoundaryClosed)
        {
            findings.Add("Runtime native package lane contract: authority boundary must be closed.");
        }

        // Exactly one evidence finding can appear: an empty list is reported without the wording
        // check, and otherwise any single entry lacking the "Required For " prefix raises the
        // wording finding once.
        if (normalizedRequiredEvidence.Count == 0)
        {
            findings.Add("Runtime native package lane contract: required evidence list is Required For native generation lane review.");
        }
        else if (normalizedRequiredEvidence.Any(item => !item.StartsWith("Required For ", StringComparison.Ordinal)))
        {
            findings.Add("Runtime native package lane contract: every evidence requirement must use Required For wording.");
        }

        // The result carries the normalized values, including the filtered evidence list, even
        // when checks fail, so callers can show exactly what was compared.
        return new LocalModelRuntimeNativePackageLaneContractReview
        {
            IsAccepted = findings.Count == 0,
            ContractPresent = true,
            PackageId = normalizedPackageId,
            PackageVersion = normalizedPackageVersion,
            RuntimeIdentifier = normalizedRuntimeIdentifier,
            BackendId = normalizedBackendId,
            BackendApiName = normalizedBackendApiName,
            NativeAssetPackagePath = normalizedNativePath,
            GenerationBinaryFileName = normalizedBinaryFileName,
            GenerationBinaryIdentity = normalizedBinaryIdentity,
            ProofReceiptFileName = normalizedProofReceiptFileName,
            ProofReceiptSchema = normalizedProofReceiptSchema,
            EvidenceArtifactSchema = normalizedEvidenceArtifactSchema,
            RequiredFor = normalizedRequiredFor,
            CurrentPackageState = normalizedPackageState,
            NativeGenerationBinaryIncluded = nativeGenerationBinaryIncluded,
            ProofReceiptIncluded = proofReceiptIncluded,
            RuntimeExecutionAuthorityGranted = runtimeExecutionAuthorityGranted,
            GaldeVoProductionAdoptionGranted = galdeVoProductionAdoptionGranted,
            RequiredDeviceDisplayNameContains = normalizedDeviceFragment,
            RequiredDeviceComputeCapabilityMajor = requiredDeviceComputeCapabilityMajor,
            RequiredDeviceComputeCapabilityMinor = requiredDeviceComputeCapabilityMinor,
            AuthorityBoundaryClosed = authorityBoundaryClosed,
            RequiredEvidence = normalizedRequiredEvidence,
            Findings = findings
        };
    }

    /// <summary>
    /// Trims, turns backslashes into forward slashes and adds a trailing slash, so "
    /// runtimes\win-x64\native " becomes "runtimes/win-x64/native/". Null or blank input gives an
    /// empty string with no slash, so an empty path matches only another empty path.
    /// </summary>
    private static string NormalizeNativeAssetPackagePath(string? value)
    {
        var normalized = (value ?? string.Empty).Trim().Replace('\\', '/');
        return string.IsNullOrWhiteSpace(normalized)
            ? string.Empty
            : normalized.EndsWith("/", StringComparison.Ordinal)
                ? normalized
                : normalized + "/";
    }

    /// <summary>
    /// Accepts only a bare file name, with no separators, scheme marker or control characters. The
    /// name must also equal its own Path.GetFileName result, so anything that call would strip is
    /// rejected.
    /// </summary>
    private static bool IsDisplaySafeNativeBinaryFileName(string value)
    {
        if (string.IsNullOrWhiteSpace(value) ||
            value.Contains("://", StringComparison.Ordinal) ||
            value.Contains('\\', StringComparison.Ordinal) ||
            value.Contains('/', StringComparison.Ordinal) ||
            value.Any(char.IsControl) ||
            !string.Equals(value, Path.GetFileName(value), StringComparison.Ordinal))
        {
            return false;
        }

        // The extension check ignores case, so "gen.DLL" passes, while "gen.dll.txt" fails because
        // its extension is ".txt".
        var extension = Path.GetExtension(value);
        return string.Equals(extension, ".dll", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(extension, ".so", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(extension, ".dylib", StringComparison.OrdinalIgnoreCase);
    }
}
