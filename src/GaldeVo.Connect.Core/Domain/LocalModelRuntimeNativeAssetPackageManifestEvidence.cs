/*
 * Records whether a runtime's native asset package archive is acceptable, with its identity, hash,
 * entry counts, nested generation-contract evidence and human-readable findings. Create inspects
 * the entry flags and contract evidence, appends a finding for each failed check, and sets
 * IsAccepted from a separate conjunction of the same checks. CreateMissing builds an unaccepted
 * record with one finding for when no archive is available. Candidate lists, identity text and the
 * contract match are recomputed from Entries on every read. MatchesGenerationBinaryCandidate lets
 * callers test a concrete binary's file name and hash against those candidates.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelRuntimeNativeAssetPackageManifestEvidence
{
    /// <summary>
    /// Stays false unless Create finds every check passing; CreateMissing never sets it.
    /// </summary>
    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    /// <summary>
    /// Only Create sets this to true; evidence from CreateMissing keeps the default false.
    /// </summary>
    [Display(Name = "Package Present")]
    public bool PackagePresent { get; init; }

    [Display(Name = "Package ID")]
    public string PackageId { get; init; } = string.Empty;

    [Display(Name = "Package Version")]
    public string PackageVersion { get; init; } = string.Empty;

    [Display(Name = "Package File Name")]
    public string PackageFileName { get; init; } = string.Empty;

    /// <summary>
    /// Create stores this trimmed and lower-cased, so it can be compared as text.
    /// </summary>
    [Display(Name = "Package SHA-256")]
    public string PackageSha256 { get; init; } = string.Empty;

    [Display(Name = "Runtime Identifier")]
    public string RuntimeIdentifier { get; init; } = string.Empty;

    [Display(Name = "Expected Native Asset Package Path")]
    public string ExpectedNativeAssetPackagePath { get; init; } = string.Empty;

    /// <summary>
    /// These three counts come from independent entry flags in Create, so one entry may add to more
    /// than one of them.
    /// </summary>
    [Display(Name = "Native Entry Count")]
    public int NativeEntryCount { get; init; }

    [Display(Name = "Placeholder Entry Count")]
    public int PlaceholderEntryCount { get; init; }

    [Display(Name = "Generation Binary Entry Count")]
    public int GenerationBinaryEntryCount { get; init; }

    /// <summary>
    /// Defaults to an empty instance so the pass-through properties below can read it without a
    /// null check.
    /// </summary>
    [Display(Name = "Native Generation Contract Evidence")]
    public LocalModelRuntimeNativeGenerationContractEvidence NativeGenerationContractEvidence { get; init; } = new();

    [Display(Name = "Native Generation Contract Present")]
    public bool NativeGenerationContractPresent => NativeGenerationContractEvidence.ContractPresent;

    [Display(Name = "Native Generation Contract Accepted")]
    public bool NativeGenerationContractAccepted => NativeGenerationContractEvidence.IsAccepted;

    [Display(Name = "Native Generation Contract Binary File Name")]
    public string NativeGenerationContractBinaryFileName => NativeGenerationContractEvidence.GenerationBinaryFileName;

    [Display(Name = "Native Generation Contract Binary Identity")]
    public string NativeGenerationContractBinaryIdentity => NativeGenerationContractEvidence.GenerationBinaryIdentity;

    [Display(Name = "Unsafe Entry Present")]
    public bool UnsafeEntryPresent { get; init; }

    /// <summary>
    /// Create stores the same list reference it was given.
    /// </summary>
    [Display(Name = "Entries")]
    public IReadOnlyList<LocalModelRuntimeNativeAssetPackageManifestEntry> Entries { get; init; } = [];

    /// <summary>
    /// Filters Entries again and builds a new list on each access.
    /// </summary>
    [Display(Name = "Generation Binary Candidates")]
    public IReadOnlyList<LocalModelRuntimeNativeAssetPackageManifestEntry> GenerationBinaryCandidates =>
        Entries.Where(static entry => entry.GenerationBinaryCandidate).ToList();

    /// <summary>
    /// Candidates with a null or blank identity are dropped here, so this list can be shorter than
    /// GenerationBinaryCandidates.
    /// </summary>
    [Display(Name = "Generation Binary Candidate Identities")]
    public IReadOnlyList<string> GenerationBinaryCandidateIdentities =>
        GenerationBinaryCandidates
            .Select(static entry => entry.GenerationBinaryCandidateIdentity)
            .Where(static identity => !string.IsNullOrWhiteSpace(identity))
            .ToList();

    /// <summary>
    /// For example, identities "a" and "b" give "a, b"; with none, the fixed sentence is returned
    /// instead.
    /// </summary>
    [Display(Name = "Generation Binary Candidate Identity Text")]
    public string GenerationBinaryCandidateIdentityText =>
        GenerationBinaryCandidateIdentities.Count == 0
            ? "No reviewed native generation binary candidates"
            : string.Join(", ", GenerationBinaryCandidateIdentities);

    /// <summary>
    /// Uses the same case-insensitive file-name test as Create, but reads the stored Entries and
    /// contract evidence.
    /// </summary>
    [Display(Name = "Native Generation Contract Binary Candidate Matched")]
    public bool NativeGenerationContractBinaryCandidateMatched =>
        NativeGenerationContractEvidence.IsAccepted &&
        GenerationBinaryCandidates.Any(entry => string.Equals(entry.FileName, NativeGenerationContractEvidence.GenerationBinaryFileName, System.StringComparison.OrdinalIgnoreCase));

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Reviewed Native Binary Package Manifest Evidence";

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];

    /// <summary>
    /// Unlike Create, the arguments are stored untrimmed, and exactly one finding is recorded.
    /// </summary>
    public static LocalModelRuntimeNativeAssetPackageManifestEvidence CreateMissing(
        string packageId,
        string runtimeIdentifier,
        string expectedNativeAssetPackagePath)
    {
        return new LocalModelRuntimeNativeAssetPackageManifestEvidence
        {
            PackageId = packageId,
            RuntimeIdentifier = runtimeIdentifier,
            ExpectedNativeAssetPackagePath = expectedNativeAssetPackagePath,
            NativeGenerationContractEvidence = LocalModelRuntimeNativeGenerationContractEvidence.CreateMissing(
                packageId,
                runtimeIdentifier,
                expectedNativeAssetPackagePath),
            Findings =
            [
                "Runtime native package manifest: reviewed package archive evidence is required before native generation assets can be accepted.",
            ],
        };
    }

    /// <summary>
    /// Every string argument is trimmed further down, so none may be null. findingPrefix starts
    /// each finding written here, but contract findings copied in are added as they stand.
    /// </summary>
    public static LocalModelRuntimeNativeAssetPackageManifestEvidence Create(
        string packageId,
        string packageVersion,
        string packageFileName,
        string packageSha256,
        string runtimeIdentifier,
        string expectedNativeAssetPackagePath,
        IReadOnlyList<LocalModelRuntimeNativeAssetPackageManifestEntry> entries,
        LocalModelRuntimeNativeGenerationContractEvidence? nativeGenerationContractEvidence = null,
        string findingPrefix = "Runtime native package manifest")
    {
        // Null entries fail here before any finding is built; an empty list is allowed and fails
        // the count checks instead.
        System.ArgumentNullException.ThrowIfNull(entries);

        List<string> findings = [];
        // Without supplied contract evidence, the missing-contract form built from the same
        // identifiers is used.
        var contractEvidence = nativeGenerationContractEvidence ?? LocalModelRuntimeNativeGenerationContractEvidence.CreateMissing(
            packageId,
            runtimeIdentifier,
            expectedNativeAssetPackagePath);
        // The result is kept because IsAccepted needs it again.
        var hasSafeFileName = IsDisplaySafeFileName(packageFileName);
        if (!hasSafeFileName)
        {
            findings.Add($"{findingPrefix}: package file name is required and must be display-safe.");
        }

        if (!LocalModelRuntimeNativeAssetPackageLaneAcceptance.IsSha256(packageSha256))
        {
            findings.Add($"{findingPrefix}: package archive SHA-256 evidence is required.");
        }

        var nativeEntryCount = entries.Count(entry => entry.ExpectedNativeAssetEntry);
        var placeholderEntryCount = entries.Count(entry => entry.PlaceholderAssetManifest);
        var generationBinaryEntryCount = entries.Count(entry => entry.GenerationBinaryCandidate);
        // An empty entry list gives false here, so it raises no unsafe-entry finding.
        var hasUnsafeEntry = entries.Any(entry => !entry.EntryPathAccepted);
        if (hasUnsafeEntry)
        {
            findings.Add($"{findingPrefix}: package archive contains unsafe entries.");
        }

        if (nativeEntryCount == 0)
        {
            findings.Add($"{findingPrefix}: expected native asset package path has no entries.");
        }

        if (generationBinaryEntryCount == 0)
        {
            findings.Add($"{findingPrefix}: native generation binary entry is required before package manifest evidence can pass.");
        }

        // This only fires alongside the missing-binary finding above, so a package with only
        // placeholder manifests gets both messages.
        if (placeholderEntryCount > 0 && generationBinaryEntryCount == 0)
        {
            findings.Add($"{findingPrefix}: placeholder asset manifests are not native generation binaries.");
        }

        if (!contractEvidence.ContractPresent)
        {
            findings.Add($"{findingPrefix}: native generation contract manifest is required before package manifest evidence can pass.");
        }

        // A present but rejected contract passes on its own findings. An absent one adds only the
        // single finding above.
        if (contractEvidence.ContractPresent && !contractEvidence.IsAccepted)
        {
            findings.AddRange(contractEvidence.Findings);
        }

        // File names are compared case-insensitively. For example, "Model.DLL" matches a candidate
        // named "model.dll".
        var nativeGenerationContractBinaryCandidateMatched = contractEvidence.IsAccepted &&
            entries.Any(entry => entry.GenerationBinaryCandidate &&
                string.Equals(entry.FileName, contractEvidence.GenerationBinaryFileName, System.StringComparison.OrdinalIgnoreCase));
        // Both conditions stop this message from repeating the missing-binary or contract findings
        // already recorded.
        if (generationBinaryEntryCount > 0 &&
            contractEvidence.IsAccepted &&
            !nativeGenerationContractBinaryCandidateMatched)
        {
            findings.Add(
                $"{findingPrefix}: native generation contract binary file name must match a reviewed native generation binary candidate.");
        }

        // Acceptance is worked out separately from the findings list, from the same checks. A
        // contract that is present but rejected may add no findings of its own, yet acceptance
        // still fails.
        return new LocalModelRuntimeNativeAssetPackageManifestEvidence
        {
            IsAccepted = hasSafeFileName &&
                LocalModelRuntimeNativeAssetPackageLaneAcceptance.IsSha256(packageSha256) &&
                !hasUnsafeEntry &&
                nativeEntryCount > 0 &&
                generationBinaryEntryCount > 0 &&
                contractEvidence.IsAccepted &&
                nativeGenerationContractBinaryCandidateMatched,
            PackagePresent = true,
            PackageId = packageId.Trim(),
            PackageVersion = packageVersion.Trim(),
            PackageFileName = packageFileName.Trim(),
            PackageSha256 = packageSha256.Trim().ToLowerInvariant(),
            RuntimeIdentifier = runtimeIdentifier.Trim(),
            ExpectedNativeAssetPackagePath = expectedNativeAssetPackagePath.Trim(),
            NativeEntryCount = nativeEntryCount,
            PlaceholderEntryCount = placeholderEntryCount,
            GenerationBinaryEntryCount = generationBinaryEntryCount,
            NativeGenerationContractEvidence = contractEvidence,
            UnsafeEntryPresent = hasUnsafeEntry,
            Entries = entries,
            Findings = findings,
        };
    }

    /// <summary>
    /// Null arguments become empty strings. The name is trimmed, and the hash is trimmed and
    /// lower-cased. Both are compared case-insensitively with each candidate's FileName and Sha256,
    /// and one candidate must match on both. For example, (" model.bin ", "ABC…") matches an entry
    /// with "model.bin" and "abc…".
    /// </summary>
    public bool MatchesGenerationBinaryCandidate(string? nativeBinaryFileName, string? nativeBinarySha256)
    {
        var normalizedNativeBinaryFileName = (nativeBinaryFileName ?? string.Empty).Trim();
        var normalizedNativeBinarySha256 = (nativeBinarySha256 ?? string.Empty).Trim().ToLowerInvariant();
        return GenerationBinaryCandidates.Any(entry =>
            string.Equals(entry.FileName, normalizedNativeBinaryFileName, System.StringComparison.OrdinalIgnoreCase) &&
            string.Equals(entry.Sha256, normalizedNativeBinarySha256, System.StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Rejects blank values, "://", either slash, and control characters. The final check rejects
    /// any value that Path.GetFileName would shorten, so "model.bin" passes but "lib/model.bin"
    /// does not.
    /// </summary>
    private static bool IsDisplaySafeFileName(string? value)
    {
        return !string.IsNullOrWhiteSpace(value) &&
            !value.Contains("://", System.StringComparison.Ordinal) &&
            !value.Contains('\\', System.StringComparison.Ordinal) &&
            !value.Contains('/', System.StringComparison.Ordinal) &&
            !value.Any(char.IsControl) &&
            string.Equals(value, Path.GetFileName(value), System.StringComparison.Ordinal);
    }
}
