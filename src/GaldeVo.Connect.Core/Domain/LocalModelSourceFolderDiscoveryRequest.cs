namespace GaldeVo.Connect.Core.Domain;
using System.ComponentModel.DataAnnotations;

/// <summary>
/// Describes a bounded discovery request for staging-ready model source folders.
/// </summary>
public sealed record LocalModelSourceFolderDiscoveryRequest
{
    /// <summary>
    /// Gets the validated source location to inspect.
    /// </summary>
    [Display(Name = "Source Root Path")]
    public string SourceRootPath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the maximum relative folder depth that discovery may enumerate.
    /// </summary>
    [Display(Name = "Maximum Depth")]
    public int MaximumDepth { get; init; } = 4;
}
