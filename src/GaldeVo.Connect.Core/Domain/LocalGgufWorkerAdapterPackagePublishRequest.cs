/*
 * Carries the inputs for publishing a local GGUF worker adapter package: an adapter directory, an
 * output path, a license ID, a revision and two user approval flags.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalGgufWorkerAdapterPackagePublishRequest
{
    [Display(Name = "Adapter Output Directory")]
    public string AdapterOutputDirectory { get; init; } = string.Empty;

    [Display(Name = "Output Package Path")]
    public string OutputPackagePath { get; init; } = string.Empty;

    [Display(Name = "License ID")]
    public string LicenseId { get; init; } = string.Empty;

    [Display(Name = "Revision")]
    public string Revision { get; init; } = string.Empty;

    /// <summary>
    /// Both approval flags default to false, so either is true only when a caller sets it at
    /// initialization.
    /// </summary>
    [Display(Name = "User Approved Build")]
    public bool UserApprovedBuild { get; init; }

    [Display(Name = "User Approved Install")]
    public bool UserApprovedInstall { get; init; }
}
