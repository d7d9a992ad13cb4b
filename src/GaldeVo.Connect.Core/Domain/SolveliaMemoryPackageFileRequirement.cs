/*
 * Describes one file or folder a memory package is expected to hold, as init-only strings and
 * flags with display names attached. Nothing here validates the values. Every string defaults to
 * empty rather than null, so consumers never see a missing text.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record SolveliaMemoryPackageFileRequirement
{
    [Display(Name = "Path")]
    public string Path { get; init; } = string.Empty;

    [Display(Name = "Group")]
    public string Group { get; init; } = string.Empty;

    [Display(Name = "Scope")]
    public string Scope { get; init; } = string.Empty;

    [Display(Name = "Required Status")]
    public string RequiredStatus { get; init; } = string.Empty;

    [Display(Name = "Media Type")]
    public string MediaType { get; init; } = string.Empty;

    [Display(Name = "Is Folder")]
    public bool IsFolder { get; init; }

    [Display(Name = "Included In Compatibility Profile")]
    public bool IncludedInCompatibilityProfile { get; init; }

    [Display(Name = "Management Notes")]
    public string ManagementNotes { get; init; } = string.Empty;
}
