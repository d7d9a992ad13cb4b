/*
 * Binds the page to its view model from the app's services; the constructor starts no load of its
 * own.
 */
using GaldeVo.Connect.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class HumanMemoryNavigatorPage : Page
{
    public HumanMemoryNavigatorPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<HumanMemoryNavigatorViewModel>();
    }
}
