/*
 * Binds the page to a view model from the app's service container and starts its load on Loaded.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using GaldeVo.Connect.App.ViewModels;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class FirstRunDemoPage : Page
{
    public FirstRunDemoPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<FirstRunDemoViewModel>();
        // The cast reads DataContext when Loaded fires, so DataContext must still hold this view
        // model type then.
        Loaded += async (_, _) => await ((FirstRunDemoViewModel)DataContext).LoadAsync();
    }
}
