/*
 * Immutable record for one snapshot of a memory profile. It holds the snapshot's location, its
 * size and hash values, an approval flag, a runtime execution flag and a list of findings.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record SolveliaMemoryProfileSnapshotRecord
{
    [Display(Name = "Snapshot ID")]
    public string SnapshotId { get; init; } = string.Empty;

    [Display(Name = "Profile ID")]
    public string ProfileId { get; init; } = string.Empty;

    [Display(Name = "Display Name")]
    public string DisplayName { get; init; } = string.Empty;

    [Display(Name = "Relative Path")]
    public string RelativePath { get; init; } = string.Empty;

    [Display(Name = "File Count")]
    public int FileCount { get; init; }

    /// <summary>
    /// Typed as long so totals above about 2 GB, the limit of int, fit.
    /// </summary>
    [Display(Name = "Bytes")]
    public long Bytes { get; init; }

    /// <summary>
    /// Left empty by default, so an empty string means no hash was supplied.
    /// </summary>
    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    [Display(Name = "Created UTC")]
    public DateTimeOffset CreatedUtc { get; init; }

    /// <summary>
    /// This flag and the one below both default to false, so a snapshot counts as unapproved and
    /// non-executable unless it is set otherwise.
    /// </summary>
    [Display(Name = "User Approved")]
    public bool UserApproved { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    /// <summary>
    /// Plain text notes; defaults to an empty array, never null.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
