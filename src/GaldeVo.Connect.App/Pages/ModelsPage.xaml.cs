/*
 * Binds the page to a ModelsViewModel from App.Services and, on every Loaded event, awaits its
 * startup model-setup refresh.
 */
using GaldeVo.Connect.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class ModelsPage : Page
{
    public ModelsPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<ModelsViewModel>();
        Loaded += async (_, _) => await ((ModelsViewModel)DataContext).RefreshForStartupModelSetupAsync();
    }
}
