namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

/// <summary>
/// Describes an installed SOLVELIA memory profile and whether it may become active.
/// </summary>
public sealed record SolveliaMemoryProfileEntry
{
    /// <summary>
    /// Gets the profile identifier.
    /// </summary>
    [Display(Name = "Profile ID")]
    public string ProfileId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the profile display name.
    /// </summary>
    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the package that contributed the profile.
    /// </summary>
    [Display(Name = "Package Name")]
    public string PackageName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the SHA-256 digest of the contributing SOLVELIA package.
    /// </summary>
    [Display(Name = "Package SHA 256")]
    public string PackageSha256 { get; init; } = string.Empty;

    /// <summary>
    /// Gets the package-relative path when one exists.
    /// </summary>
    [Display(Name = "Package Relative Path")]
    public string PackageRelativePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the installed profile descriptor path.
    /// </summary>
    [Display(Name = "Profile Relative Path")]
    public string ProfileRelativePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the profile-scoped UAI file path.
    /// </summary>
    [Display(Name = "UAI Relative Path")]
    public string UaiRelativePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the package default long-term wiki path when one exists.
    /// </summary>
    [Display(Name = "Default Long Term Wiki Relative Path")]
    public string DefaultLongTermWikiRelativePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the current activation status.
    /// </summary>
    [Display(Name = "Status")]
    public SolveliaMemoryProfileStatus Status { get; init; }

    /// <summary>
    /// Gets the number of installed files.
    /// </summary>
    [Display(Name = "File Count")]
    public int FileCount { get; init; }

    /// <summary>
    /// Gets the total uncompressed bytes in the profile payload.
    /// </summary>
    [Display(Name = "Uncompressed Bytes")]
    public long UncompressedBytes { get; init; }

    /// <summary>
    /// Gets a value indicating whether activation is currently allowed.
    /// </summary>
    [Display(Name = "Switch Allowed")]
    public bool SwitchAllowed { get; init; }

    /// <summary>
    /// Gets a value indicating whether SOLVELIA profiles may execute commands or tests.
    /// </summary>
    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    /// <summary>
    /// Gets the UTC timestamp when the profile was imported.
    /// </summary>
    [Display(Name = "Imported UTC")]
    public DateTimeOffset ImportedUtc { get; init; }

    /// <summary>
    /// Gets the UTC timestamp when the profile was activated, if ever.
    /// </summary>
    [Display(Name = "Activated UTC")]
    public DateTimeOffset? ActivatedUtc { get; init; }

    /// <summary>
    /// Gets safety findings discovered while cataloging the profile.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}
