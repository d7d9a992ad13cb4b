/*
 * Describes a scaffold scenario by key, title and description; live access is false and every
 * string is empty unless set.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record ScaffoldScenarioDefinition
{
    [Display(Name = "Scenario Key")]
    public string ScenarioKey { get; init; } = string.Empty;

    [Display(Name = "Title")]
    public string Title { get; init; } = string.Empty;

    [Display(Name = "Description")]
    public string Description { get; init; } = string.Empty;

    [Display(Name = "Uses Live Access")]
    public bool UsesLiveAccess { get; init; }
}
