/*
 * Binds the runtime page to its view model and runs its evaluation each time the page is loaded.
 */
using Microsoft.Extensions.DependencyInjection;
using GaldeVo.Connect.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class RuntimePage : Page
{
    public RuntimePage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<RuntimeViewModel>();
        // ConfigureAwait(true) resumes the handler on the UI thread's context, which is also what
        // await does by default.
        Loaded += async (_, _) => await ((RuntimeViewModel)DataContext).EvaluateAsync().ConfigureAwait(true);
    }
}
