using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Additive resource and input limits enforced before invocation.
/// </summary>
public sealed class RuntimeBudget
{
    /// <summary>
    /// Total resource available to the runtime. Must be positive.
    /// </summary>
    [Display(Name = "Available Resource")]
    public double AvailableResource { get; init; } = 100000d;

    /// <summary>
    /// Lowest projected remaining resource allowed. Must be positive and less than or equal to available resource.
    /// </summary>
    [Display(Name = "Viability Floor")]
    public double ViabilityFloor { get; init; } = 1000d;

    /// <summary>
    /// Maximum number of input tokens in the prepared operation.
    /// </summary>
    [Display(Name = "Max Input Tokens")]
    public int MaxInputTokens { get; init; } = 4096;

    /// <summary>
    /// Maximum number of requested output tokens.
    /// </summary>
    [Display(Name = "Max Output Tokens")]
    public int MaxOutputTokens { get; init; } = 4096;

    /// <summary>
    /// Maximum number of tool definitions.
    /// </summary>
    [Display(Name = "Max Tool Definitions")]
    public int MaxToolDefinitions { get; init; } = 64;

    /// <summary>
    /// Maximum number of established memory entries.
    /// </summary>
    [Display(Name = "Max Memory Entries")]
    public int MaxMemoryEntries { get; init; } = 128;

    /// <summary>
    /// Highest acceptable uncertainty score in the 0.0 to 1.0 range.
    /// </summary>
    [Display(Name = "Max Uncertainty Score")]
    public double MaxUncertaintyScore { get; init; } = 0.95;

    /// <summary>
    /// Additive cost per token in input and output.
    /// </summary>
    [Display(Name = "Token Cost Weight")]
    public double TokenCostWeight { get; init; } = 1d;

    /// <summary>
    /// Additive cost per tool definition.
    /// </summary>
    [Display(Name = "Tool Definition Cost")]
    public double ToolDefinitionCost { get; init; } = 250d;

    /// <summary>
    /// Additive cost per memory entry.
    /// </summary>
    [Display(Name = "Memory Entry Cost")]
    public double MemoryEntryCost { get; init; } = 50d;

    /// <summary>
    /// Additive cost per estimated review minute.
    /// </summary>
    [Display(Name = "Review Minute Cost")]
    public double ReviewMinuteCost { get; init; } = 100d;

    /// <summary>
    /// Additive cost multiplier for uncertainty.
    /// </summary>
    [Display(Name = "Uncertainty Cost")]
    public double UncertaintyCost { get; init; } = 1000d;
}
