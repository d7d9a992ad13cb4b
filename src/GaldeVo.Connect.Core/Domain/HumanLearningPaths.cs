/*
 * Immutable records describe a learning path's source families, its steps and its glossary terms,
 * each field carrying a Display label. Every property has an init-only setter, so values are fixed
 * once the object initializer finishes, and a property left unset reads as an empty string or
 * empty list rather than null.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HumanLearningPathSourceFamily
{
    [Display(Name = "Source Family Key")]
    public string SourceFamilyKey { get; init; } = string.Empty;

    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    [Display(Name = "Description")]
    public string Description { get; init; } = string.Empty;
}

public sealed record HumanLearningPathStep
{
    [Display(Name = "Step Key")]
    public string StepKey { get; init; } = string.Empty;

    [Display(Name = "Title")]
    public string Title { get; init; } = string.Empty;

    [Display(Name = "Plain Language Goal")]
    public string PlainLanguageGoal { get; init; } = string.Empty;

    [Display(Name = "Read Next")]
    public IReadOnlyList<string> ReadNext { get; init; } = Array.Empty<string>();

    [Display(Name = "Expected Outcome")]
    public string ExpectedOutcome { get; init; } = string.Empty;
}

public sealed record HumanLearningPathGlossaryTerm
{
    [Display(Name = "Term Key")]
    public string TermKey { get; init; } = string.Empty;

    [Display(Name = "Display Term")]
    public string DisplayTerm { get; init; } = string.Empty;

    [Display(Name = "Category")]
    public string Category { get; init; } = string.Empty;

    [Display(Name = "Plain Language Explanation")]
    public string PlainLanguageExplanation { get; init; } = string.Empty;

    /// <summary>
    /// Holds a single path, unlike a step's ReadNext list.
    /// </summary>
    [Display(Name = "Read Next Path")]
    public string ReadNextPath { get; init; } = string.Empty;
}
