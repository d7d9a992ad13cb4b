/*
 * Defines five immutable records that carry the data of a memory navigator plan: source families,
 * workflow steps, redaction rules, runner endpoints and boundary items. They hold no behavior and
 * are filled through object initializers. Each string property starts as an empty string, so an
 * unset value reads as empty rather than null, and each property has a Display attribute that
 * supplies its label.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HumanMemoryNavigatorSourceFamily
{
    [Display(Name = "Source Family Key")]
    public string SourceFamilyKey { get; init; } = string.Empty;

    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    [Display(Name = "Description")]
    public string Description { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to true, so a family built without setting this flag counts as safe.
    /// </summary>
    [Display(Name = "App Local Or Package Safe")]
    public bool AppLocalOrPackageSafe { get; init; } = true;
}

public sealed record HumanMemoryNavigatorWorkflowStep
{
    [Display(Name = "Step Key")]
    public string StepKey { get; init; } = string.Empty;

    [Display(Name = "Title")]
    public string Title { get; init; } = string.Empty;

    [Display(Name = "Instruction")]
    public string Instruction { get; init; } = string.Empty;

    [Display(Name = "Evidence Produced")]
    public string EvidenceProduced { get; init; } = string.Empty;
}

public sealed record HumanMemoryNavigatorRedactionRule
{
    [Display(Name = "Rule Key")]
    public string RuleKey { get; init; } = string.Empty;

    [Display(Name = "Refused Content")]
    public string RefusedContent { get; init; } = string.Empty;

    [Display(Name = "Handling Instruction")]
    public string HandlingInstruction { get; init; } = string.Empty;
}

public sealed record HumanMemoryNavigatorRunnerEndpoint
{
    [Display(Name = "Method")]
    public string Method { get; init; } = string.Empty;

    [Display(Name = "Route")]
    public string Route { get; init; } = string.Empty;

    [Display(Name = "Purpose")]
    public string Purpose { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to true, so an endpoint requires a session token unless it is explicitly set to
    /// false.
    /// </summary>
    [Display(Name = "Requires Session Token")]
    public bool RequiresSessionToken { get; init; } = true;

    /// <summary>
    /// Defaults to false, so an endpoint dispatches desktop commands only when this is set.
    /// </summary>
    [Display(Name = "Dispatches Desktop Commands")]
    public bool DispatchesDesktopCommands { get; init; }
}

public sealed record HumanMemoryNavigatorBoundaryItem
{
    [Display(Name = "Boundary Key")]
    public string BoundaryKey { get; init; } = string.Empty;

    /// <summary>
    /// Free-form text, with no fixed set of allowed values.
    /// </summary>
    [Display(Name = "Status")]
    public string Status { get; init; } = string.Empty;

    [Display(Name = "Explanation")]
    public string Explanation { get; init; } = string.Empty;
}
