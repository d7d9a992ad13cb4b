/*
 * Records whether a native generation binary and its execution-evidence hash are tied to a
 * reviewed package manifest. Each sub-check is kept as a separate accepted flag, and
 * human-readable findings explain any failure. Create normalizes its inputs, runs every check
 * against the manifest evidence, adds one finding per failed check, and sets IsAccepted only when
 * all checks pass. CreateUnbound builds a record that is never accepted and keeps only the
 * normalized execution-evidence hash. CreateProofReceiptIdentity joins validated values into one
 * delimited key, and the two private helpers decide which strings pass as identifiers or bare file
 * names.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelRuntimeNativeGenerationExecutionEvidence
{
    /// <summary>
    /// Upper length limit applied by IsDisplaySafeIdentifier, so a 160-character value passes and a
    /// 161-character value fails.
    /// </summary>
    private const int MaximumDisplaySafeValueLength = 160;

    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    [Display(Name = "Package Manifest Accepted")]
    public bool PackageManifestAccepted { get; init; }

    [Display(Name = "Package ID")]
    public string PackageId { get; init; } = string.Empty;

    [Display(Name = "Package Version")]
    public string PackageVersion { get; init; } = string.Empty;

    [Display(Name = "Package SHA-256")]
    public string PackageSha256 { get; init; } = string.Empty;

    [Display(Name = "Package Identity Accepted")]
    public bool PackageIdentityAccepted { get; init; }

    [Display(Name = "Native Binary File Name")]
    public string NativeBinaryFileName { get; init; } = string.Empty;

    [Display(Name = "Native Binary SHA-256")]
    public string NativeBinarySha256 { get; init; } = string.Empty;

    [Display(Name = "Native Binary Identity Accepted")]
    public bool NativeBinaryIdentityAccepted { get; init; }

    [Display(Name = "Native Binary Manifest Match Accepted")]
    public bool NativeBinaryManifestMatchAccepted { get; init; }

    [Display(Name = "Runtime Library Identity")]
    public string RuntimeLibraryIdentity { get; init; } = string.Empty;

    [Display(Name = "Runtime Library Identity Accepted")]
    public bool RuntimeLibraryIdentityAccepted { get; init; }

    [Display(Name = "Runtime Library Package Binding Accepted")]
    public bool RuntimeLibraryPackageBindingAccepted { get; init; }

    [Display(Name = "Generation Execution Evidence SHA-256")]
    public string GenerationExecutionEvidenceSha256 { get; init; } = string.Empty;

    [Display(Name = "Generation Execution Evidence SHA-256 Accepted")]
    public bool GenerationExecutionEvidenceSha256Accepted { get; init; }

    [Display(Name = "Generation Execution Evidence File Name")]
    public string GenerationExecutionEvidenceFileName { get; init; } = string.Empty;

    [Display(Name = "Generation Execution Evidence File Name Accepted")]
    public bool GenerationExecutionEvidenceFileNameAccepted { get; init; }

    [Display(Name = "Generation Execution Evidence Artifact Accepted")]
    public bool GenerationExecutionEvidenceArtifactAccepted { get; init; }

    [Display(Name = "Generation Execution Evidence Artifact Identity Accepted")]
    public bool GenerationExecutionEvidenceArtifactIdentityAccepted { get; init; }

    [Display(Name = "Proof Receipt Present")]
    public bool ProofReceiptPresent { get; init; }

    [Display(Name = "Proof Receipt SHA-256")]
    public string ProofReceiptSha256 { get; init; } = string.Empty;

    [Display(Name = "Proof Receipt Identity")]
    public string ProofReceiptIdentity { get; init; } = string.Empty;

    [Display(Name = "Proof Receipt Identity Accepted")]
    public bool ProofReceiptIdentityAccepted { get; init; }

    /// <summary>
    /// Create and CreateUnbound never assign this, so it keeps this default text unless an
    /// initializer or with-expression replaces it.
    /// </summary>
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Package-Bound Native Generation Execution Evidence";

    /// <summary>
    /// The factories fill this with one message per failed check, in the order the checks run. A
    /// fully accepted Create result has an empty list.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];

    /// <summary>
    /// Builds a record whose IsAccepted stays false, because no binding to a package is attempted.
    /// It always carries the package-bound finding, plus a hash finding when the hash is malformed,
    /// so callers see one or two findings.
    /// </summary>
    public static LocalModelRuntimeNativeGenerationExecutionEvidence CreateUnbound(
        string generationExecutionEvidenceSha256,
        string findingPrefix = "Runtime native generation execution evidence")
    {
        // Null becomes empty before trimming, so a null hash produces a finding instead of an
        // exception. Lower-casing lets an upper-case hex hash be stored in the same form as a
        // lower-case one.
        var normalizedGenerationExecutionEvidenceSha256 = (generationExecutionEvidenceSha256 ?? string.Empty).Trim().ToLowerInvariant();
        var findings = new List<string>();
        var hasGenerationExecutionEvidenceHash = LocalModelRuntimeNativeAssetPackageLaneAcceptance.IsSha256(normalizedGenerationExecutionEvidenceSha256);
        if (!hasGenerationExecutionEvidenceHash)
        {
            findings.Add(findingPrefix + ": generation execution evidence SHA-256 is required.");
        }

        // This finding is added regardless of the hash result, so the unbound record can never
        // appear accepted.
        findings.Add(findingPrefix + ": package-bound generation execution evidence is required.");

        return new LocalModelRuntimeNativeGenerationExecutionEvidence
        {
            GenerationExecutionEvidenceSha256 = normalizedGenerationExecutionEvidenceSha256,
            GenerationExecutionEvidenceSha256Accepted = hasGenerationExecutionEvidenceHash,
            Findings = findings
        };
    }

    /// <summary>
    /// Every check runs even after an earlier one fails, so the findings list reports all problems
    /// at once rather than only the first. IsAccepted is the conjunction of the same booleans that
    /// drive the findings.
    /// </summary>
    public static LocalModelRuntimeNativeGenerationExecutionEvidence Create(
        LocalModelRuntimeNativeAssetPackageManifestEvidence manifestEvidence,
        string nativeBinaryFileName,
        string nativeBinarySha256,
        string runtimeLibraryIdentity,
        string generationExecutionEvidenceSha256,
        string findingPrefix = "Runtime native generation execution evidence")
    {
        // Only the manifest evidence is required to be non-null; the string arguments are coerced
        // to empty and then fail their checks with findings.
        ArgumentNullException.ThrowIfNull(manifestEvidence);

        // File names and the runtime identity are only trimmed, keeping their case for the ordinal
        // file-name check. Hashes are also lower-cased so hex case does not affect comparison or
        // storage.
        var normalizedNativeBinaryFileName = (nativeBinaryFileName ?? string.Empty).Trim();
        var normalizedNativeBinarySha256 = (nativeBinarySha256 ?? string.Empty).Trim().ToLowerInvariant();
        var normalizedRuntimeLibraryIdentity = (runtimeLibraryIdentity ?? string.Empty).Trim();
        var normalizedGenerationExecutionEvidenceSha256 = (generationExecutionEvidenceSha256 ?? string.Empty).Trim().ToLowerInvariant();
        var findings = new List<string>();
        if (!manifestEvidence.IsAccepted)
        {
            findings.Add(findingPrefix + ": accepted package manifest evidence is required before generation execution evidence can be accepted.");
        }

        // These checks read the manifest values as the manifest holds them. The copies stored on
        // the record are trimmed, and the hash is also lower-cased, only at construction below.
        var hasPackageIdentity = IsDisplaySafeIdentifier(manifestEvidence.PackageId) &&
                                 IsDisplaySafeIdentifier(manifestEvidence.PackageVersion) &&
                                 LocalModelRuntimeNativeAssetPackageLaneAcceptance.IsSha256(manifestEvidence.PackageSha256);
        if (!hasPackageIdentity)
        {
            findings.Add(findingPrefix + ": reviewed package identity evidence is required.");
        }

        var hasNativeBinaryIdentity = IsDisplaySafeSingleFileName(normalizedNativeBinaryFileName) &&
                                      LocalModelRuntimeNativeAssetPackageLaneAcceptance.IsSha256(normalizedNativeBinarySha256);
        if (!hasNativeBinaryIdentity)
        {
            findings.Add(findingPrefix + ": reviewed native binary identity evidence is required.");
        }

        // Short-circuits on an unaccepted manifest, so the candidate lookup is not consulted. In
        // that case the result gets both the manifest finding and this mismatch finding.
        var matchesGenerationBinaryCandidate = manifestEvidence.IsAccepted &&
                                              manifestEvidence.MatchesGenerationBinaryCandidate(
                                                   normalizedNativeBinaryFileName,
                                                   normalizedNativeBinarySha256);
        if (!matchesGenerationBinaryCandidate)
        {
            findings.Add(findingPrefix + ": native binary identity must match a reviewed generation binary candidate in package manifest evidence.");
        }

        // The same identifier rules as package ID and version apply: non-blank, at most 160
        // characters, no "://", no control characters.
        var hasRuntimeLibraryIdentity = IsDisplaySafeIdentifier(normalizedRuntimeLibraryIdentity);
        if (!hasRuntimeLibraryIdentity)
        {
            findings.Add(findingPrefix + ": runtime library identity evidence is required and must be display-safe.");
        }

        // The runtime library identity must equal the manifest's package ID ignoring case, so
        // "Gen-Runtime" binds to "gen-runtime". If the identity already failed the display-safe
        // check, this is false too and a second finding is added.
        var runtimeMatchesPackage = hasRuntimeLibraryIdentity &&
                                    string.Equals(
                                        normalizedRuntimeLibraryIdentity,
                                        manifestEvidence.PackageId,
                                        StringComparison.OrdinalIgnoreCase);
        if (!runtimeMatchesPackage)
        {
            findings.Add(findingPrefix + ": runtime library identity must match reviewed package identity.");
        }

        // This check is independent of the manifest; a malformed evidence hash alone is enough to
        // keep IsAccepted false.
        var hasGenerationExecutionEvidenceHash = LocalModelRuntimeNativeAssetPackageLaneAcceptance.IsSha256(normalizedGenerationExecutionEvidenceSha256);
        if (!hasGenerationExecutionEvidenceHash)
        {
            findings.Add(findingPrefix + ": generation execution evidence SHA-256 is required.");
        }

        // The evidence file-name, artifact and proof-receipt members are not assigned here, so
        // they keep their defaults on the returned record.
        return new LocalModelRuntimeNativeGenerationExecutionEvidence
        {
            IsAccepted = manifestEvidence.IsAccepted &&
                         hasPackageIdentity &&
                         hasNativeBinaryIdentity &&
                         matchesGenerationBinaryCandidate &&
                         hasRuntimeLibraryIdentity &&
                         runtimeMatchesPackage &&
                         hasGenerationExecutionEvidenceHash,
            PackageManifestAccepted = manifestEvidence.IsAccepted,
            PackageId = manifestEvidence.PackageId.Trim(),
            PackageVersion = manifestEvidence.PackageVersion.Trim(),
            PackageSha256 = manifestEvidence.PackageSha256.Trim().ToLowerInvariant(),
            PackageIdentityAccepted = hasPackageIdentity,
            NativeBinaryFileName = normalizedNativeBinaryFileName,
            NativeBinarySha256 = normalizedNativeBinarySha256,
            NativeBinaryIdentityAccepted = hasNativeBinaryIdentity,
            NativeBinaryManifestMatchAccepted = matchesGenerationBinaryCandidate,
            RuntimeLibraryIdentity = normalizedRuntimeLibraryIdentity,
            RuntimeLibraryIdentityAccepted = hasRuntimeLibraryIdentity,
            RuntimeLibraryPackageBindingAccepted = runtimeMatchesPackage,
            GenerationExecutionEvidenceSha256 = normalizedGenerationExecutionEvidenceSha256,
            GenerationExecutionEvidenceSha256Accepted = hasGenerationExecutionEvidenceHash,
            Findings = findings
        };
    }

    /// <summary>
    /// Returns string.Empty when any part fails validation, so callers can treat an empty result as
    /// no identity. Otherwise it joins the trimmed values, with hashes lower-cased, as
    /// packageId|version|receiptHash|binaryName:binaryHash|evidenceName|evidenceHash. For example,
    /// "gen|1.0|&lt;hash&gt;|gen.dll:&lt;hash&gt;|run.json|&lt;hash&gt;".
    /// </summary>
    public static string CreateProofReceiptIdentity(
        string packageId,
        string packageVersion,
        string proofReceiptSha256,
        string nativeBinaryFileName,
        string nativeBinarySha256,
        string generationExecutionEvidenceFileName,
        string generationExecutionEvidenceSha256)
    {
        var normalizedPackageId = (packageId ?? string.Empty).Trim();
        var normalizedPackageVersion = (packageVersion ?? string.Empty).Trim();
        var normalizedProofReceiptSha256 = (proofReceiptSha256 ?? string.Empty).Trim().ToLowerInvariant();
        var normalizedNativeBinaryFileName = (nativeBinaryFileName ?? string.Empty).Trim();
        var normalizedNativeBinarySha256 = (nativeBinarySha256 ?? string.Empty).Trim().ToLowerInvariant();
        var normalizedGenerationExecutionEvidenceFileName = (generationExecutionEvidenceFileName ?? string.Empty).Trim();
        var normalizedGenerationExecutionEvidenceSha256 = (generationExecutionEvidenceSha256 ?? string.Empty).Trim().ToLowerInvariant();

        if (!IsDisplaySafeIdentifier(normalizedPackageId) ||
            !IsDisplaySafeIdentifier(normalizedPackageVersion) ||
            !LocalModelRuntimeNativeAssetPackageLaneAcceptance.IsSha256(normalizedProofReceiptSha256) ||
            !IsDisplaySafeSingleFileName(normalizedNativeBinaryFileName) ||
            !LocalModelRuntimeNativeAssetPackageLaneAcceptance.IsSha256(normalizedNativeBinarySha256) ||
            !IsDisplaySafeSingleFileName(normalizedGenerationExecutionEvidenceFileName) ||
            !LocalModelRuntimeNativeAssetPackageLaneAcceptance.IsSha256(normalizedGenerationExecutionEvidenceSha256))
        {
            return string.Empty;
        }

        return normalizedPackageId
               + "|"
               + normalizedPackageVersion
               + "|"
               + normalizedProofReceiptSha256
               + "|"
               + normalizedNativeBinaryFileName
               + ":"
               + normalizedNativeBinarySha256
               + "|"
               + normalizedGenerationExecutionEvidenceFileName
               + "|"
               + normalizedGenerationExecutionEvidenceSha256;
    }

    /// <summary>
    /// Accepts only a bare file name such as "gen.dll"; "bin/gen.dll" or "bin\gen.dll" fails on the
    /// separator checks. The final comparison rejects any value that Path.GetFileName would shorten
    /// on the current platform.
    /// </summary>
    private static bool IsDisplaySafeSingleFileName(string value)
    {
        return IsDisplaySafeIdentifier(value)
               && value.Contains('\\', StringComparison.Ordinal) == false
               && value.Contains('/', StringComparison.Ordinal) == false
               && string.Equals(value, Path.GetFileName(value), StringComparison.Ordinal);
    }

    private static bool IsDisplaySafeIdentifier(string value)
    {
        return string.IsNullOrWhiteSpace(value) == false
               && value.Length <= MaximumDisplaySafeValueLength
               && value.Contains("://", StringComparison.Ordinal) == false
               && value.Any(static character => char.IsControl(character)) == false;
    }
}
