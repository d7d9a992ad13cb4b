/*
 * Binds the receipt timeline page to a view model from the service container; unlike most sibling
 * pages, it starts no load on Loaded.
 */
using Microsoft.Extensions.DependencyInjection;
using GaldeVo.Connect.App.ViewModels;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class ReceiptTimelineReviewPage : Page
{
    public ReceiptTimelineReviewPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<ReceiptTimelineReviewViewModel>();
    }
}
