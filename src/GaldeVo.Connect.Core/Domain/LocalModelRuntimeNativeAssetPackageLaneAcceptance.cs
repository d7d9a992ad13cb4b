/*
 * Builds an immutable acceptance verdict for one native generation binary lane from four inputs:
 * the binary file name, the binary SHA-256, the runtime library identity and generation execution
 * evidence. `Create` works from a bare evidence hash. The two `CreateFromPackageManifest`
 * overloads first pick the single generation binary candidate from accepted manifest evidence. One
 * overload then builds evidence from a hash; the other checks supplied evidence against the
 * manifest and candidate identity. Every path ends in `CreateWithGenerationExecutionEvidence`,
 * which normalizes the values, checks their shape and combines all results into `IsAccepted`.
 * Findings gather as prefixed sentences with exact duplicates removed.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelRuntimeNativeAssetPackageLaneAcceptance
{
    /// <summary>
    /// Length cap for the file name and the runtime library identity, enforced by
    /// `IsDisplaySafeIdentifier`; the SHA-256 is checked separately at a fixed 64 characters.
    /// </summary>
    private const int MaximumDisplaySafeValueLength = 160;

    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    [Display(Name = "Native Binary File Name")]
    public string NativeBinaryFileName { get; init; } = string.Empty;

    [Display(Name = "Native Binary Identity Accepted")]
    public bool NativeBinaryIdentityAccepted { get; init; }

    [Display(Name = "Native Binary SHA-256")]
    public string NativeBinarySha256 { get; init; } = string.Empty;

    [Display(Name = "Native Binary SHA-256 Accepted")]
    public bool NativeBinarySha256Accepted { get; init; }

    [Display(Name = "Runtime Library Identity")]
    public string RuntimeLibraryIdentity { get; init; } = string.Empty;

    [Display(Name = "Runtime Library Identity Accepted")]
    public bool RuntimeLibraryIdentityAccepted { get; init; }

    [Display(Name = "Generation Execution Evidence SHA-256")]
    public string GenerationExecutionEvidenceSha256 { get; init; } = string.Empty;

    [Display(Name = "Generation Execution Evidence Accepted")]
    public bool GenerationExecutionEvidenceAccepted { get; init; }

    [Display(Name = "Generation Execution Evidence")]
    public LocalModelRuntimeNativeGenerationExecutionEvidence GenerationExecutionEvidence { get; init; } = new();

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Reviewed Native Generation Asset Lane Acceptance";

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Builds without a package manifest: there are no prerequisite findings, so the file name and
    /// hash are checked only for shape, not against any package entry.
    /// </summary>
    public static LocalModelRuntimeNativeAssetPackageLaneAcceptance Create(
        string nativeBinaryFileName,
        string nativeBinarySha256,
        string runtimeLibraryIdentity,
        string generationExecutionEvidenceSha256,
        string findingPrefix = "Runtime native asset lane acceptance")
    {
        // Unbound evidence is built from the hash alone and is not tied to any package identity.
        var generationExecutionEvidence = LocalModelRuntimeNativeGenerationExecutionEvidence.CreateUnbound(
            generationExecutionEvidenceSha256,
            findingPrefix);

        return CreateWithGenerationExecutionEvidence(
            nativeBinaryFileName,
            nativeBinarySha256,
            runtimeLibraryIdentity,
            generationExecutionEvidence,
            Array.Empty<string>(),
            findingPrefix);
    }

    /// <summary>
    /// Manifest-backed overload in which the evidence is built here from its hash, bound to the
    /// manifest and the resolved candidate.
    /// </summary>
    public static LocalModelRuntimeNativeAssetPackageLaneAcceptance CreateFromPackageManifest(
        LocalModelRuntimeNativeAssetPackageManifestEvidence manifestEvidence,
        string runtimeLibraryIdentity,
        string generationExecutionEvidenceSha256,
        string findingPrefix = "Runtime native asset lane acceptance")
    {
        ArgumentNullException.ThrowIfNull(manifestEvidence);
        // Resolution never throws on a bad manifest. It returns empty name and hash plus a
        // finding, and those empty values then also fail the shape checks downstream.
        var nativeGenerationCandidate = ResolveNativeGenerationCandidate(manifestEvidence, findingPrefix);

        var generationExecutionEvidence = LocalModelRuntimeNativeGenerationExecutionEvidence.Create(
            manifestEvidence,
            nativeGenerationCandidate.NativeBinaryFileName,
            nativeGenerationCandidate.NativeBinarySha256,
            runtimeLibraryIdentity,
            generationExecutionEvidenceSha256,
            findingPrefix);

        return CreateWithGenerationExecutionEvidence(
            nativeGenerationCandidate.NativeBinaryFileName,
            nativeGenerationCandidate.NativeBinarySha256,
            runtimeLibraryIdentity,
            generationExecutionEvidence,
            nativeGenerationCandidate.Findings,
            findingPrefix);
    }

    /// <summary>
    /// Manifest-backed overload that takes evidence built elsewhere and accepts it only if it
    /// matches this manifest and candidate.
    /// </summary>
    public static LocalModelRuntimeNativeAssetPackageLaneAcceptance CreateFromPackageManifest(
        LocalModelRuntimeNativeAssetPackageManifestEvidence manifestEvidence,
        string runtimeLibraryIdentity,
        LocalModelRuntimeNativeGenerationExecutionEvidence generationExecutionEvidence,
        string findingPrefix = "Runtime native asset lane acceptance")
    {
        ArgumentNullException.ThrowIfNull(manifestEvidence);
        ArgumentNullException.ThrowIfNull(generationExecutionEvidence);
        var nativeGenerationCandidate = ResolveNativeGenerationCandidate(manifestEvidence, findingPrefix);

        // Returns a copy of the supplied evidence whose acceptance is lowered if any identity
        // differs; the caller's instance is left unchanged.
        var projectionBoundEvidence = RequireManifestProjectionBinding(
            manifestEvidence,
            nativeGenerationCandidate.NativeBinaryFileName,
            nativeGenerationCandidate.NativeBinarySha256,
            runtimeLibraryIdentity,
            generationExecutionEvidence,
            findingPrefix);

        return CreateWithGenerationExecutionEvidence(
            nativeGenerationCandidate.NativeBinaryFileName,
            nativeGenerationCandidate.NativeBinarySha256,
            runtimeLibraryIdentity,
            projectionBoundEvidence,
            nativeGenerationCandidate.Findings,
            findingPrefix);
    }

    private static LocalModelRuntimeNativeGenerationCandidate ResolveNativeGenerationCandidate(
        LocalModelRuntimeNativeAssetPackageManifestEvidence manifestEvidence,
        string findingPrefix)
    {
        // Only entries flagged as generation binary candidates count; other package entries never
        // affect the choice.
        var nativeGenerationCandidates = manifestEvidence.Entries
            .Where(entry => entry.GenerationBinaryCandidate)
            .OrderBy(entry => entry.FullName, StringComparer.OrdinalIgnoreCase)
            .ToList();

        var findings = new List<string>();
        var nativeBinaryFileName = string.Empty;
        var nativeBinarySha256 = string.Empty;

        // An unaccepted manifest takes precedence, so the candidate count is not examined and only
        // this one finding is added.
        if (!manifestEvidence.IsAccepted)
        {
            findings.Add(findingPrefix + ": accepted package manifest evidence is required before native binary identity can be accepted.");
        }
        else if (nativeGenerationCandidates.Count == 1)
        {
            // Keeps only the last path segment, for example `runtimes/win-x64/native/gen.dll`
            // becomes `gen.dll`. The hash is taken as stored and normalized later.
            nativeBinaryFileName = Path.GetFileName(nativeGenerationCandidates[0].FullName);
            nativeBinarySha256 = nativeGenerationCandidates[0].Sha256;
        }
        else
        {
            // Covers both zero and two or more candidates; no candidate is picked in either case.
            findings.Add(findingPrefix + ": exactly one reviewed native generation binary candidate is required before native binary identity can be accepted.");
        }

        return new LocalModelRuntimeNativeGenerationCandidate(
            nativeBinaryFileName,
            nativeBinarySha256,
            findings);
    }

    private static LocalModelRuntimeNativeGenerationExecutionEvidence RequireManifestProjectionBinding(
        LocalModelRuntimeNativeAssetPackageManifestEvidence manifestEvidence,
        string nativeBinaryFileName,
        string nativeBinarySha256,
        string runtimeLibraryIdentity,
        LocalModelRuntimeNativeGenerationExecutionEvidence generationExecutionEvidence,
        string findingPrefix)
    {
        // Only the caller's identity is trimmed; the evidence's own value is compared as stored,
        // ignoring case.
        var normalizedRuntimeLibraryIdentity = (runtimeLibraryIdentity ?? string.Empty).Trim();
        // Seeded with the evidence's existing findings so they survive into the copy returned
        // below.
        var findings = new List<string>(generationExecutionEvidence.Findings);
        var projectionBindingAccepted = true;

        // Each failed check clears the shared flag and records a prefixed finding. Several checks
        // can fail in one call, and every failure is recorded.
        void Reject(string finding)
        {
            projectionBindingAccepted = false;
            findings.Add(findingPrefix + ": " + finding);
        }

        // A mismatch in any one of package ID, version or package hash gives this single finding.
        if (!string.Equals(generationExecutionEvidence.PackageId, manifestEvidence.PackageId, StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(generationExecutionEvidence.PackageVersion, manifestEvidence.PackageVersion, StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(generationExecutionEvidence.PackageSha256, manifestEvidence.PackageSha256, StringComparison.OrdinalIgnoreCase))
        {
            Reject("generation execution evidence must match reviewed package identity before lane projection.");
        }

        // Compared against the untrimmed candidate values; when candidate resolution failed these
        // are empty strings, so non-empty evidence fails here.
        if (!string.Equals(generationExecutionEvidence.NativeBinaryFileName, nativeBinaryFileName, StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(generationExecutionEvidence.NativeBinarySha256, nativeBinarySha256, StringComparison.OrdinalIgnoreCase))
        {
            Reject("generation execution evidence must match reviewed native binary identity before lane projection.");
        }

        if (!string.Equals(generationExecutionEvidence.RuntimeLibraryIdentity, normalizedRuntimeLibraryIdentity, StringComparison.OrdinalIgnoreCase))
        {
            Reject("generation execution evidence runtime library identity must match the projected lane identity.");
        }

        // Acceptance can only be kept or lowered by this binding, never raised. For example,
        // evidence already rejected stays rejected even if every identity matches.
        return generationExecutionEvidence with
        {
            IsAccepted = generationExecutionEvidence.IsAccepted && projectionBindingAccepted,
            Findings = findings.Distinct(StringComparer.Ordinal).ToList()
        };
    }

    private static LocalModelRuntimeNativeAssetPackageLaneAcceptance CreateWithGenerationExecutionEvidence(
        string nativeBinaryFileName,
        string nativeBinarySha256,
        string runtimeLibraryIdentity,
        LocalModelRuntimeNativeGenerationExecutionEvidence generationExecutionEvidence,
        IReadOnlyList<string> prerequisiteFindings,
        string findingPrefix)
    {
        ArgumentNullException.ThrowIfNull(generationExecutionEvidence);
        ArgumentNullException.ThrowIfNull(prerequisiteFindings);
        // Trimming here means that surrounding whitespace never causes a rejection and is removed
        // from the stored values.
        var normalizedNativeBinaryFileName = (nativeBinaryFileName ?? string.Empty).Trim();
        // Lower-casing fixes the stored hash form, although `IsSha256` would accept either case.
        var normalizedNativeBinarySha256 = (nativeBinarySha256 ?? string.Empty).Trim().ToLowerInvariant();
        var normalizedRuntimeLibraryIdentity = (runtimeLibraryIdentity ?? string.Empty).Trim();
        var findings = new List<string>(prerequisiteFindings);

        // A null file name arrives here as an empty string and fails the non-whitespace rule.
        var nativeBinaryIdentityAccepted = IsDisplaySafeSingleFileName(normalizedNativeBinaryFileName);
        if (!nativeBinaryIdentityAccepted)
        {
            findings.Add(findingPrefix + ": native binary file name is required and must be display-safe.");
        }

        var nativeBinarySha256Accepted = IsSha256(normalizedNativeBinarySha256);
        if (!nativeBinarySha256Accepted)
        {
            findings.Add(findingPrefix + ": native binary SHA-256 evidence is required.");
        }

        var runtimeLibraryIdentityAccepted = IsDisplaySafeIdentifier(normalizedRuntimeLibraryIdentity);
        if (!runtimeLibraryIdentityAccepted)
        {
            findings.Add(findingPrefix + ": runtime library identity evidence is required and must be display-safe.");
        }

        // Evidence findings are added even when the evidence was accepted, so an accepted lane can
        // still carry findings.
        findings.AddRange(generationExecutionEvidence.Findings);

        // Prerequisite findings do not enter this expression directly. A failed candidate
        // resolution still leads to rejection because its empty name and hash fail the first two
        // checks.
        return new LocalModelRuntimeNativeAssetPackageLaneAcceptance
        {
            IsAccepted = nativeBinaryIdentityAccepted &&
                nativeBinarySha256Accepted &&
                runtimeLibraryIdentityAccepted &&
                generationExecutionEvidence.IsAccepted,
            NativeBinaryFileName = normalizedNativeBinaryFileName,
            NativeBinaryIdentityAccepted = nativeBinaryIdentityAccepted,
            NativeBinarySha256 = normalizedNativeBinarySha256,
            NativeBinarySha256Accepted = nativeBinarySha256Accepted,
            RuntimeLibraryIdentity = normalizedRuntimeLibraryIdentity,
            RuntimeLibraryIdentityAccepted = runtimeLibraryIdentityAccepted,
            GenerationExecutionEvidenceSha256 = generationExecutionEvidence.GenerationExecutionEvidenceSha256,
            GenerationExecutionEvidenceAccepted = generationExecutionEvidence.IsAccepted,
            GenerationExecutionEvidence = generationExecutionEvidence,
            Findings = findings.Distinct(StringComparer.Ordinal).ToList()
        };
    }

    /// <summary>
    /// Rejects any value carrying a path. For example, `lib/gen.dll` fails the slash test, and the
    /// `Path.GetFileName` equality also catches any separator specific to the current platform.
    /// </summary>
    private static bool IsDisplaySafeSingleFileName(string value)
    {
        return IsDisplaySafeIdentifier(value) &&
            !value.Contains('\\', StringComparison.Ordinal) &&
            !value.Contains('/', StringComparison.Ordinal) &&
            string.Equals(value, Path.GetFileName(value), StringComparison.Ordinal);
    }

    /// <summary>
    /// Requires non-blank text of at most 160 characters, with no `://` sequence and no control
    /// characters such as newline or tab.
    /// </summary>
    private static bool IsDisplaySafeIdentifier(string value)
    {
        return !string.IsNullOrWhiteSpace(value) &&
            value.Length <= MaximumDisplaySafeValueLength &&
            !value.Contains("://", StringComparison.Ordinal) &&
            !value.Any(char.IsControl);
    }

    /// <summary>
    /// Requires exactly 64 hex digits in either case. For example, a 63-character value or one
    /// containing `g` fails.
    /// </summary>
    internal static bool IsSha256(string value)
    {
        return value.Length == 64 && value.All(static character =>
            character is >= '0' and <= '9' or >= 'a' and <= 'f' or >= 'A' and <= 'F');
    }

    /// <summary>
    /// Internal carrier for the resolved name, the hash and any resolution finding, passed from
    /// candidate resolution into the factories.
    /// </summary>
    private sealed record LocalModelRuntimeNativeGenerationCandidate(
        string NativeBinaryFileName,
        string NativeBinarySha256,
        IReadOnlyList<string> Findings);
}
