using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Outcome of copying one local model package folder into intake; only Staged counts as success.
/// </summary>
public sealed record LocalModelFolderIntakeStageResult
{
    [Display(Name = "Outcome")]
    public LocalModelFolderIntakeStageOutcome Outcome { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}
