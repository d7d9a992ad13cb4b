/*
 * Immutable request record for building a local worker engine package: the engine kind, source
 * folder, output path, executable path inside the package with its arguments, license and revision
 * text, and an approval flag. Display attributes give each property a readable label.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalWorkerEnginePackageBuildRequest
{
    /// <summary>
    /// EngineKind alone has a non-empty default, GGUF; the other strings start empty, not null.
    /// </summary>
    [Display(Name = "Engine Kind")]
    public string EngineKind { get; init; } = "GGUF";

    [Display(Name = "Package Folder")]
    public string PackageFolder { get; init; } = string.Empty;

    [Display(Name = "Output Package Path")]
    public string OutputPackagePath { get; init; } = string.Empty;

    [Display(Name = "Executable Relative Path")]
    public string ExecutableRelativePath { get; init; } = string.Empty;

    [Display(Name = "Arguments")]
    public IReadOnlyList<string> Arguments { get; init; } = Array.Empty<string>();

    [Display(Name = "License ID")]
    public string LicenseId { get; init; } = string.Empty;

    [Display(Name = "Revision")]
    public string Revision { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to false, so approval holds only when a caller sets it in an initializer.
    /// </summary>
    [Display(Name = "User Approved Build")]
    public bool UserApprovedBuild { get; init; }
}
