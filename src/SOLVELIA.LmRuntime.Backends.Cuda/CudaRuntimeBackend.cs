/*
 * Declares the CUDA accelerated backend by passing a fixed identity, win-x64 and linux-x64 as
 * supported runtime identifiers, setup hints and two native generation package lanes into the
 * DiagnosticRuntimeBackend base constructor. Both lanes are contract-only and target win-x64 only,
 * so linux-x64 has no native generation lane here. A static helper builds the lanes because an
 * argument to a base constructor call cannot use instance members.
 */
using SOLVELIA.LmRuntime.Acceleration;

namespace SOLVELIA.LmRuntime.Backends.Cuda;

/// <summary>
/// Sealed, and it adds no behaviour of its own; everything it declares reaches the base class
/// through the constructor.
/// </summary>
public sealed class CudaRuntimeBackend : DiagnosticRuntimeBackend
{
    /// <summary>
    /// Used both as the backend's own ID and as each lane's backendId, which keeps them in step.
    /// Because it is const, code in other assemblies gets the value compiled in and must be rebuilt
    /// to see a change.
    /// </summary>
    public const string BackendId = "solvelia.lmruntime.cuda";

    /// <summary>
    /// Takes no parameters, so every instance carries identical settings; the lane list is rebuilt
    /// for each new instance.
    /// </summary>
    public CudaRuntimeBackend()
        : base(
            backendId: BackendId,
            kind: RuntimeBackendKind.Accelerated,
            displayName: "SOLVELIA CUDA backend",
            executionTarget: "CUDA",
            supportedRuntimeIdentifiers: [
                "win-x64",
                "linux-x64"
            ],
            diagnostics:
            [
                "Reference SOLVELIA.LmRuntime.Backends.Cuda.Native.win-x64 for modern Windows CUDA assets when available.",
                "Reference SOLVELIA.LmRuntime.Backends.Cuda.LegacyK80.win-x64 for Tesla K80 compute capability 3.7 compatibility when available."
            ],
            nativeGenerationPackageLanes: CreateNativeGenerationPackageLanes())
    {
    }

    /// <summary>
    /// Returns the two lane contracts in order: the modern Windows lane first, then the legacy
    /// lane.
    /// </summary>
    private static IReadOnlyList<NativeGenerationPackageLaneContract> CreateNativeGenerationPackageLanes()
    {
        // Resolved once from this backend's assembly and passed to both lanes, so their package
        // versions always match.
        string packageVersion = NativeGenerationPackageLaneContract.ResolvePackageVersion(typeof(CudaRuntimeBackend).Assembly);
        return
        [
            NativeGenerationPackageLaneContract.CreateContractOnly(
                packageId: "SOLVELIA.LmRuntime.Backends.Cuda.Native.win-x64",
                packageVersion: packageVersion,
                runtimeIdentifier: "win-x64",
                backendId: BackendId,
                executionTarget: "CUDA",
                binaryFileName: "solvelia-lmruntime-cuda-native-win-x64.dll",
                requirementReason: "Required For Modern Windows CUDA Native Generation Lane Readiness",
                diagnostics:
                [
                    "Required For Native Generation Binary: the package must contain the named generation binary under runtimes/win-x64/native/.",
                    "Required For Native Binary Identity: the proof receipt must bind package ID, package SHA-256, binary file name, binary SHA-256, runtime library identity, and generation execution evidence SHA-256.",
                    "Required For Runtime Device Use: GaldeVo must observe ordered terminal token evidence and runtime adapter device-use evidence before claiming GPU execution."
                ],
                "runtimes/win-x64/native/"),
            NativeGenerationPackageLaneContract.CreateContractOnly(
                packageId: "SOLVELIA.LmRuntime.Backends.Cuda.LegacyK80.win-x64",
                packageVersion: packageVersion,
                runtimeIdentifier: "win-x64",
                backendId: BackendId,
                executionTarget: "CUDA",
                binaryFileName: "solvelia-lmruntime-cuda-legacy-k80-win-x64.dll",
                requirementReason: "Required For Tesla K80 CUDA Native Generation Lane Readiness",
                diagnostics:
                [
                    "Required For Native Generation Binary: the package must contain the named Tesla K80 generation binary under runtimes/win-x64/native/.",
                    "Required For Tesla K80 Binary Identity: the proof receipt must bind package ID, package SHA-256, binary file name, binary SHA-256, runtime library identity, and generation execution evidence SHA-256.",
                    "Required For Tesla K80 Runtime Device Use: GaldeVo must observe ordered terminal token evidence and runtime adapter device-use evidence whose display-safe device name contains K80 before claiming K80 GPU execution."
                ],
                "runtimes/win-x64/native/",
                requiredDevice: new NativeGenerationRequiredDevice
                {
                    DisplayNameContains = "K80",
                    ComputeCapabilityMajor = 3,
                    ComputeCapabilityMinor = 7
                })
        ];
    }
}
