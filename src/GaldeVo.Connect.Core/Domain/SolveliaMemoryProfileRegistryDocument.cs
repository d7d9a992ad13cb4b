/*
 * Immutable record for a registry of memory profiles. It holds profile entries, long-term memory
 * roots, load sessions and export records, along with two permission flags and the last-loaded
 * profile ID. Each collection starts empty, and nothing here links the lists to each other.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record SolveliaMemoryProfileRegistryDocument
{
    /// <summary>
    /// Defaults to a fixed format identifier; an initializer can replace it, so this value alone
    /// does not guarantee the document's format.
    /// </summary>
    [Display(Name = "Schema Version")]
    public string SchemaVersion { get; init; } = "galdevo.solvelia-memory-profile-registry.v1";

    [Display(Name = "Updated UTC")]
    public DateTimeOffset UpdatedUtc { get; init; }

    [Display(Name = "Last Loaded Profile ID")]
    public string LastLoadedProfileId { get; init; } = string.Empty;

    /// <summary>
    /// Like the runtime flag below, this starts false unless it is set explicitly, so a freshly
    /// created registry permits neither switching nor runtime execution.
    /// </summary>
    [Display(Name = "Switching Allowed")]
    public bool SwitchingAllowed { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Profiles")]
    public IReadOnlyList<SolveliaMemoryProfileEntry> Profiles { get; init; } = Array.Empty<SolveliaMemoryProfileEntry>();

    [Display(Name = "Long Term Memory Roots")]
    public IReadOnlyList<SolveliaLongTermMemoryRoot> LongTermMemoryRoots { get; init; } = Array.Empty<SolveliaLongTermMemoryRoot>();

    [Display(Name = "Load Sessions")]
    public IReadOnlyList<SolveliaMemoryLoadSession> LoadSessions { get; init; } = Array.Empty<SolveliaMemoryLoadSession>();

    [Display(Name = "Exports")]
    public IReadOnlyList<SolveliaMemoryExportRecord> Exports { get; init; } = Array.Empty<SolveliaMemoryExportRecord>();
}
