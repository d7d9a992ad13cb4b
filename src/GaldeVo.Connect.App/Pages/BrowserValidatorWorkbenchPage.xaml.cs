/*
 * Page that binds a view model resolved from the service container and starts no loading of its
 * own.
 */
using GaldeVo.Connect.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class BrowserValidatorWorkbenchPage : Page
{
    public BrowserValidatorWorkbenchPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<BrowserValidatorWorkbenchViewModel>();
    }
}
