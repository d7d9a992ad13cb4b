/*
 * Connects the release evidence page to its view model from the service container and calls
 * LoadAsync once the page is loaded.
 */
using Microsoft.Extensions.DependencyInjection;
using GaldeVo.Connect.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class ReleaseEvidenceCenterPage : Page
{
    public ReleaseEvidenceCenterPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<ReleaseEvidenceCenterViewModel>();
        // The cast expects DataContext to still hold the view model set above; if it were replaced
        // first, the cast would throw.
        Loaded += async (_, _) => await ((ReleaseEvidenceCenterViewModel)DataContext).LoadAsync();
    }
}
