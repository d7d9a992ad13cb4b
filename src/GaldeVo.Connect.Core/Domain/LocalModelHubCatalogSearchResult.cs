/*
 * An immutable record for one catalog search. It holds when the search ran, its boundary, the
 * search URI, the candidates found, the resulting catalog document and overall findings. Members
 * default to empty or new values, and the display projection reads Candidates and Findings from
 * it.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Bounded result from a manual app-owned catalog API search preview.
/// </summary>
public sealed record LocalModelHubCatalogSearchResult
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Boundary")]
    public LocalModelHubCatalogBoundary Boundary { get; init; } = new();

    [Display(Name = "Search URI")]
    public string SearchUri { get; init; } = string.Empty;

    [Display(Name = "Candidates")]
    public IReadOnlyList<LocalModelHubCatalogCandidate> Candidates { get; init; } =
        Array.Empty<LocalModelHubCatalogCandidate>();

    [Display(Name = "Catalog")]
    public LocalModelCatalogDocument Catalog { get; init; } = new();

    /// <summary>
    /// Defaults to false, so a result says execution is allowed only when it is built with this
    /// flag set.
    /// </summary>
    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
