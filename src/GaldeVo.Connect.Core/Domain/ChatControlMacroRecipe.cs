/*
 * Immutable records describe a chat control macro: a named recipe with input parameters, action
 * templates and boundary statements. Parameters carry constraints such as the required flag,
 * maximum length and optional default. Each template holds reason, target and text strings plus an
 * optional hotkey and seconds. These records only hold values; nothing here fills templates or
 * enforces limits.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record ChatControlMacroRecipe
{
    [Display(Name = "Macro Name")]
    public string MacroName { get; init; } = string.Empty;

    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    [Display(Name = "Description")]
    public string Description { get; init; } = string.Empty;

    [Display(Name = "Parameters")]
    public IReadOnlyList<ChatControlMacroParameter> Parameters { get; init; } = [];

    [Display(Name = "Action Templates")]
    public IReadOnlyList<ChatControlMacroActionTemplate> ActionTemplates { get; init; } = [];

    [Display(Name = "Boundary Statements")]
    public IReadOnlyList<string> BoundaryStatements { get; init; } = [];
}

public sealed record ChatControlMacroParameter
{
    [Display(Name = "Name")]
    public string Name { get; init; } = string.Empty;

    [Display(Name = "Description")]
    public string Description { get; init; } = string.Empty;

    /// <summary>
    /// With no initializer, a parameter is required and capped at a maximum length of 2000.
    /// </summary>
    [Display(Name = "Required")]
    public bool Required { get; init; } = true;

    [Display(Name = "Maximum Length")]
    public int MaximumLength { get; init; } = 2000;

    [Display(Name = "Default Value")]
    public string? DefaultValue { get; init; }
}

public sealed record ChatControlMacroActionTemplate
{
    [Display(Name = "Action Type")]
    public string ActionType { get; init; } = string.Empty;

    [Display(Name = "Reason Template")]
    public string ReasonTemplate { get; init; } = string.Empty;

    [Display(Name = "Target Template")]
    public string? TargetTemplate { get; init; }

    [Display(Name = "Text Template")]
    public string? TextTemplate { get; init; }

    [Display(Name = "Hotkey")]
    public string? Hotkey { get; init; }

    [Display(Name = "Seconds")]
    public double? Seconds { get; init; }

    [Display(Name = "Requires Operator Approval")]
    public bool RequiresOperatorApproval { get; init; } = true;
}
