using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// How release discovery finds exported planner record smoke evidence.
/// </summary>
public sealed record LocalCommandPlannerRecordSmokeExportTarget
{
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Installed-App Command Planner Record Smoke Evidence";

    [Display(Name = "File Pattern")]
    public string FilePattern { get; init; } = string.Empty;

    [Display(Name = "Discovery Script")]
    public string DiscoveryScript { get; init; } = string.Empty;
}
