/*
 * Dashboard page that pulls its dashboard, model-picker and chat view models from the app service
 * container and connects its buttons to the main window. Each Loaded event refreshes the dashboard
 * and then focuses the prompt box. Navigation buttons go through Navigate, which shows the main
 * window before switching route. The chat button first passes the trimmed prompt to the chat view
 * model.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using GaldeVo.Connect.App.ViewModels;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class DashboardPage : Page
{
    private readonly DashboardViewModel dashboardViewModel;
    private readonly ModelsViewModel modelPickerViewModel;
    private readonly ChatViewModel chatViewModel;

    public DashboardPage()
    {
        InitializeComponent();
        dashboardViewModel = App.Services.GetRequiredService<DashboardViewModel>();
        modelPickerViewModel = App.Services.GetRequiredService<ModelsViewModel>();
        chatViewModel = App.Services.GetRequiredService<ChatViewModel>();
        // The page and the picker panel get different data contexts, so bindings inside
        // ModelPickerPanel resolve against the models view model, not the dashboard one.
        DataContext = dashboardViewModel;
        ModelPickerPanel.DataContext = modelPickerViewModel;
        Loaded += async (_, _) =>
        {
            await dashboardViewModel.RefreshAsync();
            // Focus is set after the awaited refresh, so the prompt box gets focus only once the
            // dashboard data has loaded.
            DashboardPromptInput.Focus(FocusState.Programmatic);
        };
    }

    public void SetAdvancedMode(bool isAdvancedMode)
    {
        SimpleModeBanner.Visibility = isAdvancedMode ? Visibility.Collapsed : Visibility.Visible;
        AdvancedModeBanner.Visibility = isAdvancedMode ? Visibility.Visible : Visibility.Collapsed;
        AdvancedOptionsPanel.Visibility = isAdvancedMode ? Visibility.Visible : Visibility.Collapsed;
        // A zero width collapses the options column so the other columns take its space, while
        // advanced mode gives it a fixed width of 390.
        AdvancedOptionsColumn.Width = isAdvancedMode ? new GridLength(390) : new GridLength(0);
        DashboardModeStateText.Text = isAdvancedMode ? "Mode applied: Advanced controls" : "Mode applied: Simple home";
        DashboardModeEffectSummary.Text = isAdvancedMode
            ? "Advanced: diagnostics visible"
            : "Simple: model, actions, prompts";
    }

    private void OpenApprovalQueue_Click(object sender, RoutedEventArgs args)
        => Navigate("ApprovalQueue");

    private void OpenDevicePairing_Click(object sender, RoutedEventArgs args)
        => Navigate("DevicePairing");

    private void OpenSettings_Click(object sender, RoutedEventArgs args)
        => Navigate("Settings");

    private void OpenPluginSettings_Click(object sender, RoutedEventArgs args)
    {
        var window = App.Services.GetRequiredService<MainWindow>();
        window.ShowFromTaskbarCorner();
        window.NavigateToSettingsTab("GaldeVo.Settings.Plugins.Tab");
    }

    private void OpenDogfoodSuite_Click(object sender, RoutedEventArgs args)
        => Navigate("UxSmokeTest");

    private async void OpenModelPicker_Click(object sender, RoutedEventArgs args)
    {
        // The overlay is made visible before the await, so it appears at once while the picker
        // list refreshes.
        ModelPickerOverlay.Visibility = Visibility.Visible;
        await modelPickerViewModel.RefreshModelPickerAsync();
    }

    private void CloseModelPicker_Click(object sender, RoutedEventArgs args)
        => ModelPickerOverlay.Visibility = Visibility.Collapsed;

    private void OpenChat_Click(object sender, RoutedEventArgs args)
    {
        var prompt = DashboardPromptInput.Text?.Trim();
        // For input "  summarize notes " the prompt becomes "summarize notes". Null or blank input
        // leaves PromptText unchanged, and navigation to Chat happens either way.
        if (!string.IsNullOrWhiteSpace(prompt))
        {
            chatViewModel.PromptText = prompt;
        }

        Navigate("Chat");
    }

    private static void Navigate(string route)
    {
        var window = App.Services.GetRequiredService<MainWindow>();
        // The window is shown first, so the route is switched on a window already brought into
        // view.
        window.ShowFromTaskbarCorner();
        window.NavigateToRoute(route);
    }
}
