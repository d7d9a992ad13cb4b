/*
 * Immutable record pairing a schema version with read-only lists of local permission requests and
 * grants, each labeled for display.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain
{
    public sealed record PermissionManifestDocument
    {
        [Display(Name = "Schema Version")]
        public string SchemaVersion { get; init; } = "1.0";

        /// <summary>
        /// Both lists default to empty arrays, so a list left unset enumerates as empty rather than
        /// null.
        /// </summary>
        [Display(Name = "Requests")]
        public IReadOnlyList<LocalPermissionRequest> Requests { get; init; } = System.Array.Empty<LocalPermissionRequest>();

        [Display(Name = "Grants")]
        public IReadOnlyList<LocalPermissionGrant> Grants { get; init; } = System.Array.Empty<LocalPermissionGrant>();
    }
}
