/*
 * Describes one UI page as plain init-only data: its key and caption, its page and view-model type
 * names as strings, its icon and hero asset paths, and two flags for navigation and
 * dependency-injection registration.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record UiShellRoute
{
    [Display(Name = "Route Key")]
    public string RouteKey { get; init; } = string.Empty;

    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    [Display(Name = "Page Type Name")]
    public string PageTypeName { get; init; } = string.Empty;

    [Display(Name = "View Model Type Name")]
    public string ViewModelTypeName { get; init; } = string.Empty;

    [Display(Name = "Icon Asset Path")]
    public string IconAssetPath { get; init; } = string.Empty;

    [Display(Name = "Hero Asset Path")]
    public string HeroAssetPath { get; init; } = string.Empty;

    /// <summary>
    /// Both registration flags default to true, so a route built without setting them counts as
    /// registered in both places.
    /// </summary>
    [Display(Name = "Is Registered In Navigation")]
    public bool IsRegisteredInNavigation { get; init; } = true;

    [Display(Name = "Is Registered In Di")]
    public bool IsRegisteredInDi { get; init; } = true;

    [Display(Name = "Notes")]
    public string Notes { get; init; } = string.Empty;
}
