/*
 * Binds the permissions page to a view model taken from the app's service container and starts its
 * load when the page is shown.
 */
using Microsoft.Extensions.DependencyInjection;
using GaldeVo.Connect.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class PermissionsPage : Page
{
    public PermissionsPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<PermissionsViewModel>();
        // This runs on every Loaded event, so LoadAsync can run again when navigation puts the
        // page back into the tree.
        Loaded += async (_, _) => await ((PermissionsViewModel)DataContext).LoadAsync();
    }
}
