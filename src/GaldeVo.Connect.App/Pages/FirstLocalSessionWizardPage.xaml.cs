/*
 * Binds the first-session wizard page to its view model from the service container, and the page
 * itself runs no loading step.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Controls;
using GaldeVo.Connect.App.ViewModels;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class FirstLocalSessionWizardPage : Page
{
    public FirstLocalSessionWizardPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<FirstLocalSessionWizardViewModel>();
    }
}
