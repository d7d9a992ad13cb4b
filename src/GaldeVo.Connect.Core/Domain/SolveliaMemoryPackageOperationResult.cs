/*
 * Holds the result of one memory-package action as an immutable record: the action, its outcome
 * and message, any related records that apply, the profile registry and the findings. Each
 * property has a Display name, so code that labels fields from DataAnnotations metadata can show
 * it.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record SolveliaMemoryPackageOperationResult
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Action")]
    public SolveliaMemoryPackageAction Action { get; init; }

    /// <summary>
    /// If no initializer sets it, Outcome stays Blocked.
    /// </summary>
    [Display(Name = "Outcome")]
    public SolveliaMemoryPackageOutcome Outcome { get; init; } = SolveliaMemoryPackageOutcome.Blocked;

    [Display(Name = "Message")]
    public string Message { get; init; } = string.Empty;

    /// <summary>
    /// Candidate through Snapshot are nullable and default to null, so check each one before use.
    /// </summary>
    [Display(Name = "Candidate")]
    public SolveliaMemoryPackageCandidate? Candidate { get; init; }

    [Display(Name = "Profile")]
    public SolveliaMemoryProfileEntry? Profile { get; init; }

    [Display(Name = "Load Session")]
    public SolveliaMemoryLoadSession? LoadSession { get; init; }

    [Display(Name = "Export")]
    public SolveliaMemoryExportRecord? Export { get; init; }

    [Display(Name = "File")]
    public SolveliaMemoryProfileFileEntry? File { get; init; }

    [Display(Name = "Snapshot")]
    public SolveliaMemoryProfileSnapshotRecord? Snapshot { get; init; }

    /// <summary>
    /// Registry and Findings default to a new document and an empty array, so neither is null
    /// unless an initializer sets it to null.
    /// </summary>
    [Display(Name = "Registry")]
    public SolveliaMemoryProfileRegistryDocument Registry { get; init; } = new();

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
