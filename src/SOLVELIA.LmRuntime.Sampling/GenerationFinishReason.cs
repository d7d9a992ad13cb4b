/*
 * Lists the reasons a token generation run can end, with None as the zero default.
 */
namespace SOLVELIA.LmRuntime.Sampling;

public enum GenerationFinishReason
{
    None = 0,
    StopToken = 1,
    StopText = 2,
    TokenLimit = 3,
    ContextLimit = 4,
    Cancelled = 5,
    ExecutionError = 6
}
