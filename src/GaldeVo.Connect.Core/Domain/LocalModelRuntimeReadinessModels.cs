/*
 * Runtime readiness enums: runtime kind, gate state, device use claim, offload mode and
 * preference, and local API binding. Each has explicit numeric values and is written to JSON by
 * name.
 */
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

#pragma warning disable CS0618

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelRuntimeKind
{
    None = 0,
    GgufChatInstruct = 1,
    OnnxPortableInference = 2,
    SafetensorsImportOnly = 3,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelRuntimeGateState
{
    Blocked = 0,
    ApprovalRequired = 1,
    ReadyForWorker = 2,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelRuntimeDeviceUseClaim
{
    Blocked = 0,
    CpuOnly = 1,
    GpuCompatibilityOnly = 2,
    GpuObserved = 3,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelRuntimeOffloadMode
{
    CpuOnly = 0,
    GpuEligible = 1,
    GpuRequiredNotSatisfied = 2,
    InvalidEvidence = 3,
    PlanningOnly = 4,
    UnknownGpuLayers = 5,
    HybridCpuGpu = 6,
    Unavailable = 7,
    BackendDefault = 8,
}

/// <summary>
/// Values do not follow declaration order: GpuPreferred is 3 and GpuRequired is 2. Stored numbers
/// must therefore be read by value, not by position. Auto, 0, is the default.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelRuntimeOffloadPreference
{
    Auto = 0,
    CpuOnly = 1,
    GpuPreferred = 3,
    GpuRequired = 2,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalModelLocalApiBinding
{
    Disabled = 0,
    NamedPipe = 1,
    Loopback127001 = 2,
}
#pragma warning restore CS0618
