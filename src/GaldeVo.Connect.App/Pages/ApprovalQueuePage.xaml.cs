/*
 * Page bound to an approval queue view model resolved from the app's service container.
 */
using GaldeVo.Connect.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class ApprovalQueuePage : Page
{
    public ApprovalQueuePage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<ApprovalQueueViewModel>();
        // Loads the queue on Loaded; the cast relies on DataContext still being that view model.
        Loaded += async (_, _) => await ((ApprovalQueueViewModel)DataContext).LoadAsync();
    }
}
