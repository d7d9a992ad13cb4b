namespace GaldeVo.Connect.Core.Domain;
using System.ComponentModel.DataAnnotations;

/// <summary>
/// Describes an owner-selected local model source location to validate.
/// </summary>
public sealed record LocalModelSourceRootValidationRequest
{
    /// <summary>Gets the owner-selected folder path.</summary>
    [Display(Name = "Source Root Path")]
    public string SourceRootPath { get; init; } = string.Empty;
}
