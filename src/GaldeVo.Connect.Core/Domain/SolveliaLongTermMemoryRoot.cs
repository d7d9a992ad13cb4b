namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

/// <summary>
/// Describes the selected private long-term memory location.
/// </summary>
public sealed record SolveliaLongTermMemoryRoot
{
    /// <summary>
    /// Gets the stable root identifier.
    /// </summary>
    [Display(Name = "Memory Root ID")]
    public string MemoryRootId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the display name.
    /// </summary>
    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the root path relative to the cache store.
    /// </summary>
    [Display(Name = "Root Relative Path")]
    public string RootRelativePath { get; init; } = string.Empty;

    /// <summary>
    /// Gets the portable folder name.
    /// </summary>
    [Display(Name = "Portable Folder Name")]
    public string PortableFolderName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the selected mode.
    /// </summary>
    [Display(Name = "Mode")]
    public SolveliaLongTermMemoryMode Mode { get; init; }

    /// <summary>
    /// Gets the UTC timestamp when the root was selected.
    /// </summary>
    [Display(Name = "Created UTC")]
    public DateTimeOffset CreatedUtc { get; init; }

    /// <summary>
    /// Gets a value indicating whether auto export is allowed.
    /// </summary>
    [Display(Name = "Auto Export Allowed")]
    public bool AutoExportAllowed { get; init; }

    /// <summary>
    /// Gets a value indicating whether contents should be copied into portable export packages.
    /// </summary>
    [Display(Name = "Copy Portable")]
    public bool CopyPortable { get; init; } = true;
}
