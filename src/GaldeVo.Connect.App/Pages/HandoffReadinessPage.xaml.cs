/*
 * Sets DataContext to a view model from the app's services, then hooks Loaded to run its
 * asynchronous load.
 */
using GaldeVo.Connect.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class HandoffReadinessPage : Page
{
    public HandoffReadinessPage()
    {
        InitializeComponent();
        // GetRequiredService throws if the view model type is not registered.
        DataContext = App.Services.GetRequiredService<HandoffReadinessViewModel>();
        Loaded += async (_, _) => await ((HandoffReadinessViewModel)DataContext).LoadAsync();
    }
}
