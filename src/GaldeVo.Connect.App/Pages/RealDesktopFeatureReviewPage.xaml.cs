/*
 * Binds the desktop feature review page to its view model from the service container and loads its
 * data each time the page is loaded.
 */
using Microsoft.Extensions.DependencyInjection;
using GaldeVo.Connect.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class RealDesktopFeatureReviewPage : Page
{
    public RealDesktopFeatureReviewPage()
    {
        InitializeComponent();
        // GetRequiredService throws if the view model type is not registered, so a missing
        // registration makes page construction fail.
        DataContext = App.Services.GetRequiredService<RealDesktopFeatureReviewViewModel>();
        Loaded += async (_, _) => await ((RealDesktopFeatureReviewViewModel)DataContext).LoadAsync();
    }
}
