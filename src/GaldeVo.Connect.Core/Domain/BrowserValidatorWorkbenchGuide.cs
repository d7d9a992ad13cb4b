/*
 * Immutable records describe a browser validator workbench guide: a release summary, headline,
 * purpose text, features, example groups and boundary rules, each labelled with a Display name for
 * presentation. Every reference property starts non-null, so callers can enumerate the lists
 * without null checks.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record BrowserValidatorWorkbenchGuide
{
    [Display(Name = "Release Summary")]
    public BrowserValidatorWorkbenchReleaseSummary ReleaseSummary { get; init; } = new();

    [Display(Name = "Headline")]
    public string Headline { get; init; } =
        "Validate galdevo artifacts without sending them anywhere";

    [Display(Name = "Plain Language Purpose")]
    public string PlainLanguagePurpose { get; init; } = string.Empty;

    [Display(Name = "Features")]
    public IReadOnlyList<BrowserValidatorWorkbenchFeature> Features { get; init; } = [];

    [Display(Name = "Example Groups")]
    public IReadOnlyList<BrowserValidatorExampleGroup> ExampleGroups { get; init; } = [];

    [Display(Name = "Boundary Rules")]
    public IReadOnlyList<string> BoundaryRules { get; init; } = [];
}

public sealed record BrowserValidatorExampleGroup
{
    [Display(Name = "Group Name")]
    public string GroupName { get; init; } = string.Empty;

    [Display(Name = "Example Count")]
    public int ExampleCount { get; init; }

    [Display(Name = "Description")]
    public string Description { get; init; } = string.Empty;
}
