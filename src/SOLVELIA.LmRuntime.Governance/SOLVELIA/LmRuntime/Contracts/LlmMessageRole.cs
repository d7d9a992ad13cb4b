namespace SOLVELIA.LmRuntime.Contracts;

/// <summary>
/// Author role of a chat message; chat templates render it as the lowercased member name.
/// </summary>
public enum LlmMessageRole
{
    System = 0,
    User = 1,
    Assistant = 2
}
