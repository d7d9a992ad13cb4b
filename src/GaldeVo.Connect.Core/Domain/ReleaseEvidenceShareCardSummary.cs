/*
 * Describes one share card file: its name, local path, format, size and last write time, plus two
 * flags.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record ReleaseEvidenceShareCardSummary
{
    [Display(Name = "File Name")]
    public string FileName { get; init; } = string.Empty;

    [Display(Name = "Local Path")]
    public string LocalPath { get; init; } = string.Empty;

    [Display(Name = "Format")]
    public string Format { get; init; } = string.Empty;

    /// <summary>
    /// Size and timestamp default to zero and default(DateTimeOffset) when not set.
    /// </summary>
    [Display(Name = "Size Bytes")]
    public long SizeBytes { get; init; }

    [Display(Name = "Last Write UTC")]
    public DateTimeOffset LastWriteUtc { get; init; }

    /// <summary>
    /// IsAppLocal starts true while IncludesPrivateNotes starts false, so an instance built without
    /// them reports an app-local card without private notes.
    /// </summary>
    [Display(Name = "Is App Local")]
    public bool IsAppLocal { get; init; } = true;

    [Display(Name = "Includes Private Notes")]
    public bool IncludesPrivateNotes { get; init; }
}
