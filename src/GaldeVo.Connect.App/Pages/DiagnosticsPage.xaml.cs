/*
 * Binds the diagnostics page to a DiagnosticsViewModel from the service container and awaits its
 * RefreshAsync each time Loaded fires.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Controls;
using GaldeVo.Connect.App.ViewModels;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class DiagnosticsPage : Page
{
    public DiagnosticsPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<DiagnosticsViewModel>();
        Loaded += async (_, _) => await ((DiagnosticsViewModel)DataContext).RefreshAsync();
    }
}
