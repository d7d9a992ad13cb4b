/*
 * Immutable diagnostic report record: identifier, generation time, title, redaction note and
 * sections, each carrying a Display label for rendering.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record DiagnosticReport
{
    [Display(Name = "Report")]
    public string ReportId { get; init; } = string.Empty;

    [Display(Name = "Generated Utc")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Title")]
    public string Title { get; init; } = "GaldeVo Connect Diagnostics";

    [Display(Name = "Redaction Status")]
    public string RedactionStatus { get; init; } = "Redacted before export.";

    /// <summary>
    /// When unset, this defaults to an empty array rather than null.
    /// </summary>
    [Display(Name = "Sections")]
    public IReadOnlyList<DiagnosticReportSection> Sections { get; init; } = Array.Empty<DiagnosticReportSection>();
}
