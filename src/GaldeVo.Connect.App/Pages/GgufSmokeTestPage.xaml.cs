/*
 * Binds the page to a view model from the service container and refreshes it each time Loaded
 * fires.
 */
using GaldeVo.Connect.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class GgufSmokeTestPage : Page
{
    public GgufSmokeTestPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<GgufSmokeTestViewModel>();
        // ConfigureAwait(true) resumes on the UI thread after the refresh.
        Loaded += async (_, _) => await ((GgufSmokeTestViewModel)DataContext).RefreshAsync().ConfigureAwait(true);
    }
}
