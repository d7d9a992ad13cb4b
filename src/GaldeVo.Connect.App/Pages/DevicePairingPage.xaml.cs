/*
 * Binds the page to a DevicePairingViewModel from the service container and awaits its LoadAsync
 * whenever Loaded fires, casting DataContext back to that type.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using GaldeVo.Connect.App.ViewModels;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class DevicePairingPage : Page
{
    public DevicePairingPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<DevicePairingViewModel>();
        Loaded += async (_, _) => await ((DevicePairingViewModel)DataContext).LoadAsync();
    }
}
