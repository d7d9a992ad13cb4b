/*
 * Page that resolves WindowsBuildRemediationViewModel from the app's service container into
 * DataContext and awaits its LoadAsync each time Loaded fires, including any later re-entry into
 * the visual tree.
 */
using GaldeVo.Connect.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class WindowsBuildRemediationPage : Page
{
    public WindowsBuildRemediationPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<WindowsBuildRemediationViewModel>();
        Loaded += async (_, _) => await ((WindowsBuildRemediationViewModel)DataContext).LoadAsync();
    }
}
