using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Outcome of one background sync pass: one refresh result per active session that was refreshed.
/// </summary>
public sealed record DorteRioBackgroundSyncRunResult
{
    [Display(Name = "Observed UTC")]
    public DateTimeOffset ObservedUtc { get; init; }

    [Display(Name = "Refreshes")]
    public IReadOnlyList<DorteRioActiveSessionRefreshResult> Refreshes { get; init; } = [];

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}
