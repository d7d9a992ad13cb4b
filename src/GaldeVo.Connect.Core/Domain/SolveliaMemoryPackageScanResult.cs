/*
 * Immutable record for one scan of an intake directory, with its time, directory, boundary object
 * and list of package candidates.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record SolveliaMemoryPackageScanResult
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Intake Directory")]
    public string IntakeDirectory { get; init; } = string.Empty;

    [Display(Name = "Boundary")]
    public SolveliaMemoryPackageBoundary Boundary { get; init; } = new();

    /// <summary>
    /// Defaults to a shared empty array, so a result built without candidates enumerates as empty
    /// rather than null.
    /// </summary>
    [Display(Name = "Candidates")]
    public IReadOnlyList<SolveliaMemoryPackageCandidate> Candidates { get; init; } = Array.Empty<SolveliaMemoryPackageCandidate>();
}
