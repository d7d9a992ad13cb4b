/*
 * Immutable record describing one endpoint by method and path, whether the desktop app handles it,
 * and a boundary summary; strings default to empty, not null.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record SolveliaTalismanEndpointSnapshot
{
    /// <summary>
    /// Display attributes give each property a readable label for code that reads this metadata.
    /// </summary>
    [Display(Name = "Method")]
    public string Method { get; init; } = string.Empty;

    [Display(Name = "Path")]
    public string Path { get; init; } = string.Empty;

    [Display(Name = "Handled By Desktop App")]
    public bool HandledByDesktopApp { get; init; }

    [Display(Name = "Boundary Summary")]
    public string BoundarySummary { get; init; } = string.Empty;
}
