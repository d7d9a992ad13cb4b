using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Local allowlisted desktop action requested by dorterio Connect.
/// Values are kept in memory only for owner review/preview metadata and must
/// never be included in connector handoff/status metadata.
/// </summary>
public sealed record DorteRioDesktopAction
{
    [Display(Name = "Action Type")]
    public string ActionType { get; init; } = string.Empty;

    [Display(Name = "In-Memory Target")]
    public string Target { get; init; } = string.Empty;

    [Display(Name = "In-Memory Text")]
    public string Text { get; init; } = string.Empty;

    [Display(Name = "Hotkey")]
    public string Hotkey { get; init; } = string.Empty;

    /// <summary>
    /// Null means no coordinate was supplied, which differs from an explicit 0.
    /// </summary>
    [Display(Name = "X")]
    public int? X { get; init; }

    [Display(Name = "Y")]
    public int? Y { get; init; }

    /// <summary>
    /// Null means no duration was given.
    /// </summary>
    [Display(Name = "Seconds")]
    public double? Seconds { get; init; }

    /// <summary>
    /// Defaults to 1, so a request that leaves it unset still asks for a single click.
    /// </summary>
    [Display(Name = "Click Count")]
    public int ClickCount { get; init; } = 1;
}
