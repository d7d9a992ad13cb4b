using System.ComponentModel.DataAnnotations;

namespace SOLVELIA.LmRuntime.Governance;

/// <summary>
/// Immutable entry in a deterministic evdavex control trace.
/// </summary>
public sealed class EvdavexTraceEntry
{
    /// <summary>
    /// Zero-based sequence number.
    /// </summary>
    [Display(Name = "Sequence")]
    public long Sequence { get; init; }

    /// <summary>
    /// Normalized request represented by this entry.
    /// </summary>
    [Display(Name = "Request")]
    public EvdavexTraceRequest Request { get; init; } = new();

    /// <summary>
    /// Hash of the prior entry.
    /// </summary>
    [Display(Name = "Previous Hash")]
    public string PreviousHash { get; init; } = string.Empty;

    /// <summary>
    /// Content hash over the stable payload.
    /// </summary>
    [Display(Name = "Content Hash")]
    public string ContentHash { get; init; } = string.Empty;
}
