/*
 * Binds the files page to a FilesViewModel from the service container and refreshes it on each
 * Loaded event, resuming on the captured UI context after the await.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using GaldeVo.Connect.App.ViewModels;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class FilesPage : Page
{
    public FilesPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<FilesViewModel>();
        Loaded += async (_, _) => await ((FilesViewModel)DataContext).RefreshAsync().ConfigureAwait(true);
    }
}
