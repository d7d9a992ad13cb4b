/*
 * Resolves the view model from the app's services, sets it as DataContext, and awaits its load
 * whenever the page fires Loaded.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using GaldeVo.Connect.App.ViewModels;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class GovernancePage : Page
{
    public GovernancePage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<GovernanceViewModel>();
        Loaded += async (_, _) => await ((GovernanceViewModel)DataContext).LoadAsync();
    }
}
