using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Local UI shell navigation snapshot for Phase 2.2 service normalization readiness.
/// </summary>
public sealed record UiShellNavigationSnapshot
{
    /// <summary>
    /// Gets generated UTC timestamp.
    /// </summary>
    [Display(Name = "Generated Utc")]
    public DateTimeOffset GeneratedUtc { get; init; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Gets local UI shell routes.
    /// </summary>
    [Display(Name = "Routes")]
    public IReadOnlyList<UiShellRoute> Routes { get; init; } = Array.Empty<UiShellRoute>();

    /// <summary>
    /// Gets route count.
    /// </summary>
    [Display(Name = "Route Count")]
    public int RouteCount => Routes.Count;

    /// <summary>
    /// Gets a value indicating whether every route has a resolved asset path.
    /// </summary>
    [Display(Name = "All Routes Have Assets")]
    public bool AllRoutesHaveAssets => Routes.All(route =>
        !string.IsNullOrWhiteSpace(route.IconAssetPath) &&
        !string.IsNullOrWhiteSpace(route.HeroAssetPath));

    /// <summary>
    /// Gets a value indicating whether every route is registered in navigation and DI.
    /// </summary>
    [Display(Name = "All Routes Registered")]
    public bool AllRoutesRegistered => Routes.All(route =>
        route.IsRegisteredInNavigation &&
        route.IsRegisteredInDi);
}
