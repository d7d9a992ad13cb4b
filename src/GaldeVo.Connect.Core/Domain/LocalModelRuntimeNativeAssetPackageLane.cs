/*
 * Describes a declared lane for native inference asset packages and derives its acceptance flags
 * from the nested evidence records. CreateWindowsCudaLanes builds the predefined win-x64 lanes,
 * each seeded with missing contract and manifest evidence. The binding properties compare the
 * identities in that evidence against the lane's own fields. GenerationAssetsAccepted then
 * requires the native asset state, the bound manifest and the bound generation evidence to all
 * pass. Every flag is computed on read, so replacing an evidence record with a `with` expression
 * re-evaluates acceptance without further calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Operator-visible accepted/missing evidence lane for runtime native inference asset packages.
///
/// GPU generation assets are accepted only when the native asset state is accepted, the package
/// manifest evidence is accepted and bound to this lane, and the generation asset evidence is
/// accepted and bound to this lane's package.
/// </summary>
public sealed record LocalModelRuntimeNativeAssetPackageLane
{
    /// <summary>
    /// Returns a new list on every call, holding the modern CUDA lane first and the legacy lane
    /// second; neither sets NativeAssetState or GenerationAssetEvidence, so both keep the property
    /// defaults.
    /// </summary>
    public static IReadOnlyList<LocalModelRuntimeNativeAssetPackageLane> CreateWindowsCudaLanes()
    {
        return
        [
            new LocalModelRuntimeNativeAssetPackageLane
            {
                // The package id, runtime identifier and path are repeated as literals in the
                // CreateMissing calls below. If these are edited, keep them in sync, because the
                // binding properties compare the evidence identities against these lane fields.
                PackageId = "SOLVELIA.LmRuntime.Backends.Cuda.Native.win-x64",
                RuntimeIdentifier = "win-x64",
                NativeAssetPackagePath = "runtimes/win-x64/native/",
                RequiredFor = "Required For Modern Windows CUDA Generation Assets",
                RuntimePackageLaneContract = LocalModelRuntimeNativePackageLaneContractReview.CreateMissing(
                    "SOLVELIA.LmRuntime.Backends.Cuda.Native.win-x64",
                    "3.3.29",
                    "win-x64",
                    "runtimes/win-x64/native/"),
                PackageManifestEvidence = LocalModelRuntimeNativeAssetPackageManifestEvidence.CreateMissing(
                    "SOLVELIA.LmRuntime.Backends.Cuda.Native.win-x64",
                    "win-x64",
                    "runtimes/win-x64/native/"),
                Findings =
                [
                    "Runtime native asset lane: modern CUDA package lane is declared but contains no reviewed generation binary in the current package feed.",
                    "Runtime native asset lane: package presence is not GPU generation evidence until reviewed native inference assets and terminal token evidence exist."
                ]
            },
            new LocalModelRuntimeNativeAssetPackageLane
            {
                PackageId = "SOLVELIA.LmRuntime.Backends.Cuda.LegacyK80.win-x64",
                RuntimeIdentifier = "win-x64",
                NativeAssetPackagePath = "runtimes/win-x64/native/",
                RequiredFor = "Required For Tesla K80 Legacy CUDA Generation Assets",
                RuntimePackageLaneContract = LocalModelRuntimeNativePackageLaneContractReview.CreateMissing(
                    "SOLVELIA.LmRuntime.Backends.Cuda.LegacyK80.win-x64",
                    "3.3.29",
                    "win-x64",
                    "runtimes/win-x64/native/"),
                PackageManifestEvidence = LocalModelRuntimeNativeAssetPackageManifestEvidence.CreateMissing(
                    "SOLVELIA.LmRuntime.Backends.Cuda.LegacyK80.win-x64",
                    "win-x64",
                    "runtimes/win-x64/native/"),
                Findings =
                [
                    "Runtime native asset lane: Tesla K80 legacy CUDA package lane is declared for compute capability 3.7 compatibility.",
                    "Runtime native asset lane: legacy K80 package presence is not GPU generation evidence until sm_37 native inference assets and terminal token evidence exist."
                ]
            }
        ];
    }

    [Display(Name = "Package ID")]
    public string PackageId { get; init; } = string.Empty;

    [Display(Name = "Runtime Identifier")]
    public string RuntimeIdentifier { get; init; } = string.Empty;

    [Display(Name = "Native Asset Package Path")]
    public string NativeAssetPackagePath { get; init; } = string.Empty;

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = string.Empty;

    /// <summary>
    /// This default is the state both factory lanes carry; acceptance depends on
    /// IsAcceptedNativeAssetState, not on this text.
    /// </summary>
    [Display(Name = "Native Asset State")]
    public string NativeAssetState { get; init; } = "package-lane-declared-no-generation-binary";

    [Display(Name = "Runtime Package Lane Contract")]
    public LocalModelRuntimeNativePackageLaneContractReview RuntimePackageLaneContract { get; init; } = new();

    /// <summary>
    /// Reported for display only; the contract result does not feed into GenerationAssetsAccepted.
    /// </summary>
    [Display(Name = "Runtime Package Lane Contract Accepted")]
    public bool RuntimePackageLaneContractAccepted => RuntimePackageLaneContract.IsAccepted;

    [Display(Name = "Package Manifest Evidence")]
    public LocalModelRuntimeNativeAssetPackageManifestEvidence PackageManifestEvidence { get; init; } = new();

    /// <summary>
    /// All three comparisons ignore case, and the paths are normalized first. For example, evidence
    /// path "runtimes\win-x64\native" becomes "runtimes/win-x64/native/" and matches the lane path.
    /// </summary>
    [Display(Name = "Package Manifest Lane Binding Accepted")]
    public bool PackageManifestLaneBindingAccepted =>
        string.Equals(PackageManifestEvidence.PackageId, PackageId, StringComparison.OrdinalIgnoreCase)
        && string.Equals(PackageManifestEvidence.RuntimeIdentifier, RuntimeIdentifier, StringComparison.OrdinalIgnoreCase)
        && string.Equals(
            NormalizeNativeAssetPackagePath(PackageManifestEvidence.ExpectedNativeAssetPackagePath),
            NormalizeNativeAssetPackagePath(NativeAssetPackagePath),
            StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A manifest that accepts itself but names another package, runtime or path still yields false
    /// here.
    /// </summary>
    [Display(Name = "Package Manifest Accepted")]
    public bool PackageManifestAccepted =>
        PackageManifestEvidence.IsAccepted && PackageManifestLaneBindingAccepted;

    [Display(Name = "Native Asset State Accepted")]
    public bool NativeAssetStateAccepted =>
        LocalModelRuntimeNativeGenerationAssetAcceptance.IsAcceptedNativeAssetState(NativeAssetState);

    [Display(Name = "Generation Asset Evidence")]
    public LocalModelRuntimeNativeAssetPackageLaneAcceptance GenerationAssetEvidence { get; init; } = new();

    /// <summary>
    /// Only package identity is checked: both the runtime library identity and the execution
    /// evidence's package id must equal PackageId, and runtime identifier and path are not
    /// compared.
    /// </summary>
    [Display(Name = "Generation Asset Lane Binding Accepted")]
    public bool GenerationAssetLaneBindingAccepted =>
        string.Equals(GenerationAssetEvidence.RuntimeLibraryIdentity, PackageId, StringComparison.OrdinalIgnoreCase)
        && string.Equals(GenerationAssetEvidence.GenerationExecutionEvidence.PackageId, PackageId, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Short-circuits left to right, so a rejected native asset state stops evaluation before any
    /// evidence is consulted.
    /// </summary>
    [Display(Name = "Generation Assets Accepted")]
    public bool GenerationAssetsAccepted =>
        NativeAssetStateAccepted && PackageManifestAccepted && GenerationAssetEvidence.IsAccepted && GenerationAssetLaneBindingAccepted;

    /// <summary>
    /// A new readiness object is created from this record on each read; it is not cached.
    /// </summary>
    [Display(Name = "Package Lane Readiness")]
    public LocalModelRuntimeNativeAssetPackageLaneReadiness PackageLaneReadiness =>
        LocalModelRuntimeNativeAssetPackageLaneReadiness.Create(this, "Runtime native asset package lane readiness");

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Produces the comparison form used by PackageManifestLaneBindingAccepted.
    /// </summary>
    private static string NormalizeNativeAssetPackagePath(string? value)
    {
        // Null becomes empty, and surrounding whitespace is trimmed before backslashes are turned
        // into forward slashes.
        var normalized = (value ?? string.Empty).Trim().Replace('\\', '/');
        // Blank input returns empty rather than "/", so two blank paths compare equal.
        if (string.IsNullOrWhiteSpace(normalized))
        {
            return string.Empty;
        }

        // Adds exactly one trailing slash when it is missing. For example, "a/b" becomes "a/b/"
        // and "a/b/" is unchanged, but "a/b//" keeps both slashes.
        return normalized.EndsWith("/", StringComparison.Ordinal)
            ? normalized
            : normalized + "/";
    }
}
