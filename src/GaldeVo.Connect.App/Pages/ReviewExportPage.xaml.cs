/*
 * Binds the review export page to a view model from the service container; nothing starts when the
 * page loads.
 */
using Microsoft.Extensions.DependencyInjection;
using GaldeVo.Connect.App.ViewModels;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class ReviewExportPage : Page
{
    public ReviewExportPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<ReviewExportViewModel>();
    }
}
