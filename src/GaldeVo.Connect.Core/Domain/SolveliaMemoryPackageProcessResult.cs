/*
 * Summarises one pass over a memory-package intake directory as an immutable record. It holds the
 * scanned, ready, imported and blocked totals, the candidates, the imported profiles, the blocked
 * package names, the registry and the findings. It also records whether runtime execution and auto
 * export are allowed. Display attributes give each property a label for presentation driven by
 * DataAnnotations.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record SolveliaMemoryPackageProcessResult
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Intake Directory")]
    public string IntakeDirectory { get; init; } = string.Empty;

    /// <summary>
    /// Outcome is Blocked unless an initializer sets another value.
    /// </summary>
    [Display(Name = "Outcome")]
    public SolveliaMemoryPackageOutcome Outcome { get; init; } = SolveliaMemoryPackageOutcome.Blocked;

    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;

    /// <summary>
    /// The four counts are separate ints, and nothing here ties them to each other or to the list
    /// lengths.
    /// </summary>
    [Display(Name = "Scanned Count")]
    public int ScannedCount { get; init; }

    [Display(Name = "Ready Count")]
    public int ReadyCount { get; init; }

    [Display(Name = "Imported Count")]
    public int ImportedCount { get; init; }

    [Display(Name = "Blocked Count")]
    public int BlockedCount { get; init; }

    /// <summary>
    /// The collections default to empty arrays, so enumerating them needs no null check unless null
    /// is assigned.
    /// </summary>
    [Display(Name = "Candidates")]
    public IReadOnlyList<SolveliaMemoryPackageCandidate> Candidates { get; init; } = Array.Empty<SolveliaMemoryPackageCandidate>();

    [Display(Name = "Imported Profiles")]
    public IReadOnlyList<SolveliaMemoryProfileEntry> ImportedProfiles { get; init; } = Array.Empty<SolveliaMemoryProfileEntry>();

    [Display(Name = "Blocked Package Names")]
    public IReadOnlyList<string> BlockedPackageNames { get; init; } = Array.Empty<string>();

    [Display(Name = "Registry")]
    public SolveliaMemoryProfileRegistryDocument Registry { get; init; } = new();

    /// <summary>
    /// Both permission flags default to false.
    /// </summary>
    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Auto Export Allowed")]
    public bool AutoExportAllowed { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
