/*
 * Binds the developer gateway guide page to its view model resolved from the service container,
 * with no loading step run on Loaded.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Controls;
using GaldeVo.Connect.App.ViewModels;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class DeveloperGatewayGuidePage : Page
{
    public DeveloperGatewayGuidePage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<DeveloperGatewayGuideViewModel>();
    }
}
