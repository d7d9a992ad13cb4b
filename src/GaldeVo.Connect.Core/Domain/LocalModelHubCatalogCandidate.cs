/*
 * An immutable record describing one Hub model file offered for the local catalog. It holds where
 * the file comes from (repository, revision, file path, source URI), its checksum, size, license
 * and download count, a hardware-fit label, runtime compatibility and selection details, and the
 * catalog entry it would become. Strings default to empty and nested objects to new instances, so
 * members start non-null unless an initializer sets them otherwise.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// App-owned candidate summary for later app-catalog and selected-model metadata updates.
/// </summary>
public sealed record LocalModelHubCatalogCandidate
{
    [Display(Name = "Repository ID")]
    public string RepositoryId { get; init; } = string.Empty;

    [Display(Name = "Revision")]
    public string Revision { get; init; } = string.Empty;

    [Display(Name = "Hub File Path")]
    public string HubFilePath { get; init; } = string.Empty;

    [Display(Name = "Catalog File Name")]
    public string CatalogFileName { get; init; } = string.Empty;

    [Display(Name = "Source URI")]
    public string SourceUri { get; init; } = string.Empty;

    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to zero when not set; as a long it can hold sizes past the Int32 limit of about 2
    /// GB.
    /// </summary>
    [Display(Name = "Size Bytes")]
    public long SizeBytes { get; init; }

    [Display(Name = "License ID")]
    public string LicenseId { get; init; } = string.Empty;

    [Display(Name = "Repository Downloads")]
    public long RepositoryDownloads { get; init; }

    [Display(Name = "Hardware Fit")]
    public string HardwareFit { get; init; } = string.Empty;

    [Display(Name = "Managed Runtime Compatibility")]
    public LocalModelHubManagedRuntimeCompatibility ManagedRuntimeCompatibility { get; init; } =
        new();

    [Display(Name = "Selection Summary")]
    public LocalModelHubCatalogCandidateSelectionSummary SelectionSummary { get; init; } = new();

    /// <summary>
    /// Defaults to false. LocalModelHubCatalogDisplayProjection.Create counts only candidates with
    /// this set, so an unset flag leaves a candidate out of every ready count and status message.
    /// </summary>
    [Display(Name = "Catalog Ready")]
    public bool CatalogReady { get; init; }

    [Display(Name = "Catalog Entry")]
    public LocalModelCatalogEntry CatalogEntry { get; init; } = new();

    /// <summary>
    /// Per-candidate notes. The display projection appends only the search result's Findings to its
    /// status text, never these.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
