/*
 * Page that resolves UxSmokeTestViewModel from the app's service container as its DataContext and
 * awaits that view model's RefreshAsync each time the page's Loaded event fires.
 */
using GaldeVo.Connect.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class UxSmokeTestPage : Page
{
    public UxSmokeTestPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<UxSmokeTestViewModel>();
        Loaded += async (_, _) => await ((UxSmokeTestViewModel)DataContext).RefreshAsync();
    }
}
