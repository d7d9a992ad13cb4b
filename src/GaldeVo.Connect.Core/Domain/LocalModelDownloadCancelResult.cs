/*
 * Immutable record reporting what cancelling a local model download cleaned up: the partial file
 * and stage manifest paths, whether each was deleted, the bytes reclaimed, and any findings.
 * Display attributes give each property a readable label.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelDownloadCancelResult
{
    [Display(Name = "Catalog Entry ID")]
    public string CatalogEntryId { get; init; } = string.Empty;

    [Display(Name = "File Name")]
    public string FileName { get; init; } = string.Empty;

    [Display(Name = "Partial Path")]
    public string PartialPath { get; init; } = string.Empty;

    [Display(Name = "Stage Manifest Path")]
    public string StageManifestPath { get; init; } = string.Empty;

    [Display(Name = "Bytes Reclaimed")]
    public long BytesReclaimed { get; init; }

    [Display(Name = "Partial Deleted")]
    public bool PartialDeleted { get; init; }

    [Display(Name = "Stage Manifest Deleted")]
    public bool StageManifestDeleted { get; init; }

    /// <summary>
    /// Defaults to an empty list rather than null, so callers can enumerate it without checking.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}
