using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Explains what a local action receipt records and what it leaves out.
/// </summary>
public sealed record LocalActionReceiptExplanation
{
    [Display(Name = "Summary")]
    public string Summary { get; init; } = string.Empty;

    [Display(Name = "Recorded Fields")]
    public IReadOnlyList<string> RecordedFields { get; init; } = [];

    [Display(Name = "Excluded Content")]
    public IReadOnlyList<string> ExcludedContent { get; init; } = [];
}
