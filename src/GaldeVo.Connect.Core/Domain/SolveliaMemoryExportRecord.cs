/*
 * Describes one memory export as an immutable record: its identifiers, file location, size,
 * content hash, generation time, three permission flags and a list of findings. Every property is
 * init-only, so a record is filled in once through an object initializer and afterwards changed
 * only by with-expressions. Each Display attribute supplies the label shown for that field.
 */
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

public sealed record SolveliaMemoryExportRecord
{
    [Display(Name = "Export ID")]
    public string ExportId { get; init; } = string.Empty;

    [Display(Name = "Kind")]
    public SolveliaMemoryExportKind Kind { get; init; }

    [Display(Name = "Profile ID")]
    public string ProfileId { get; init; } = string.Empty;

    [Display(Name = "Memory Root ID")]
    public string MemoryRootId { get; init; } = string.Empty;

    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    [Display(Name = "File Name")]
    public string FileName { get; init; } = string.Empty;

    [Display(Name = "Relative Path")]
    public string RelativePath { get; init; } = string.Empty;

    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    [Display(Name = "Bytes")]
    public long Bytes { get; init; }

    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    /// <summary>
    /// All three permission flags are false unless the creator sets them.
    /// </summary>
    [Display(Name = "User Approved")]
    public bool UserApproved { get; init; }

    [Display(Name = "Auto Export Allowed")]
    public bool AutoExportAllowed { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    /// <summary>
    /// Defaults to a shared empty array rather than null, so a record built without findings can be
    /// enumerated directly.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
