/*
 * Page bound to an agent status view model resolved from the app's service container.
 */
using GaldeVo.Connect.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class AgentStatusPage : Page
{
    public AgentStatusPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<AgentStatusViewModel>();
        // Refreshes on Loaded, so data is fetched once the page is in the visual tree.
        Loaded += async (_, _) => await ((AgentStatusViewModel)DataContext).RefreshAsync();
    }
}
