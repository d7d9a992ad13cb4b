using System.ComponentModel.DataAnnotations;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

/// <summary>
/// The page has no Loaded handler, so the guide is read once, at construction.
/// </summary>
public sealed class LocalActionRehearsalViewModel : ViewModelBase
{
    public LocalActionRehearsalViewModel(
        ILocalActionRehearsalService rehearsalService,
        IUtcClock clock)
    {
        Guide = rehearsalService.GetGuide(clock.UtcNow());
    }

    [Display(Name = "Guide")]
    public LocalActionRehearsalGuide Guide { get; }
}
