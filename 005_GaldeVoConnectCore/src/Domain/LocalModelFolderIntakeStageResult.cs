using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Outcome of copying one local model package folder into intake; only Staged counts as success.
/// </summary>
public sealed record LocalModelFolderIntakeStageResult
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Outcome")]
    public LocalModelFolderIntakeStageOutcome Outcome { get; init; }

    [Display(Name = "Source Folder Name")]
    public string SourceFolderName { get; init; } = string.Empty;

    [Display(Name = "Intake Package Relative Path")]
    public string IntakePackageRelativePath { get; init; } = string.Empty;

    [Display(Name = "Stage Evidence Receipt")]
    public LocalModelFolderStageEvidenceReceipt StageEvidenceReceipt { get; init; } = new();

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}
