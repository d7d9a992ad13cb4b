/*
 * Binds the page to a view model from the app's service container; the constructor starts no data
 * load.
 */
using GaldeVo.Connect.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class HumanAgentBriefPage : Page
{
    public HumanAgentBriefPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<HumanAgentBriefViewModel>();
    }
}
