using System.ComponentModel.DataAnnotations;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.App.ViewModels;

/// <summary>
/// The page has no Loaded handler, so the guide is loaded at construction.
/// </summary>
public sealed class LocalActionRehearsalViewModel : ViewModelBase
{
    private readonly ILocalActionRehearsalService rehearsalService;
    private readonly IUtcClock clock;
    private LocalActionRehearsalGuide guide = new();

    public LocalActionRehearsalViewModel(
        ILocalActionRehearsalService rehearsalService,
        IUtcClock clock)
    {
        this.rehearsalService = rehearsalService;
        this.clock = clock;
        Load();
    }

    [Display(Name = "Guide")]
    public LocalActionRehearsalGuide Guide
    {
        get => guide;
        private set => SetProperty(ref guide, value);
    }

    public void Load()
    {
        Guide = rehearsalService.GetGuide(clock.UtcNow());
    }
}
