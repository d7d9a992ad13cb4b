/*
 * Captures which process is running and whether it carries a Windows package identity, as evidence
 * with display-named fields and a findings list. CreateProcessOnly builds the starting record with
 * both identity flags false. WithPackageIdentity then returns a copy that fills the package fields
 * from caller-supplied strings and overwrites EvidenceSource and Findings.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalDesktopAppRuntimeIdentityEvidence
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Installed-App UI GGUF Smoke Evidence";

    [Display(Name = "Evidence Source")]
    public string EvidenceSource { get; init; } = string.Empty;

    [Display(Name = "Packaged Identity Proven")]
    public bool PackagedIdentityProven { get; init; }

    [Display(Name = "Running As Packaged App")]
    public bool RunningAsPackagedApp { get; init; }

    [Display(Name = "Process ID")]
    public int ProcessId { get; init; }

    [Display(Name = "Process Name")]
    public string ProcessName { get; init; } = string.Empty;

    [Display(Name = "Process Path")]
    public string ProcessPath { get; init; } = string.Empty;

    [Display(Name = "Base Directory")]
    public string BaseDirectory { get; init; } = string.Empty;

    [Display(Name = "Package Name")]
    public string PackageName { get; init; } = string.Empty;

    [Display(Name = "Package Full Name")]
    public string PackageFullName { get; init; } = string.Empty;

    [Display(Name = "Package Family Name")]
    public string PackageFamilyName { get; init; } = string.Empty;

    [Display(Name = "Package Publisher")]
    public string PackagePublisher { get; init; } = string.Empty;

    [Display(Name = "Package Version")]
    public string PackageVersion { get; init; } = string.Empty;

    [Display(Name = "Package Installed Location")]
    public string PackageInstalledLocation { get; init; } = string.Empty;

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// All string inputs except findings are trimmed, so they must be non-null or Trim throws
    /// NullReferenceException. The findings list is stored by reference as passed.
    /// </summary>
    public static LocalDesktopAppRuntimeIdentityEvidence CreateProcessOnly(
        DateTimeOffset generatedUtc,
        string evidenceSource,
        int processId,
        string processName,
        string processPath,
        string baseDirectory,
        IReadOnlyList<string> findings) =>
        new()
        {
            GeneratedUtc = generatedUtc,
            EvidenceSource = evidenceSource.Trim(),
            ProcessId = processId,
            ProcessName = processName.Trim(),
            ProcessPath = processPath.Trim(),
            BaseDirectory = baseDirectory.Trim(),
            PackagedIdentityProven = false,
            RunningAsPackagedApp = false,
            Findings = findings,
        };

    /// <summary>
    /// Every string argument is trimmed, so none may be null. The findings argument replaces the
    /// earlier list instead of appending to it.
    /// </summary>
    public LocalDesktopAppRuntimeIdentityEvidence WithPackageIdentity(
        string packageName,
        string packageFullName,
        string packageFamilyName,
        string packagePublisher,
        string packageVersion,
        string packageInstalledLocation,
        IReadOnlyList<string> findings)
    {
        // The with expression leaves this instance unchanged and returns a copy in which the
        // process fields carry over. Both identity flags depend only on packageFamilyName being
        // non-blank: a family name of "  " yields false for both and stores PackageFamilyName as
        // an empty string after trimming.
        return this with
        {
            EvidenceSource = "Windows.ApplicationModel.Package.Current",
            PackagedIdentityProven = !string.IsNullOrWhiteSpace(packageFamilyName),
            RunningAsPackagedApp = !string.IsNullOrWhiteSpace(packageFamilyName),
            PackageName = packageName.Trim(),
            PackageFullName = packageFullName.Trim(),
            PackageFamilyName = packageFamilyName.Trim(),
            PackagePublisher = packagePublisher.Trim(),
            PackageVersion = packageVersion.Trim(),
            PackageInstalledLocation = packageInstalledLocation.Trim(),
            Findings = findings,
        };
    }
}
