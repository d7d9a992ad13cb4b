using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Metadata-only result of running one desktop action; typed text and targets are never copied here.
/// </summary>
public sealed record DorteRioDesktopActionResult
{
    [Display(Name = "Action Type")]
    public string ActionType { get; init; } = string.Empty;

    [Display(Name = "Executed")]
    public bool Executed { get; init; }

    [Display(Name = "Display Message")]
    public string DisplayMessage { get; init; } = string.Empty;

    /// <summary>
    /// Set only by list_windows.
    /// </summary>
    [Display(Name = "Visible Window Count")]
    public int? VisibleWindowCount { get; init; }
}
