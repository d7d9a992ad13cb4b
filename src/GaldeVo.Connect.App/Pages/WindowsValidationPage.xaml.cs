/*
 * Page that sets DataContext to WindowsValidationViewModel from the app's service container and
 * awaits that view model's RefreshAsync whenever the page's Loaded event fires.
 */
using GaldeVo.Connect.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class WindowsValidationPage : Page
{
    public WindowsValidationPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<WindowsValidationViewModel>();
        Loaded += async (_, _) => await ((WindowsValidationViewModel)DataContext).RefreshAsync();
    }
}
