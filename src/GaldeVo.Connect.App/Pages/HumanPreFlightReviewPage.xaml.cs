/*
 * Code-behind that, at construction, binds the page to a HumanPreFlightReviewViewModel resolved
 * from App.Services and does no other work.
 */
using GaldeVo.Connect.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class HumanPreFlightReviewPage : Page
{
    public HumanPreFlightReviewPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<HumanPreFlightReviewViewModel>();
    }
}
