using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Where planner record smoke evidence is written and how release discovery finds it.
/// </summary>
public sealed record LocalCommandPlannerRecordSmokeExportTarget
{
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Installed-App Command Planner Record Smoke Evidence";

    [Display(Name = "Search Directory")]
    public string SearchDirectory { get; init; } = string.Empty;

    [Display(Name = "File Pattern")]
    public string FilePattern { get; init; } = string.Empty;

    [Display(Name = "Evidence File Name")]
    public string EvidenceFileName { get; init; } = string.Empty;

    [Display(Name = "Evidence Path")]
    public string EvidencePath { get; init; } = string.Empty;

    [Display(Name = "Discovery Script")]
    public string DiscoveryScript { get; init; } = string.Empty;
}
