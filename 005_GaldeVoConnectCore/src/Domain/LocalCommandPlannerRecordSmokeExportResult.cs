using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Outcome of exporting one planner record smoke evidence file.
/// </summary>
public sealed record LocalCommandPlannerRecordSmokeExportResult
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Evidence Path")]
    public string EvidencePath { get; init; } = string.Empty;

    [Display(Name = "Evidence File Name")]
    public string EvidenceFileName { get; init; } = string.Empty;

    [Display(Name = "Evidence SHA 256")]
    public string EvidenceSha256 { get; init; } = string.Empty;

    [Display(Name = "Evidence")]
    public LocalCommandPlannerRecordSmokeEvidence Evidence { get; init; } = new();
}
