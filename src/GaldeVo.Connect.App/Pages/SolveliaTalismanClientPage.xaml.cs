/*
 * Page that takes its view model from the app's service container as its DataContext and awaits
 * the view model's LoadAsync when the page loads.
 */
using GaldeVo.Connect.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class SolveliaTalismanClientPage : Page
{
    public SolveliaTalismanClientPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<SolveliaTalismanClientViewModel>();
        // Loaded can fire again whenever the page re-enters the visual tree, so LoadAsync may run
        // more than once.
        Loaded += async (_, _) => await ((SolveliaTalismanClientViewModel)DataContext).LoadAsync();
    }
}
