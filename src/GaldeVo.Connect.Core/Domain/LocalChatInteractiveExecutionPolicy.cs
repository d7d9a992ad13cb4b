/*
 * Builds the context selection for an interactive local chat turn: the prompt assembly character
 * budget is clamped into a fixed range, loaded Solvelia profile memory is forced on, and the
 * wiki-memory and file-context flags pass through unchanged.
 */
namespace GaldeVo.Connect.Core.Domain;

public static class LocalChatInteractiveExecutionPolicy
{
    public const int MinimumPromptAssemblyBudgetCharacters = 1024;
    /// <summary>
    /// The default equals the minimum, so the default budget is the smallest allowed.
    /// </summary>
    public const int DefaultPromptAssemblyBudgetCharacters = 1024;
    public const int MaximumPromptAssemblyBudgetCharacters = 32000;

    public static LocalChatInteractiveContextSelection CreateContextSelection(
        int promptAssemblyBudgetCharacters,
        bool includeLongTermWikiMemory,
        bool includeRegisteredLocalFileContext)
    {
        // Math.Clamp bounds the budget, so 500 becomes 1024, 50000 becomes 32000 and 4000 stays
        // 4000; profile memory is true no matter what the caller wants.
        return new LocalChatInteractiveContextSelection
        {
            PromptAssemblyBudgetCharacters = Math.Clamp(
                promptAssemblyBudgetCharacters,
                MinimumPromptAssemblyBudgetCharacters,
                MaximumPromptAssemblyBudgetCharacters),
            IncludeLoadedSolveliaProfileMemory = true,
            IncludeLongTermWikiMemory = includeLongTermWikiMemory,
            IncludeRegisteredLocalFileContext = includeRegisteredLocalFileContext,
        };
    }
}

public sealed record LocalChatInteractiveContextSelection
{
    public int PromptAssemblyBudgetCharacters { get; init; }

    public bool IncludeLoadedSolveliaProfileMemory { get; init; }

    public bool IncludeLongTermWikiMemory { get; init; }

    public bool IncludeRegisteredLocalFileContext { get; init; }
}
