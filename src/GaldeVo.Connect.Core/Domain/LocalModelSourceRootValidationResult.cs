namespace GaldeVo.Connect.Core.Domain;
using System.ComponentModel.DataAnnotations;

/// <summary>
/// Describes whether a selected model source location is valid without reading file contents.
/// </summary>
public sealed record LocalModelSourceRootValidationResult
{
    /// <summary>Gets the selected folder name.</summary>
    [Display(Name = "Source Root Name")]
    public string SourceRootName { get; init; } = string.Empty;

    /// <summary>Gets the selected folder path.</summary>
    [Display(Name = "Source Root Path")]
    public string SourceRootPath { get; init; } = string.Empty;

    /// <summary>Gets whether the source root is acceptable for custom model source selection.</summary>
    [Display(Name = "Source Root Accepted")]
    public bool SourceRootAccepted { get; init; }

    /// <summary>Gets whether runtime execution is allowed. This is always false.</summary>
    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    /// <summary>Gets the downstream evidence expectation this proves.</summary>
    [Display(Name = "Required For Statement")]
    public string RequiredForStatement { get; init; } = "Required For Custom Local Model Source Selection: existing ordinary local drive folders outside GaldeVo app-local storage.";

    /// <summary>Gets bounded findings for the validation result.</summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}
