namespace SOLVELIA.LmRuntime.Acceleration;

public enum RuntimeBackendKind
{
    CpuManaged,

    Cuda,
    DirectML,
    Vulkan,
    Rocm,
    Metal,

    ExternalNative,

    /// <summary>
    /// The default Kind on results and devices when nothing has been set.
    /// </summary>
    Unknown,
}
