using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// State of the background sync loop; LastRun is null until the first pass has finished.
/// </summary>
public sealed record DorteRioBackgroundSyncSnapshot
{
    [Display(Name = "Running")]
    public bool IsRunning { get; init; }

    [Display(Name = "Last Run")]
    public DorteRioBackgroundSyncRunResult? LastRun { get; init; }
}
