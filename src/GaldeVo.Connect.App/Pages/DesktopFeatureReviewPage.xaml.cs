/*
 * Binds the page to a DesktopFeatureReviewViewModel from the service container and awaits its
 * RefreshAsync whenever Loaded fires, casting DataContext back to that type.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Controls;
using GaldeVo.Connect.App.ViewModels;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class DesktopFeatureReviewPage : Page
{
    public DesktopFeatureReviewPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<DesktopFeatureReviewViewModel>();
        Loaded += async (_, _) => await ((DesktopFeatureReviewViewModel)DataContext).RefreshAsync();
    }
}
