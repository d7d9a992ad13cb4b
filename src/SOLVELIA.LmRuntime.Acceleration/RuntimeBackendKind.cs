/*
 * Backend categories, from managed CPU through GPU APIs to external native code.
 */
namespace SOLVELIA.LmRuntime.Acceleration;

public enum RuntimeBackendKind
{
    CpuManaged,

    Accelerated,
    DirectML,
    Vulkan,
    Rocm,
    Metal,

    ExternalNative,

    Unknown,
}
