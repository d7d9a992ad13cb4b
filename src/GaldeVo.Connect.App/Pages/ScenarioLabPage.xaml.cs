/*
 * Binds the scenario lab page to its view model from the service container without starting any
 * work when the page loads.
 */
using Microsoft.Extensions.DependencyInjection;
using GaldeVo.Connect.App.ViewModels;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class ScenarioLabPage : Page
{
    public ScenarioLabPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<ScenarioLabViewModel>();
    }
}
