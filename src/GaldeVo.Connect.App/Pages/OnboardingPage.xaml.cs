/*
 * Binds the page to an OnboardingViewModel from App.Services and, on every Loaded event, awaits
 * that view model's refresh.
 */
using GaldeVo.Connect.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class OnboardingPage : Page
{
    public OnboardingPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<OnboardingViewModel>();
        Loaded += async (_, _) => await ((OnboardingViewModel)DataContext).RefreshAsync();
    }
}
