/*
 * Holds a versioned catalog document: a schema version defaulting to the v1 identifier, an update
 * timestamp, and a read-only entry list defaulting to empty.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelCatalogDocument
{
    [Display(Name = "Schema Version")]
    public string SchemaVersion { get; init; } = "galdevo.local-model-catalog.v1";

    [Display(Name = "Updated UTC")]
    public DateTimeOffset UpdatedUtc { get; init; }

    [Display(Name = "Entries")]
    public IReadOnlyList<LocalModelCatalogEntry> Entries { get; init; } = Array.Empty<LocalModelCatalogEntry>();
}
