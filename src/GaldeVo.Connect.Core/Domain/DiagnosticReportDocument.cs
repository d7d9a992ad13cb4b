/*
 * Report data as titled sections, each with a summary and name/value fields; strings start empty,
 * so nothing is null.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record DiagnosticReportField
{
    [Display(Name = "Name")]
    public string Name { get; init; } = string.Empty;

    [Display(Name = "Value")]
    public string Value { get; init; } = string.Empty;
}

public sealed record DiagnosticReportSection
{
    [Display(Name = "Title")]
    public string Title { get; init; } = string.Empty;

    [Display(Name = "Summary")]
    public string Summary { get; init; } = string.Empty;

    /// <summary>
    /// Empty array by default, so a section with no fields enumerates as zero rows.
    /// </summary>
    [Display(Name = "Fields")]
    public IReadOnlyList<DiagnosticReportField> Fields { get; init; } = Array.Empty<DiagnosticReportField>();
}
