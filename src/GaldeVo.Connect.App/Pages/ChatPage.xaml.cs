using GaldeVo.Connect.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class ChatPage : Page
{
    public ChatPage()
    {
        InitializeComponent();
        DataContext = App.Services.GetRequiredService<ChatViewModel>();
        // Load the available models once the page is live.
        Loaded += async (_, _) =>
        {
            // ConfigureAwait(true) keeps the continuation on the UI thread, which the focus call
            // below requires.
            await ((ChatViewModel)DataContext).RefreshModelsAsync().ConfigureAwait(true);
            // Focus the composer so the page opens ready to type into.
            PromptTextBox.Focus(FocusState.Programmatic);
        };
    }

    // Shortcuts to the Models and Memory pages of the main window.
    private void OpenModels_Click(object sender, RoutedEventArgs args)
    {
        // The main window is resolved from the container, so this must be the same instance that
        // is already shown.
        var window = App.Services.GetRequiredService<MainWindow>();
        // Show the window before navigating so the route change lands in a visible window.
        window.ShowFromTaskbarCorner();
        window.NavigateToRoute("Models");
    }

    private void OpenMemory_Click(object sender, RoutedEventArgs args)
    {
        var window = App.Services.GetRequiredService<MainWindow>();
        window.ShowFromTaskbarCorner();
        window.NavigateToRoute("Memory");
    }
}
