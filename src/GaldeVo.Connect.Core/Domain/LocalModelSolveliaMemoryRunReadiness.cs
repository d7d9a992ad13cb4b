using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// The SOLVELIA memory gates of a local run: a loaded package, its required persona and the
/// documents wiki root.
/// </summary>
public sealed record LocalModelSolveliaMemoryRunReadiness
{
    [Display(Name = "Loaded SOLVELIA Package Ready")]
    public bool LoadedSolveliaPackageReady { get; init; }

    [Display(Name = "Required Persona Ready")]
    public bool RequiredPersonaReady { get; init; }

    [Display(Name = "Documents Wiki Root Ready")]
    public bool DocumentsWikiRootReady { get; init; }

    /// <summary>
    /// Nothing loaded: every gate is closed.
    /// </summary>
    public static LocalModelSolveliaMemoryRunReadiness Missing() => new();
}
