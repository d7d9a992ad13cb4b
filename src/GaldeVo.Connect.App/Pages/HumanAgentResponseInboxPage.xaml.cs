/*
 * Sets the page's DataContext to a view model from the app's services, making it the source for
 * the page's bindings.
 */
using GaldeVo.Connect.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class HumanAgentResponseInboxPage : Page
{
    public HumanAgentResponseInboxPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<HumanAgentResponseInboxViewModel>();
    }
}
