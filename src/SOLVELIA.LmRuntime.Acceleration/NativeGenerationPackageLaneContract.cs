namespace SOLVELIA.LmRuntime.Acceleration;

using System.Globalization;

/// <summary>
/// Describes the authority-closed binary-dependency lane required before future
/// GaldeVo acceleration prototypes may link or load native generation code.
/// </summary>
public sealed class NativeGenerationPackageLaneContract
{
    /// <summary>
    /// Gets or sets the stable package identifier for the native generation lane.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Package ID")]
    public string PackageId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the future NuGet package version for the lane.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Package Version")]
    public string PackageVersion { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the .NET runtime identifier this lane targets.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Runtime Identifier")]
    public string RuntimeIdentifier { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the backend id that owns this native generation lane.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Backend ID")]
    public string BackendId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the backend API name represented by the native lane.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Backend API")]
    public string BackendApiName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the package-relative native asset directory reserved for the lane.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Native Asset Package Path")]
    public string NativeAssetPackagePath { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the primary reviewed native generation binary file name.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Generation Binary File Name")]
    public string GenerationBinaryFileName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the deterministic identity used by package and host proof receipts.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Generation Binary Identity")]
    public string GenerationBinaryIdentity { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the expected package-bound proof receipt file name.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Proof Receipt File Name")]
    public string ProofReceiptFileName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the expected proof receipt schema identifier.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Proof Receipt Schema")]
    public string ProofReceiptSchema { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the stable schema id of each per-run evidence artifact,
    /// distinct from the package proof receipt identified by
    /// <see cref="ProofReceiptSchema"/>.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Evidence Artifact Schema")]
    public string EvidenceArtifactSchema { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets which authority-closed native-generation milestone requires
    /// this package lane.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Required For")]
    public string RequiredFor { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the current package state.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Current Package State")]
    public NativeGenerationPackageState CurrentPackageState { get; set; } = new();

    /// <summary>
    /// Gets or sets the optional current-device requirement for this lane.
    /// The default value carries no requirement.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Required Device")]
    public NativeGenerationRequiredDevice RequiredDevice { get; set; } = new();

    /// <summary>
    /// Gets the ordered evidence/proof requirements across the package, session,
    /// and central-claim lanes.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Required Evidence")]
    public List<string> RequiredEvidence { get; } = [];

    /// <summary>
    /// Gets or sets the authority boundary. Every grant must remain false.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Authority Boundary")]
    public NativeGenerationAuthorityBoundary AuthorityBoundary { get; set; } = NativeGenerationAuthorityBoundary.Closed();

    /// <summary>
    /// Gets whether the package lane is ready for later session/proof lanes.
    /// Contract-only packages remain not ready by construction.
    /// </summary>
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Is Package Lane Ready")]
    public bool IsPackageLaneReady =>
        CurrentPackageState.NativeGenerationBinaryIncluded &&
        CurrentPackageState.ProofReceiptIncluded &&
        !CurrentPackageState.RuntimeExecutionAuthorityGranted &&
        !CurrentPackageState.GaldeVoProductionAdoptionGranted &&
        AuthorityBoundary.IsClosed;

    /// <summary>
    /// Creates an unready contract-only package lane from package identity.
    /// </summary>
    /// <param name="packageId">Stable package identifier.</param>
    /// <param name="packageVersion">Future NuGet package version.</param>
    /// <param name="runtimeIdentifier">Lane runtime identifier.</param>
    /// <param name="backendId">Owning backend id.</param>
    /// <param name="executionTarget">Represented backend API name.</param>
    /// <param name="binaryFileName">Primary native generation binary file name.</param>
    /// <param name="requirementReason">Current readiness requirement that needs this lane.</param>
    /// <param name="diagnostics">Ordered evidence requirements.</param>
    /// <param name="nativeAssetPackagePath">Package-relative native asset directory.</param>
    /// <param name="requiredDevice">Optional device requirement; omit when the lane records none.</param>
    /// <returns>An unready package-lane contract.</returns>
    public static NativeGenerationPackageLaneContract CreateContractOnly(
        string packageId,
        string packageVersion,
        string runtimeIdentifier,
        string backendId,
        string executionTarget,
        string binaryFileName,
        string requirementReason,
        IEnumerable<string> diagnostics,
        string nativeAssetPackagePath = "runtimes/win-x64/native/",
        NativeGenerationRequiredDevice? requiredDevice = null)
    {
        // The evidence sequence is checked before the text arguments, so a null sequence is
        // reported first.
        ArgumentNullException.ThrowIfNull(diagnostics);
        var normalizedPackageId = RequiredText(packageId, nameof(packageId));
        var normalizedPackageVersion = RequiredText(packageVersion, nameof(packageVersion));
        var normalizedRuntimeIdentifier = RequiredText(runtimeIdentifier, nameof(runtimeIdentifier));
        var normalizedBackendId = RequiredText(backendId, nameof(backendId));
        var normalizedBackendApiName = RequiredText(executionTarget, nameof(executionTarget));
        var normalizedBinaryFile = RequiredText(binaryFileName, nameof(binaryFileName));
        var normalizedRequiredFor = RequiredText(requirementReason, nameof(requirementReason));
        // The default path is also validated, so an explicitly passed whitespace path throws just
        // like the other required text.
        var normalizedNativeAssetPackagePath = RequiredText(nativeAssetPackagePath, nameof(nativeAssetPackagePath));
        var contract = new NativeGenerationPackageLaneContract
        {
            PackageId = normalizedPackageId,
            PackageVersion = normalizedPackageVersion,
            RuntimeIdentifier = normalizedRuntimeIdentifier,
            BackendId = normalizedBackendId,
            BackendApiName = normalizedBackendApiName,
            NativeAssetPackagePath = normalizedNativeAssetPackagePath,
            GenerationBinaryFileName = normalizedBinaryFile,
            GenerationBinaryIdentity = CreateGenerationBinaryIdentity(normalizedPackageId, normalizedRuntimeIdentifier, normalizedBinaryFile),
            ProofReceiptFileName = CreateProofReceiptFileName(normalizedPackageId, normalizedPackageVersion),
            ProofReceiptSchema = "galdevo.native-generation-execution-proof.v1",
            EvidenceArtifactSchema = "galdevo.native-generation-execution-artifact.v1",
            RequiredFor = normalizedRequiredFor,
            CurrentPackageState = NativeGenerationPackageState.ContractOnly(),
            RequiredDevice = requiredDevice ?? new NativeGenerationRequiredDevice(),
            AuthorityBoundary = NativeGenerationAuthorityBoundary.Closed()
        };
        // Blank evidence entries are dropped, and the order of the remaining entries is kept.
        contract.RequiredEvidence.AddRange(diagnostics.Where(value => !string.IsNullOrWhiteSpace(value)));
        return contract;
    }

    /// <summary>
    /// Creates the conventional package-bound proof receipt file name.
    /// </summary>
    /// <param name="packageId">Stable package identifier.</param>
    /// <param name="packageVersion">NuGet package version.</param>
    /// <returns>Proof receipt file name.</returns>
    public static string CreateProofReceiptFileName(string packageId, string packageVersion) =>
        $"{RequiredText(packageId, nameof(packageId))}.{RequiredText(packageVersion, nameof(packageVersion))}.native-generation-execution-evidence.json";

    /// <summary>
    /// Creates the deterministic generation-binary identity string.
    /// </summary>
    /// <param name="packageId">Stable package identifier.</param>
    /// <param name="runtimeIdentifier">Runtime identifier.</param>
    /// <param name="generationBinaryFileName">Primary generation binary file name.</param>
    /// <returns>Deterministic identity string.</returns>
    public static string CreateGenerationBinaryIdentity(
        string packageId,
        string runtimeIdentifier,
        string generationBinaryFileName) =>
        $"package={RequiredText(packageId, nameof(packageId))};runtime={RequiredText(runtimeIdentifier, nameof(runtimeIdentifier))};binary={RequiredText(generationBinaryFileName, nameof(generationBinaryFileName))}";

    /// <summary>
    /// Resolves a NuGet package version from an assembly version.
    /// </summary>
    /// <param name="assembly">Package assembly.</param>
    /// <returns>Package version.</returns>
    public static string ResolvePackageVersion(System.Reflection.Assembly assembly)
    {
        // A null assembly throws, but a missing version falls back to "0.0.0" instead of failing.
        ArgumentNullException.ThrowIfNull(assembly);
        // The revision part is dropped. An undefined build number is -1 and is clamped to 0, so
        // version 2.5 gives "2.5.0".
        var version = assembly.GetName().Version;
        return version is null
            ? "0.0.0"
            : string.Create(
                CultureInfo.InvariantCulture,
                $"{version.Major}.{version.Minor}.{Math.Max(0, version.Build)}");
    }

    /// <summary>
    /// This mirrors the helper in the backend class: null throws ArgumentNullException, and empty
    /// or whitespace throws ArgumentException.
    /// </summary>
    private static string RequiredText(string value, string parameterName)
    {
        ArgumentNullException.ThrowIfNull(value);
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException("A non-empty value is required.", parameterName);
        }

        return value;
    }

}
