/*
 * Selection rules: require or prefer CPU, GPU, or one backend ID.
 */
namespace SOLVELIA.LmRuntime.Acceleration;

public enum RuntimeSelectionPolicy
{
    RequireCpu,
    PreferCpu,

    PreferGpu,
    RequireGpu,

    PreferBackendId,
    RequireBackendId,
}
