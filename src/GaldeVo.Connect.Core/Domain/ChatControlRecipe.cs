/*
 * Defines immutable records for a named recipe made of command steps, and for the outcome of
 * checking such a recipe. A recipe holds its steps and non-claim strings in read-only lists that
 * start empty, and each step pairs a command with its reason. The result record carries errors,
 * warnings, a time and a compiled action count, and no logic here fills them in.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record ChatControlRecipe
{
    [Display(Name = "Recipe Version")]
    public string RecipeVersion { get; init; } = "1.0";

    [Display(Name = "Name")]
    public string Name { get; init; } = string.Empty;

    [Display(Name = "Description")]
    public string Description { get; init; } = string.Empty;

    [Display(Name = "Created UTC")]
    public DateTimeOffset CreatedUtc { get; init; }

    [Display(Name = "Steps")]
    public IReadOnlyList<ChatControlRecipeStep> Steps { get; init; } = Array.Empty<ChatControlRecipeStep>();

    [Display(Name = "Non Claims")]
    public IReadOnlyList<string> NonClaims { get; init; } = Array.Empty<string>();
}

public sealed record ChatControlRecipeStep
{
    [Display(Name = "Step")]
    public string StepId { get; init; } = string.Empty;

    [Display(Name = "Command")]
    public string Command { get; init; } = string.Empty;

    [Display(Name = "Reason")]
    public string Reason { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to true, so a step built without setting this flag counts as needing approval.
    /// </summary>
    [Display(Name = "Requires Approval")]
    public bool RequiresApproval { get; init; } = true;
}

public sealed record ChatControlRecipeValidationResult
{
    [Display(Name = "Valid")]
    public bool Valid { get; init; }

    [Display(Name = "Errors")]
    public IReadOnlyList<string> Errors { get; init; } = Array.Empty<string>();

    [Display(Name = "Warnings")]
    public IReadOnlyList<string> Warnings { get; init; } = Array.Empty<string>();

    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Compiled Action Count")]
    public int CompiledActionCount { get; init; }
}
