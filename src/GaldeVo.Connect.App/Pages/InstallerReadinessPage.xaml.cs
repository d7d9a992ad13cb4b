/*
 * Binds the page to an InstallerReadinessViewModel from App.Services and refreshes that view model
 * whenever the page loads.
 */
using GaldeVo.Connect.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class InstallerReadinessPage : Page
{
    public InstallerReadinessPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<InstallerReadinessViewModel>();
        // Loaded fires each time the page enters the visual tree, so navigating back to the page
        // repeats the refresh.
        Loaded += async (_, _) => await ((InstallerReadinessViewModel)DataContext).RefreshAsync();
    }
}
