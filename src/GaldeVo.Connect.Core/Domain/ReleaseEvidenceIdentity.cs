/*
 * Holds an immutable record that names a release and its installer state. All fields are strings,
 * and their defaults describe a single release, so an instance built without initializers carries
 * those exact values.
 */
namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

public sealed record ReleaseEvidenceIdentity
{
    [Display(Name = "Source Version")]
    public string SourceVersion { get; init; } = "0.2.12";

    [Display(Name = "Package Version")]
    public string PackageVersion { get; init; } = "0.2.12.0";

    [Display(Name = "App Installer Version")]
    public string AppInstallerVersion { get; init; } = "0.2.12.0";

    [Display(Name = "Preview Evidence Version")]
    public string PreviewEvidenceVersion { get; init; } = "0.2.12.0";

    [Display(Name = "Release Name")]
    public string ReleaseName { get; init; } = "Real Desktop Feature Review Screenshots Boundary and Evidence Collector";

    [Display(Name = "Feature Slice")]
    public string FeatureSlice { get; init; } = "Windows Validation and Release Evidence Closure";

    [Display(Name = "Public Installer Status")]
    public string PublicInstallerStatus { get; init; } = "not_live";

    [Display(Name = "Signed Installer Status")]
    public string SignedInstallerStatus { get; init; } = "pending_windows_build_signing_validation";
}
