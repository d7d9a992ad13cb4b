using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// What to search the model hub for; an empty query lists GGUF models without a text filter.
/// </summary>
public sealed record LocalModelHubCatalogSearchRequest
{
    [Display(Name = "Query")]
    public string Query { get; init; } = string.Empty;
}
