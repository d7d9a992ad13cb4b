/*
 * Turns a native generation contract manifest's identity fields into an immutable evidence record,
 * judged against the package, version, runtime and asset path a reviewed descriptor expects.
 * CreateMissing and CreateInvalid build records that are never accepted, each carrying one
 * finding. Create trims and normalizes every value, runs each check on its own so that all
 * failures pile up in one findings list, and sets IsAccepted only when that list ends up empty.
 * The path and file-name helpers are shared by all three factories, so stored paths always come
 * out in the same slash-terminated form.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;

/// <summary>
/// Deterministic identity-only evidence for a GaldeVo native generation contract manifest.
/// </summary>
public sealed record LocalModelRuntimeNativeGenerationContractEvidence
{
    /// <summary>
    /// Compared ordinally, so any difference in case or spelling in the manifest's schema produces
    /// a finding.
    /// </summary>
    private const string ExpectedSchema = "solvelia.lmruntime.native-generation-contract.v1";
    /// <summary>
    /// The declared proof receipt schema is trimmed and must then equal this value exactly.
    /// </summary>
    private const string ExpectedProofReceiptSchema = "galdevo.native-generation-execution-proof.v1";
    /// <summary>
    /// The declared evidence artifact schema is trimmed and must then equal this value exactly.
    /// </summary>
    private const string ExpectedEvidenceArtifactSchema = "galdevo.native-generation-execution-artifact.v1";

    /// <summary>
    /// Gets a value indicating whether the contract accepts a reviewed local native generation binary for the lane.
    /// </summary>
    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    /// <summary>
    /// Gets a value indicating whether an expected contract was present and parsed.
    /// </summary>
    [Display(Name = "Contract Present")]
    public bool ContractPresent { get; init; }

    /// <summary>
    /// Gets the contract schema identifier.
    /// </summary>
    [Display(Name = "Schema")]
    public string Schema { get; init; } = string.Empty;

    /// <summary>
    /// Gets the native package identifier.
    /// </summary>
    [Display(Name = "Package ID")]
    public string PackageId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the native package version.
    /// </summary>
    [Display(Name = "Package Version")]
    public string PackageVersion { get; init; } = string.Empty;

    /// <summary>
    /// Gets the runtime identifier that can use this contract.
    /// </summary>
    [Display(Name = "Runtime Identifier")]
    public string RuntimeIdentifier { get; init; } = string.Empty;

    /// <summary>
    /// Gets the native package asset path the contract applies to.
    /// </summary>
    [Display(Name = "Native Asset Package Path")]
    public string NativeAssetPackagePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the safe generation native binary file name.
    /// </summary>
    [Display(Name = "Generation Binary File Name")]
    public string GenerationBinaryFileName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the generation native binary identity URI.
    /// </summary>
    [Display(Name = "Generation Binary Identity")]
    public string GenerationBinaryIdentity { get; init; } = string.Empty;

    /// <summary>
    /// Gets the safe local proof receipt JSON file name.
    /// </summary>
    [Display(Name = "Proof Receipt File Name")]
    public string ProofReceiptFileName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the expected proof receipt schema identifier.
    /// </summary>
    [Display(Name = "Proof Receipt Schema")]
    public string ProofReceiptSchema { get; init; } = string.Empty;

    /// <summary>
    /// Gets the expected evidence artifact schema identifier.
    /// </summary>
    [Display(Name = "Evidence Artifact Schema")]
    public string EvidenceArtifactSchema { get; init; } = string.Empty;

    /// <summary>
    /// Gets the descriptor lane requiring this contract.
    /// </summary>
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = string.Empty;

    /// <summary>
    /// Gets a value indicating whether all authority boundary fields were explicitly closed.
    /// </summary>
    [Display(Name = "Authority Boundary Accepted")]
    public bool AuthorityBoundaryAccepted { get; init; }

    /// <summary>
    /// Gets the SHA256 hex digest of the contract bytes when parseable.
    /// </summary>
    [Display(Name = "Contract SHA-256")]
    public string? ContractSha256 { get; init; } = string.Empty;

    /// <summary>
    /// Gets deterministic findings that stop native inference promotion.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];

    /// <summary>
    /// Creates evidence for a missing native generation contract.
    /// </summary>
    public static LocalModelRuntimeNativeGenerationContractEvidence CreateMissing(
        string packageId,
        string runtimeIdentifier,
        string nativeAssetPackagePath) =>
        new()
        {
            PackageId = (packageId ?? string.Empty).Trim(),
            RuntimeIdentifier = (runtimeIdentifier ?? string.Empty).Trim(),
            NativeAssetPackagePath = NormalizeNativeAssetPackagePath(nativeAssetPackagePath),
            Findings =
            [
                "Runtime native generation contract: identity-only native generation contract manifest is required.",
            ],
        };

    /// <summary>
    /// Creates evidence for an unreadable or invalid generation contract.
    /// </summary>
    public static LocalModelRuntimeNativeGenerationContractEvidence CreateInvalid(
        string packageId,
        string runtimeIdentifier,
        string nativeAssetPackagePath,
        string? contractSha256,
        string finding) =>
        new()
        {
            ContractPresent = true,
            PackageId = (packageId ?? string.Empty).Trim(),
            RuntimeIdentifier = (runtimeIdentifier ?? string.Empty).Trim(),
            NativeAssetPackagePath = NormalizeNativeAssetPackagePath(nativeAssetPackagePath),
            ContractSha256 = (contractSha256 ?? string.Empty).Trim().ToLowerInvariant(),
            Findings = string.IsNullOrWhiteSpace(finding)
                ? ["Runtime native generation contract: contract manifest could not be parsed."]
                : [finding],
        };

    /// <summary>
    /// Validates parsed native generation contract fields against reviewed descriptor expectations.
    /// </summary>
    public static LocalModelRuntimeNativeGenerationContractEvidence Create(
        string expectedPackageId,
        string expectedPackageVersion,
        string expectedRuntimeIdentifier,
        string expectedNativeAssetPackagePath,
        string? schema,
        string? packageId,
        string? packageVersion,
        string? runtimeIdentifier,
        string? nativeAssetPackagePath,
        string? generationBinaryFileName,
        string? generationBinaryIdentity,
        string? proofReceiptFileName,
        string? proofReceiptSchema,
        string? evidenceArtifactSchema,
        string? requiredFor,
        bool authorityBoundaryAccepted,
        string? contractSha256)
    {
        // Null expectations become empty strings, so an empty expectation still matches an empty
        // or missing declared value rather than throwing.
        var expectedPackage = (expectedPackageId ?? string.Empty).Trim();
        var expectedVersion = (expectedPackageVersion ?? string.Empty).Trim();
        var expectedRuntime = (expectedRuntimeIdentifier ?? string.Empty).Trim();
        // Both paths go through the same normalizer before the comparison below, so separator
        // style and a trailing slash cannot cause a mismatch.
        var expectedPath = NormalizeNativeAssetPackagePath(expectedNativeAssetPackagePath);
        var actualPackage = (packageId ?? string.Empty).Trim();
        var actualVersion = (packageVersion ?? string.Empty).Trim();
        var actualRuntime = (runtimeIdentifier ?? string.Empty).Trim();
        var actualPath = NormalizeNativeAssetPackagePath(nativeAssetPackagePath);
        var generationBinary = (generationBinaryFileName ?? string.Empty).Trim();
        var generationIdentity = (generationBinaryIdentity ?? string.Empty).Trim();
        var proofFile = (proofReceiptFileName ?? string.Empty).Trim();
        var proofSchema = (proofReceiptSchema ?? string.Empty).Trim();
        var artifactSchema = (evidenceArtifactSchema ?? string.Empty).Trim();
        var required = (requiredFor ?? string.Empty).Trim();
        // Each check below appends to this list instead of returning early, so one call reports
        // every problem with the manifest at once.
        var findings = new List<string>();

        if (!string.Equals(schema, ExpectedSchema, StringComparison.Ordinal))
        {
            findings.Add("Runtime native generation contract: expected schema solvelia.lmruntime.native-generation-contract.v1.");
        }

        // Package ID, version and runtime are compared ordinally, so they are case-sensitive after
        // trimming, while the asset path below is not.
        if (!string.Equals(actualPackage, expectedPackage, StringComparison.Ordinal))
        {
            findings.Add("Runtime native generation contract: package ID must match the reviewed native package lane.");
        }

        if (!string.Equals(actualVersion, expectedVersion, StringComparison.Ordinal))
        {
            findings.Add("Runtime native generation contract: package version must match the reviewed native package lane.");
        }

        if (!string.Equals(actualRuntime, expectedRuntime, StringComparison.Ordinal))
        {
            findings.Add("Runtime native generation contract: runtime identifier must match the reviewed native package lane.");
        }

        // For example, a declared "Runtimes\win-x64\native" becomes "Runtimes/win-x64/native/" and
        // matches an expected "runtimes/win-x64/native/" because case is ignored here.
        if (!string.Equals(actualPath, expectedPath, StringComparison.OrdinalIgnoreCase))
        {
            findings.Add("Runtime native generation contract: native asset path must match the reviewed native package lane.");
        }

        // An empty or missing binary name fails here, and it also flows into the identity string
        // built next.
        if (!IsDisplaySafeNativeBinaryFileName(generationBinary))
        {
            findings.Add("Runtime native generation contract: generation binary file name must be display-safe and native-library shaped.");
        }

        // The package and runtime come from the expected values, but the binary comes from the
        // declared name. A declared package that differs from the expected one therefore also
        // breaks the identity check and yields a second finding. With package "Pkg", runtime
        // "win-x64" and binary "gen.dll" the required identity is
        // "package=Pkg;runtime=win-x64;binary=gen.dll".
        var expectedIdentity = $"package={expectedPackage};runtime={expectedRuntime};binary={generationBinary}";
        // The declared identity is only trimmed before this ordinal comparison, so the key order,
        // separators and case must match exactly.
        if (!string.Equals(generationIdentity, expectedIdentity, StringComparison.Ordinal))
        {
            findings.Add("Runtime native generation contract: generation binary identity must bind package ID, runtime identifier, and binary file name.");
        }

        // The receipt file name review is given the expected package and version, not the declared
        // ones, together with the same label that begins every other finding here.
        var proofReceiptFileNameEvidence = LocalModelRuntimeNativeProofReceiptFileName.ReviewDeclared(
            expectedPackage,
            expectedVersion,
            proofFile,
            "Runtime native generation contract");
        // Whatever findings that review returns join this list, so they also block acceptance.
        findings.AddRange(proofReceiptFileNameEvidence.Findings);

        if (!string.Equals(proofSchema, ExpectedProofReceiptSchema, StringComparison.Ordinal))
        {
            findings.Add("Runtime native generation contract: proof receipt schema must match the GaldeVo proof contract.");
        }

        if (!string.Equals(artifactSchema, ExpectedEvidenceArtifactSchema, StringComparison.Ordinal))
        {
            findings.Add("Runtime native generation contract: evidence artifact schema must match the GaldeVo identity-only artifact contract.");
        }

        // The prefix includes a trailing space and is case-sensitive, so "Required For" on its own
        // or "required for chat" fails.
        if (!required.StartsWith("Required For ", StringComparison.Ordinal))
        {
            findings.Add("Runtime native generation contract: requiredFor must use Required For wording.");
        }

        // This flag is taken as given, because the individual boundary fields are not passed to
        // this method.
        if (!authorityBoundaryAccepted)
        {
            findings.Add("Runtime native generation contract: all authority boundary fields must be explicitly closed.");
        }

        // Declared values are stored as normalized, not replaced with the expected ones, so a
        // rejected record still shows what the manifest actually said.
        return new LocalModelRuntimeNativeGenerationContractEvidence
        {
            IsAccepted = findings.Count == 0,
            ContractPresent = true,
            Schema = (schema ?? string.Empty).Trim(),
            PackageId = actualPackage,
            PackageVersion = actualVersion,
            RuntimeIdentifier = actualRuntime,
            NativeAssetPackagePath = actualPath,
            GenerationBinaryFileName = generationBinary,
            GenerationBinaryIdentity = generationIdentity,
            ProofReceiptFileName = proofFile,
            ProofReceiptSchema = proofSchema,
            EvidenceArtifactSchema = artifactSchema,
            RequiredFor = required,
            AuthorityBoundaryAccepted = authorityBoundaryAccepted,
            ContractSha256 = (contractSha256 ?? string.Empty).Trim().ToLowerInvariant(),
            Findings = findings,
        };
    }

    /// <summary>
    /// Null or blank input stays empty and gets no slash, so a missing path never turns into "/".
    /// </summary>
    private static string NormalizeNativeAssetPackagePath(string? value)
    {
        // Backslashes are converted before the trailing-slash test, so "a\b\" and "a/b" both end
        // up as "a/b/".
        var normalized = (value ?? string.Empty).Trim().Replace('\\', '/');
        return normalized.Length == 0
            ? string.Empty
            : normalized.EndsWith("/", StringComparison.Ordinal) ? normalized : normalized + "/";
    }

    /// <summary>
    /// Accepts only a bare file name with a native library extension. Anything with a scheme, a
    /// separator or a control character is rejected.
    /// </summary>
    private static bool IsDisplaySafeNativeBinaryFileName(string value)
    {
        // The final comparison with Path.GetFileName catches any remaining path form that the
        // platform strips, such as a drive prefix on Windows.
        if (string.IsNullOrWhiteSpace(value) ||
            value.Contains("://", StringComparison.Ordinal) ||
            value.Contains('\\', StringComparison.Ordinal) ||
            value.Contains('/', StringComparison.Ordinal) ||
            value.Any(char.IsControl) ||
            !string.Equals(value, Path.GetFileName(value), StringComparison.Ordinal))
        {
            return false;
        }

        // Path.GetExtension returns only the text after the last dot, so "libgen.so.1" yields ".1"
        // and is rejected, while "libgen.so" is accepted.
        var extension = Path.GetExtension(value);
        // The extensions are compared case-insensitively, so "gen.DLL" passes just like "gen.dll".
        return string.Equals(extension, ".dll", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(extension, ".so", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(extension, ".dylib", StringComparison.OrdinalIgnoreCase);
    }
}
