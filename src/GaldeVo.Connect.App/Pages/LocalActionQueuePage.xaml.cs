/*
 * Code-behind that, at construction, binds the page to a LocalActionQueueViewModel resolved from
 * App.Services and does no other work.
 */
using GaldeVo.Connect.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class LocalActionQueuePage : Page
{
    public LocalActionQueuePage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<LocalActionQueueViewModel>();
    }
}
