/*
 * Binds the review center page to its view model and refreshes it on every Loaded event, calling
 * RefreshAsync instead of a LoadAsync method.
 */
using Microsoft.Extensions.DependencyInjection;
using GaldeVo.Connect.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class ReviewCenterPage : Page
{
    public ReviewCenterPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<ReviewCenterViewModel>();
        Loaded += async (_, _) => await ((ReviewCenterViewModel)DataContext).RefreshAsync();
    }
}
