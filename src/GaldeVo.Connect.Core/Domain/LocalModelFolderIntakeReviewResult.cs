namespace GaldeVo.Connect.Core.Domain;
using System.ComponentModel.DataAnnotations;

/// <summary>
/// Describes a detached local model source folder intake review packet copy.
/// </summary>
public sealed record LocalModelFolderIntakeReviewResult
{
    /// <summary>Gets the UTC time when the packet was generated.</summary>
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    /// <summary>Gets the source folder name as an owner-facing diagnostic value.</summary>
    [Display(Name = "Source Folder Name")]
    public string SourceFolderName { get; init; } = string.Empty;

    /// <summary>Gets the detached package path as an owner-facing diagnostic value.</summary>
    [Display(Name = "Intake Package Relative Path")]
    public string IntakePackageRelativePath { get; init; } = string.Empty;

    /// <summary>Gets the number of files discovered in the source folder.</summary>
    [Display(Name = "Source File Count")]
    public int SourceFileCount { get; init; }

    /// <summary>Gets discovered source file names only.</summary>
    [Display(Name = "Source File Names")]
    public IReadOnlyList<string> SourceFileNames { get; init; } = [];

    /// <summary>Gets the number of files copied into the detached package.</summary>
    [Display(Name = "Package File Count")]
    public int PackageFileCount { get; init; }

    /// <summary>Gets copied package file names only.</summary>
    [Display(Name = "Package File Names")]
    public IReadOnlyList<string> PackageFileNames { get; init; } = [];

    /// <summary>Gets detected model artifact file names.</summary>
    [Display(Name = "Model Artifact Names")]
    public IReadOnlyList<string> ModelArtifactNames { get; init; } = [];

    /// <summary>Gets the selected model artifact file name.</summary>
    [Display(Name = "Selected Model Artifact Name")]
    public string SelectedModelArtifactName { get; init; } = string.Empty;

    /// <summary>Gets whether the detached package is ready for a later read-only stage step.</summary>
    [Display(Name = "Ready For Stage")]
    public bool ReadyForStage { get; init; }

    /// <summary>Gets whether this intake review packet allows runtime execution. This is always false.</summary>
    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    /// <summary>Gets bounded intake review findings.</summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}
