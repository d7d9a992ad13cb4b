/*
 * Immutable record describing one protected artifact: its anchor type, path, packaging flag,
 * SHA-256 text, source lane, a handling note, and whether runtime writes or direct desktop
 * mutation are allowed.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record SolveliaTalismanProtectedAnchorSnapshot
{
    [Display(Name = "Anchor Type")]
    public string AnchorType { get; init; } = string.Empty;

    [Display(Name = "Artifact Path")]
    public string ArtifactPath { get; init; } = string.Empty;

    [Display(Name = "Is Packaged")]
    public bool IsPackaged { get; init; }

    /// <summary>
    /// Held as a plain string, and no format or length is checked here.
    /// </summary>
    [Display(Name = "Sha 256")]
    public string Sha256 { get; init; } = string.Empty;

    [Display(Name = "Source Lane")]
    public string SourceLane { get; init; } = string.Empty;

    /// <summary>
    /// Both permission flags default to false when omitted, so an unset snapshot allows neither
    /// kind of write.
    /// </summary>
    [Display(Name = "Runtime Write Allowed")]
    public bool RuntimeWriteAllowed { get; init; }

    [Display(Name = "Desktop Direct Mutation Allowed")]
    public bool DesktopDirectMutationAllowed { get; init; }

    [Display(Name = "Handling Note")]
    public string HandlingNote { get; init; } = string.Empty;
}
