/*
 * Flattened copy of a runtime offload plan for the worker protocol, with enum values carried as
 * strings. FromPlan copies every plan field one-to-one. A default-constructed instance, also
 * exposed as Empty, describes automatic preference and CPU-only mode with CPU fallback allowed, no
 * GPU eligibility or memory, empty hardware and device identifiers, and no readiness block.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalWorkerProtocolRuntimeOffload
{
    public static LocalWorkerProtocolRuntimeOffload Empty { get; } = new();

    public string Preference
    {
        get;
        init;
    } = LocalModelRuntimeOffloadPreference.Auto.ToString();

    public string Mode
    {
        get;
        init;
    } = LocalModelRuntimeOffloadMode.CpuOnly.ToString();

    public bool CpuFallbackAllowed
    {
        get;
        init;
    } = true;

    public bool GpuEligible
    {
        get;
        init;
    }

    public bool GpuMemoryRequired
    {
        get;
        init;
    }

    public long RequiredGpuMemoryBytes
    {
        get;
        init;
    }

    public long LocalGpuMemoryBytes
    {
        get;
        init;
    }

    public string HardwareProfileSource
    {
        get;
        init;
    } = string.Empty;

    public string PreferredBackendId
    {
        get;
        init;
    } = string.Empty;

    public string PreferredDeviceId
    {
        get;
        init;
    } = string.Empty;

    public bool BlocksRuntimeReadiness
    {
        get;
        init;
    }

    public static LocalWorkerProtocolRuntimeOffload FromPlan(LocalModelRuntimeOffloadPlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);

        // Enum members become their ToString names, such as "Auto" or "CpuOnly", so readers
        // compare strings, and renaming an enum member changes the value sent through the
        // protocol.
        return new LocalWorkerProtocolRuntimeOffload
        {
            Preference = plan.Preference.ToString(),
            Mode = plan.Mode.ToString(),
            CpuFallbackAllowed = plan.CpuFallbackAllowed,
            GpuEligible = plan.GpuEligible,
            GpuMemoryRequired = plan.GpuMemoryRequired,
            RequiredGpuMemoryBytes = plan.RequiredGpuMemoryBytes,
            LocalGpuMemoryBytes = plan.LocalGpuMemoryBytes,
            HardwareProfileSource = plan.HardwareProfileSource,
            PreferredBackendId = plan.PreferredBackendId,
            PreferredDeviceId = plan.PreferredDeviceId,
            BlocksRuntimeReadiness = plan.BlocksRuntimeReadiness
        };
    }
}
