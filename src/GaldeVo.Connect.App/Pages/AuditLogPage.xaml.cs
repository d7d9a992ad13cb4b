/*
 * Page bound to an audit log view model taken from the service container.
 */
using GaldeVo.Connect.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class AuditLogPage : Page
{
    public AuditLogPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<AuditLogViewModel>();
        // Starts loading once the page is in the visual tree, not in the constructor.
        Loaded += async (_, _) => await ((AuditLogViewModel)DataContext).LoadAsync();
    }
}
