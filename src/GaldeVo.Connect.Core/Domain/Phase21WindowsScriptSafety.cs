/*
 * Records that list Windows validation commands and scripts, holding their command lines, purposes
 * and expected output or artifact details. All values are set at creation and are immutable
 * afterward.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record WindowsValidationCommand
{
    [Display(Name = "Command Key")]
    public string CommandKey { get; init; } = string.Empty;

    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    [Display(Name = "Command Line")]
    public string CommandLine { get; init; } = string.Empty;

    [Display(Name = "Purpose")]
    public string Purpose { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to true, so a command counts as required unless it is created with IsRequired set
    /// to false.
    /// </summary>
    [Display(Name = "Is Required")]
    public bool IsRequired { get; init; } = true;

    [Display(Name = "Expected Output Summary")]
    public string ExpectedOutputSummary { get; init; } = string.Empty;
}

public sealed record WindowsValidationScript
{
    [Display(Name = "Script Path")]
    public string ScriptPath { get; init; } = string.Empty;

    [Display(Name = "Purpose")]
    public string Purpose { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to false; ArtifactLocation is a free string and nothing here ties it to this flag.
    /// </summary>
    [Display(Name = "Writes Artifacts")]
    public bool WritesArtifacts { get; init; }

    [Display(Name = "Artifact Location")]
    public string ArtifactLocation { get; init; } = string.Empty;
}
