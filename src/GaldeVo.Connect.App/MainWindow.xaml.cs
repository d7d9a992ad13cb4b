/*
 * Hosts the app's navigation shell: a NavigationView whose tagged menu items map route keys to
 * page types loaded into ContentFrame, plus a header security-status badge and a collapsible
 * developer diagnostics rail. A simple/advanced mode flag, kept in advancedModeEnabled, decides
 * which menu items are visible and is pushed into the dashboard or settings page after every
 * navigation. Closing the window is intercepted so the window is hidden through the Win32
 * ShowWindow call instead of closed, until PrepareForExplicitQuit is called. The saved appearance
 * theme is read once when the shell root first loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using GaldeVo.Connect.App.Pages;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using WinRT.Interop;

namespace GaldeVo.Connect.App;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Command values passed to ShowWindow: 0 hides the window and 5 shows it again.
    /// </summary>
    private const int ShowWindowHide = 0;
    private const int ShowWindowShow = 5;

    /// <summary>
    /// Filled lazily by GetAppWindow and reused, because both the constructor and the closing logic
    /// need the same AppWindow.
    /// </summary>
    private AppWindow? appWindow;
    private IntPtr windowHandle;
    /// <summary>
    /// Once set, OnAppWindowClosing lets the close go through instead of hiding the window.
    /// </summary>
    private bool explicitQuitRequested;
    /// <summary>
    /// Shared mode state read by SyncCurrentPageMode, so pages created by later navigations get the
    /// current mode.
    /// </summary>
    private bool advancedModeEnabled;

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    public MainWindow()
    {
        // The backdrop, branding and close interception all need the native window, and the mode
        // call needs the XAML elements, so InitializeComponent must run first.
        InitializeComponent();
        ApplyModernBackdrop();
        ApplyWindowBranding();
        InitializeTaskbarCornerResidency();
        SetDeveloperModeEnabled(false);
        // Navigated is attached after the initial mode call, so the frame's first page picks up
        // the mode through this handler.
        ContentFrame.Navigated += ContentFrame_Navigated;
        ShellRoot.Loaded += ShellRoot_Loaded;
    }

    public void ShowFromTaskbarCorner()
    {
        ShowWindow(GetWindowHandle(), ShowWindowShow);
        Activate();
    }

    public void ApplyAppearanceTheme(string preference)
    {
        ShellRoot.RequestedTheme = AppSettingsThemeToElementTheme(preference);
    }

    /// <summary>
    /// Unsubscribing as well as setting the flag means a later close is no longer cancelled even if
    /// the handler stays attached somewhere else.
    /// </summary>
    public void PrepareForExplicitQuit()
    {
        explicitQuitRequested = true;
        GetAppWindow().Closing -= OnAppWindowClosing;
    }

    public void NavigateToRoute(string routeKey)
    {
        var pageType = ResolvePageType(routeKey);

        // Setting SelectedItem below raises SelectionChanged, which calls this method again with
        // the same key. The page-type check stops that second call from pushing another frame
        // entry. Page keys match case-sensitively, and any unknown key resolves to DashboardPage.
        if (ContentFrame.CurrentSourcePageType != pageType)
        {
            ContentFrame.Navigate(pageType);
        }
        SyncCurrentPageMode();

        // NavigationView selection is optional for deep links such as Models.
        // Page navigation remains the source of truth for the content pane.
        var selectedItem = RootNavigation.MenuItems
            .OfType<NavigationViewItem>()
            .FirstOrDefault(item => string.Equals(item.Tag as string, routeKey, StringComparison.OrdinalIgnoreCase));

        if (selectedItem is not null)
        {
            RootNavigation.SelectedItem = selectedItem;
        }
    }

    public void NavigateToSettingsTab(string settingsTabAutomationId)
    {
        // If the frame's content is not a SettingsPage after this navigation, the tab request is
        // dropped without error.
        NavigateToRoute("Settings");

        if (ContentFrame.Content is SettingsPage settingsPage)
        {
            settingsPage.SelectSettingsTabByAutomationId(settingsTabAutomationId);
        }
    }

    public void SetAdvancedMode(bool isAdvancedMode)
    {
        SetDeveloperModeEnabled(isAdvancedMode);
    }

    public void OpenDeveloperDiagnostics()
    {
        SetDeveloperModeEnabled(true);
        SetDeveloperDiagnosticsVisible(true);
    }

    public void ShowSecureLocalOnlyStatus()
    {
        SetSecurityStatus("Remote access is off", "linkhub.example install turns remote access on", 19, 138, 84);
    }

    public void ShowShadowExecutionStatus()
    {
        SetSecurityStatus("Shadow Execution / NoOp", "Simulation only", 128, 96, 0);
    }

    public void ShowWaitingForLocalAuthorizationStatus()
    {
        SetSecurityStatus("Waiting for Local Decision", "Local decision boundary closed", 128, 96, 0);
    }

    public void ShowDiscoveringLocalCapabilitiesStatus()
    {
        SetSecurityStatus("Discovering Local Capabilities", "Safe staged scan", 53, 108, 154);
    }

    public void ShowEndpointBindingFailedStatus()
    {
        SetSecurityStatus("Endpoint Binding Failed", "Developer inspection required", 164, 59, 59);
    }

    /// <summary>
    /// Alpha is fixed at 255, so the glyph brush is fully opaque. Each Show...Status method is just
    /// a label, support text and RGB triple fed through here.
    /// </summary>
    private void SetSecurityStatus(string label, string supportText, byte red, byte green, byte blue)
    {
        SecurityStatusLabel.Text = label;
        SecurityStatusSupportText.Text = supportText;
        SecurityStatusGlyph.Foreground = new SolidColorBrush(ColorHelper.FromArgb(255, red, green, blue));
    }

    private async void ShellRoot_Loaded(object sender, RoutedEventArgs args)
    {
        // Detaching first makes the theme load run only once, even if the root is unloaded and
        // loaded again.
        ShellRoot.Loaded -= ShellRoot_Loaded;

        var settingsStore = App.Services.GetRequiredService<ISettingsStore>();
        var settings = await settingsStore.LoadAsync();
        // The theme is applied only after the async settings load completes, so the first frames
        // use the default theme.
        ApplyAppearanceTheme(settings.AppearanceThemePreference);
    }

    /// <summary>
    /// Items without a string Tag, and a null selection, are ignored.
    /// </summary>
    private void RootNavigation_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
    {
        if (args.SelectedItem is NavigationViewItem { Tag: string routeKey })
        {
            NavigateToRoute(routeKey);
        }
    }

    private void DeveloperModeToggle_Toggled(object sender, RoutedEventArgs args)
    {
        SetDeveloperModeEnabled(DeveloperModeToggle.IsOn);
    }

    private void ContentFrame_Navigated(object sender, NavigationEventArgs args)
    {
        SyncCurrentPageMode();
    }

    private void OpenDeveloperDiagnostics_Click(object sender, RoutedEventArgs args)
    {
        OpenDeveloperDiagnostics();
    }

    private void CloseDeveloperDiagnostics_Click(object sender, RoutedEventArgs args)
    {
        SetDeveloperDiagnosticsVisible(false);
    }

    private void OpenSettings_Click(object sender, RoutedEventArgs args)
    {
        NavigateToRoute("Settings");
    }

    private void OpenAudit_Click(object sender, RoutedEventArgs args)
    {
        NavigateToRoute("AuditLog");
    }

    /// <summary>
    /// Pane mode, menu visibility and pane open state all follow the same flag. In simple mode the
    /// pane switches to LeftMinimal and is closed.
    /// </summary>
    private void SetDeveloperModeEnabled(bool isEnabled)
    {
        advancedModeEnabled = isEnabled;
        RootNavigation.PaneDisplayMode = isEnabled
            ? NavigationViewPaneDisplayMode.Left
            : NavigationViewPaneDisplayMode.LeftMinimal;
        ApplyNavigationVisibility(isEnabled);
        RootNavigation.IsPaneOpen = isEnabled;
        ModeStatusText.Text = isEnabled ? "Mode applied: Advanced controls" : "Mode applied: Simple home";
        SyncCurrentPageMode();

        // Leaving advanced mode also collapses the diagnostics rail.
        if (!isEnabled)
        {
            SetDeveloperDiagnosticsVisible(false);
        }

        // Writing IsOn raises Toggled, which calls back into this method. The inequality check
        // ends that loop after one round.
        if (DeveloperModeToggle.IsOn != isEnabled)
        {
            DeveloperModeToggle.IsOn = isEnabled;
        }
    }

    /// <summary>
    /// Only the dashboard and settings pages receive the mode. Any other page type is left
    /// untouched.
    /// </summary>
    private void SyncCurrentPageMode()
    {
        if (ContentFrame.Content is DashboardPage dashboardPage)
        {
            dashboardPage.SetAdvancedMode(advancedModeEnabled);
            return;
        }

        if (ContentFrame.Content is SettingsPage settingsPage)
        {
            settingsPage.SetAdvancedMode(advancedModeEnabled);
        }
    }

    /// <summary>
    /// Matching is exact and case-sensitive. Any other value, including "light", maps to Default
    /// and follows the system theme.
    /// </summary>
    private static ElementTheme AppSettingsThemeToElementTheme(string preference)
    {
        return preference switch
        {
            "Light" => ElementTheme.Light,
            "Dark" => ElementTheme.Dark,
            _ => ElementTheme.Default
        };
    }

    /// <summary>
    /// Chat availability is applied before navigating, so the tooltip is correct when the route is
    /// Chat.
    /// </summary>
    public void ApplyStartupRoute(LocalModelStartupRouteProjection startupRoute)
    {
        ArgumentNullException.ThrowIfNull(startupRoute);

        ApplyChatNavigationAvailability(startupRoute.ChatWindowEnabled);
        NavigateToRoute(startupRoute.RouteKey);
    }

    private void SetDeveloperDiagnosticsVisible(bool isVisible)
    {
        DeveloperRail.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        // The column width goes to 0 along with the visibility change, so a hidden rail takes no
        // layout space.
        DeveloperRailColumn.Width = isVisible ? new GridLength(390) : new GridLength(0);
    }

    /// <summary>
    /// In simple mode, headers, separators and every tagged item outside
    /// StandardNavigationRouteKeys are collapsed. Untagged items keep their current visibility.
    /// </summary>
    private void ApplyNavigationVisibility(bool showAdvancedRoutes)
    {
        foreach (var menuItem in RootNavigation.MenuItems)
        {
            switch (menuItem)
            {
                case NavigationViewItem navigationItem:
                    if (navigationItem.Tag is not string routeKey)
                    {
                        continue;
                    }

                    // For example, "Governance" is shown only in advanced mode, while "AuditLog"
                    // stays visible in both modes.
                    navigationItem.Visibility = showAdvancedRoutes || StandardNavigationRouteKeys.Contains(routeKey)
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                    break;
                case NavigationViewItemHeader headerItem:
                    headerItem.Visibility = showAdvancedRoutes ? Visibility.Visible : Visibility.Collapsed;
                    break;
                case NavigationViewItemSeparator separatorItem:
                    separatorItem.Visibility = showAdvancedRoutes ? Visibility.Visible : Visibility.Collapsed;
                    break;
            }
        }

        // If simple mode hides the currently selected item, the shell moves to Dashboard so the
        // content pane does not show a page with no visible menu entry.
        if (!showAdvancedRoutes && RootNavigation.SelectedItem is NavigationViewItem selectedItem
            && selectedItem.Tag is string selectedRouteKey
            && !StandardNavigationRouteKeys.Contains(selectedRouteKey))
        {
            NavigateToRoute("Dashboard");
        }
    }

    private void ApplyChatNavigationAvailability(bool chatWindowEnabled)
    {
        foreach (var navigationItem in RootNavigation.MenuItems.OfType<NavigationViewItem>())
        {
            if (string.Equals(navigationItem.Tag as string, "Chat", StringComparison.OrdinalIgnoreCase))
            {
                // The Chat item stays enabled either way; chatWindowEnabled only changes its
                // tooltip. The loop stops at the first item tagged Chat.
                navigationItem.IsEnabled = true;
                ToolTipService.SetToolTip(
                    navigationItem,
                    chatWindowEnabled
                        ? "Chat with the active local model"
                        : "Chat opens read-only until you choose or activate a local model");
                return;
            }
        }
    }

    /// <summary>
    /// Each menu Tag and deep-link key must appear here exactly as written. A key with no case
    /// falls through to DashboardPage instead of failing.
    /// </summary>
    private static Type ResolvePageType(string routeKey)
    {
        return routeKey switch
        {
            "HumanOnboardingWizard" => typeof(HumanOnboardingWizardPage),
            "LocalActionRehearsal" => typeof(LocalActionRehearsalPage),
            "FirstLocalSessionWizard" => typeof(FirstLocalSessionWizardPage),
            "ReceiptTimelineReview" => typeof(ReceiptTimelineReviewPage),
            "HumanEvidenceReview" => typeof(HumanEvidenceReviewPage),
            "HumanFixItPlanner" => typeof(HumanFixItPlannerPage),
            "HumanSafeTaskChecklist" => typeof(HumanSafeTaskChecklistPage),
            "HumanMemoryNavigator" => typeof(HumanMemoryNavigatorPage),
            "HumanLearningPath" => typeof(HumanLearningPathPage),
            "HumanAgentBrief" => typeof(HumanAgentBriefPage),
            "HumanAgentResponseInbox" => typeof(HumanAgentResponseInboxPage),
            "HumanDecisionJournal" => typeof(HumanDecisionJournalPage),
            "HumanOperatorRunbook" => typeof(HumanOperatorRunbookPage),
            "HumanPreFlightReview" => typeof(HumanPreFlightReviewPage),
            "DeveloperGatewayGuide" => typeof(DeveloperGatewayGuidePage),
            "BrowserValidatorWorkbench" => typeof(BrowserValidatorWorkbenchPage),
            "HumanSiteClarity" => typeof(HumanSiteClarityPage),
            "Models" => typeof(ModelsPage),
            "Runtime" => typeof(RuntimePage),
            "Chat" => typeof(ChatPage),
            "GgufSmokeTest" => typeof(GgufSmokeTestPage),
            "Memory" => typeof(MemoryPage),
            "Files" => typeof(FilesPage),
            "Dashboard" => typeof(DashboardPage),
            "HumanExperienceGuide" => typeof(HumanExperienceGuidePage),
            "Onboarding" => typeof(OnboardingPage),
            "DevicePairing" => typeof(DevicePairingPage),
            "Permissions" => typeof(PermissionsPage),
            "ApprovalQueue" => typeof(ApprovalQueuePage),
            "FirstRunDemo" => typeof(FirstRunDemoPage),
            "HandoffReadiness" => typeof(HandoffReadinessPage),
            "ReleaseEvidenceCenter" => typeof(ReleaseEvidenceCenterPage),
            "WindowsBuildRemediation" => typeof(WindowsBuildRemediationPage),
            "DesktopFeatureReview" => typeof(DesktopFeatureReviewPage),
            "ChatControl" => typeof(ChatControlPage),
            "LocalActionQueue" => typeof(LocalActionQueuePage),
            "SolveliaTalismanClient" => typeof(SolveliaTalismanClientPage),
            "AuditLog" => typeof(AuditLogPage),
            "Governance" => typeof(GovernancePage),
            "AgentStatus" => typeof(AgentStatusPage),
            "Diagnostics" => typeof(DiagnosticsPage),
            "WindowsValidation" => typeof(WindowsValidationPage),
            "InstallerReadiness" => typeof(InstallerReadinessPage),
            "UxSmokeTest" => typeof(UxSmokeTestPage),
            "RealDesktopFeatureReview" => typeof(RealDesktopFeatureReviewPage),
            "ReviewCenter" => typeof(ReviewCenterPage),
            "ReviewExport" => typeof(ReviewExportPage),
            "ScenarioLab" => typeof(ScenarioLabPage),
            "Settings" => typeof(SettingsPage),
            _ => typeof(DashboardPage)
        };
    }

    private void ApplyModernBackdrop()
    {
        ExtendsContentIntoTitleBar = true;
        SetTitleBar(TitleBarDragRegion);

        // If creating the Mica backdrop throws InvalidOperationException, the exception is
        // swallowed and the window keeps its default backdrop.
        try
        {
            SystemBackdrop = new MicaBackdrop();
        }
        catch (InvalidOperationException)
        {
        }
    }

    private void ApplyWindowBranding()
    {
        var window = GetAppWindow();
        window.Title = "GaldeVo Connect";

        var iconPath = Path.Combine(AppContext.BaseDirectory, "Assets", "AppIcon.ico");
        // The icon is looked up under the app's base directory and is skipped silently when the
        // file is missing.
        if (File.Exists(iconPath))
        {
            window.SetIcon(iconPath);
        }
    }

    private void InitializeTaskbarCornerResidency()
    {
        var window = GetAppWindow();
        // Removing before adding keeps exactly one handler attached if this runs more than once.
        window.Closing -= OnAppWindowClosing;
        window.Closing += OnAppWindowClosing;
    }

    /// <summary>
    /// Unless a quit was requested, the close is cancelled and the window is only hidden. The
    /// process keeps running, and ShowFromTaskbarCorner can bring the window back.
    /// </summary>
    private void OnAppWindowClosing(AppWindow sender, AppWindowClosingEventArgs args)
    {
        if (explicitQuitRequested)
        {
            return;
        }

        args.Cancel = true;
        HideToTaskbarCorner();
    }

    private void HideToTaskbarCorner()
    {
        ShowWindow(GetWindowHandle(), ShowWindowHide);
    }

    /// <summary>
    /// The first call resolves the AppWindow from the native handle's window id. Later calls return
    /// the cached instance.
    /// </summary>
    private AppWindow GetAppWindow()
    {
        if (appWindow is not null)
        {
            return appWindow;
        }

        var windowId = Win32Interop.GetWindowIdFromWindow(GetWindowHandle());
        appWindow = AppWindow.GetFromWindowId(windowId);
        return appWindow;
    }

    /// <summary>
    /// IntPtr.Zero marks the handle as not yet fetched, so the interop lookup runs once per window.
    /// </summary>
    private IntPtr GetWindowHandle()
    {
        if (windowHandle == IntPtr.Zero)
        {
            windowHandle = WindowNative.GetWindowHandle(this);
        }

        return windowHandle;
    }

    /// <summary>
    /// The route keys shown in simple mode, compared case-insensitively. All other tagged routes
    /// need advanced mode.
    /// </summary>
    private static readonly HashSet<string> StandardNavigationRouteKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        "Chat",
        "Models",
        "Dashboard",
        "ApprovalQueue",
        "Permissions",
        "AuditLog",
        "HumanExperienceGuide",
        "Settings"
    };
}
