/*
 * Runs the Settings page: it takes a SettingsViewModel from App.Services as its DataContext, and
 * once Loaded has run LoadAsync it builds one code-made tab per entry in
 * viewModel.PluginSettingsTabs, then reapplies the stored mode and theme. Simple versus advanced
 * mode works only by collapsing or showing a fixed set of elements and tabs, and the buttons and
 * tab selection here switch it through MainWindow.SetAdvancedMode. A tab asked for by automation
 * ID before it exists waits in pendingSettingsTabAutomationId and is retried after each plugin tab
 * rebuild. Plugin controls bind to the view model by property-name strings, so renaming a
 * view-model property breaks those bindings without a compile error.
 */
using System;
using System.ComponentModel;
using GaldeVo.Connect.App.ViewModels;
using GaldeVo.Connect.Core.Domain;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Text;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class SettingsPage : Page
{
    public const string PluginsTabAutomationId = "GaldeVo.Settings.Plugins.Tab";
    /// <summary>
    /// Shared start of each plugin tab ID and of each element ID inside a plugin tab. Plugin tabs
    /// are found by this prefix plus PluginId, and their children by a further dot and suffix.
    /// </summary>
    private const string PluginTabAutomationPrefix = "GaldeVo.Settings.PluginTab.";
    private readonly SettingsViewModel viewModel;
    /// <summary>
    /// Last mode given to SetAdvancedMode. It starts false, so the page is simple until told
    /// otherwise, and Loaded reapplies it after the plugin tabs are rebuilt.
    /// </summary>
    private bool advancedModeEnabled;
    /// <summary>
    /// Automation ID from SelectSettingsTabByAutomationId that has not yet matched a tab, such as a
    /// plugin tab asked for before Loaded has built it. It is cleared only when a match is
    /// selected.
    /// </summary>
    private string? pendingSettingsTabAutomationId;

    public SettingsPage()
    {
        InitializeComponent();
        // GetRequiredService throws if no SettingsViewModel is registered, so the page cannot be
        // built without one.
        viewModel = App.Services.GetRequiredService<SettingsViewModel>();
        DataContext = viewModel;
        // Paired with the Unloaded handler below, so the view model stops calling into the page
        // once it leaves the tree.
        viewModel.PropertyChanged += OnViewModelPropertyChanged;
        // The order matters. The plugin tabs must exist before SetAdvancedMode may move the
        // selection, and the theme pushed to MainWindow must be the value LoadAsync has just read.
        Loaded += async (_, _) =>
        {
            await viewModel.LoadAsync();
            // Rebuilds after loading so the tabs match viewModel.PluginSettingsTabs as it stands
            // now. The rebuild also retries any pending tab request.
            RebuildPluginTopLevelSettingsTabs();
            SetAdvancedMode(advancedModeEnabled);
            // The theme is applied here as well as in OnViewModelPropertyChanged, so the window
            // matches the preference even when loading raised no change notification for it.
            App.Services.GetRequiredService<MainWindow>().ApplyAppearanceTheme(viewModel.AppearanceThemePreference);
        };
        Unloaded += (_, _) => viewModel.PropertyChanged -= OnViewModelPropertyChanged;
    }

    /// <summary>
    /// Returns false at once for a null, empty or whitespace ID and leaves any earlier pending
    /// request alone. Any other ID is stored as pending before the try, so a tab not yet built is
    /// selected by the next rebuild; a false result can therefore still lead to a later selection.
    /// </summary>
    public bool SelectSettingsTabByAutomationId(string automationId)
    {
        if (string.IsNullOrWhiteSpace(automationId))
        {
            return false;
        }

        pendingSettingsTabAutomationId = automationId;
        return TrySelectSettingsTabByAutomationId(automationId);
    }

    /// <summary>
    /// Stores the mode, then flips each listed advanced-only element and tab between Visible and
    /// Collapsed. The simple-mode banner is the one element set the opposite way.
    /// </summary>
    public void SetAdvancedMode(bool isAdvancedMode)
    {
        advancedModeEnabled = isAdvancedMode;
        Visibility advancedVisibility = isAdvancedMode ? Visibility.Visible : Visibility.Collapsed;
        SimpleSettingsModeBanner.Visibility = isAdvancedMode ? Visibility.Collapsed : Visibility.Visible;
        AdvancedSettingsModeBanner.Visibility = advancedVisibility;
        SettingsFinderPanel.Visibility = advancedVisibility;
        SettingsOwnershipDiagnostics.Visibility = advancedVisibility;
        PluginDeveloperResourcesExpander.Visibility = advancedVisibility;
        PluginCatalogStatusText.Visibility = advancedVisibility;
        PluginSearchBox.Visibility = advancedVisibility;
        PluginSearchSummaryText.Visibility = advancedVisibility;
        PluginSearchScopeText.Visibility = advancedVisibility;
        PluginSelectedDetails.Visibility = advancedVisibility;
        PluginCatalogOverview.Visibility = advancedVisibility;
        AdvancedSettingsActions.Visibility = advancedVisibility;
        AdvancedStatusMetrics.Visibility = advancedVisibility;
        AppearanceSaveBar.Visibility = advancedVisibility;
        SettingsDetailedStatusMessage.Visibility = advancedVisibility;
        LocalControlAdvancedSettingsLabel.Visibility = advancedVisibility;
        CommandExecutionCapabilityPanel.Visibility = advancedVisibility;
        TrustedAutoApprovalPanel.Visibility = advancedVisibility;
        // Whole tabs are collapsed too, not just controls inside them. Plugin tabs and the
        // Appearance tab are not in this list, so they stay visible in simple mode.
        GeneralSettingsTab.Visibility = advancedVisibility;
        DownloadsSettingsTab.Visibility = advancedVisibility;
        AccountEmailSettingsTab.Visibility = advancedVisibility;
        RuntimeSettingsTab.Visibility = advancedVisibility;
        CommandGateSettingsTab.Visibility = advancedVisibility;
        FeatureFlagsSettingsTab.Visibility = advancedVisibility;

        // When leaving advanced mode, the current tab is kept if it is still visible. If the
        // selected tab was just collapsed, for example General, or nothing is selected, the
        // selection moves to Appearance so no collapsed tab is left selected. Entering advanced
        // mode never changes the selection.
        if (!isAdvancedMode
            && SettingsTabs.SelectedItem is TabViewItem selectedTab
            && selectedTab.Visibility == Visibility.Visible)
        {
            return;
        }

        if (!isAdvancedMode)
        {
            SettingsTabs.SelectedItem = AppearanceSettingsTab;
        }
    }

    /// <summary>
    /// Mode changes go through MainWindow, as TrySelectSettingsTabByAutomationId does, rather than
    /// calling this page's SetAdvancedMode directly.
    /// </summary>
    private void ShowAdvancedSettings_Click(object sender, RoutedEventArgs args) =>
        App.Services.GetRequiredService<MainWindow>().SetAdvancedMode(true);

    private void ShowSimpleSettings_Click(object sender, RoutedEventArgs args) =>
        App.Services.GetRequiredService<MainWindow>().SetAdvancedMode(false);

    /// <summary>
    /// Handles three property names and returns after the first match; any other change is ignored.
    /// A theme change goes to MainWindow, a PluginTabsRevision change rebuilds the plugin tabs, and
    /// a new search result selects its tab.
    /// </summary>
    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs args)
    {
        if (args.PropertyName == nameof(SettingsViewModel.AppearanceThemePreference))
        {
            App.Services.GetRequiredService<MainWindow>().ApplyAppearanceTheme(viewModel.AppearanceThemePreference);
            return;
        }

        // The revision only acts as a signal. Each notification rebuilds the tabs, whatever value
        // the revision holds.
        if (args.PropertyName == nameof(SettingsViewModel.PluginTabsRevision))
        {
            RebuildPluginTopLevelSettingsTabs();
            return;
        }

        if (args.PropertyName == nameof(SettingsViewModel.SelectedSettingsSearchResult))
        {
            SelectSettingsSearchResult(viewModel.SelectedSettingsSearchResult);
        }
    }

    /// <summary>
    /// Removes each tab tagged with an EndpointPluginDescriptor, then adds one tab per entry in
    /// viewModel.PluginSettingsTabs. Tabs defined in XAML without such a tag survive, and plugin
    /// tabs never pile up across rebuilds. Afterwards a pending automation-ID request wins; if
    /// there is none, the current search result is reapplied, because the tab it pointed to may
    /// have just been replaced.
    /// </summary>
    private void RebuildPluginTopLevelSettingsTabs()
    {
        // Walks backwards so that RemoveAt does not shift items not yet visited. A forward loop
        // would skip the item after each one it removes.
        for (var index = SettingsTabs.TabItems.Count - 1; index >= 0; index--)
        {
            if (SettingsTabs.TabItems[index] is TabViewItem tab && tab.Tag is EndpointPluginDescriptor)
            {
                SettingsTabs.TabItems.RemoveAt(index);
            }
        }

        foreach (EndpointPluginDescriptor plugin in viewModel.PluginSettingsTabs)
        {
            // The two plugin IDs that have their own controls get the fixed headers "Remote
            // access" and "Shared memory", compared without regard to case. Any other plugin uses
            // its DisplayName. The Tag marks the tab as plugin-owned for the removal loop above.
            var tab = new TabViewItem
            {
                Header = string.Equals(
                    plugin.PluginId,
                    "dorterio.com",
                    StringComparison.OrdinalIgnoreCase)
                    ? "Remote access"
                    : string.Equals(
                        plugin.PluginId,
                        "memoryendpoints.com",
                        StringComparison.OrdinalIgnoreCase)
                        ? "Shared memory"
                        : plugin.DisplayName,
                IsClosable = false,
                Tag = plugin,
                Content = CreatePluginSettingsTabContent(plugin)
            };
            // The automation ID is the prefix plus the plugin ID, e.g.
            // "GaldeVo.Settings.PluginTab." + "memoryendpoints.com";
            // SelectSettingsTabByAutomationId matches on this value.
            AutomationProperties.SetAutomationId(
                tab,
                PluginTabAutomationPrefix + plugin.PluginId);
            // The tooltip keeps the plugin's DisplayName visible when the header shows a fixed
            // name instead.
            ToolTipService.SetToolTip(tab, plugin.DisplayName);

            SettingsTabs.TabItems.Add(tab);
        }

        // A pending ID that matches takes priority, and the search result is then not reapplied.
        // An ID that still matches nothing stays pending for the next rebuild.
        if (!string.IsNullOrWhiteSpace(pendingSettingsTabAutomationId)
            && TrySelectSettingsTabByAutomationId(pendingSettingsTabAutomationId))
        {
            return;
        }

        SelectSettingsSearchResult(viewModel.SelectedSettingsSearchResult);
    }

    /// <summary>
    /// Scans the tab items in order and compares automation IDs without regard to case. If the
    /// matching tab is collapsed, such as an advanced-only tab in simple mode, advanced mode is
    /// turned on through MainWindow first so the selected tab can be seen. The pending request is
    /// cleared only on a match.
    /// </summary>
    private bool TrySelectSettingsTabByAutomationId(string automationId)
    {
        foreach (object item in SettingsTabs.TabItems)
        {
            if (item is TabViewItem candidateTab
                && string.Equals(
                    AutomationProperties.GetAutomationId(candidateTab),
                    automationId,
                    StringComparison.OrdinalIgnoreCase))
            {
                if (candidateTab.Visibility != Visibility.Visible)
                {
                    App.Services.GetRequiredService<MainWindow>().SetAdvancedMode(true);
                }
                SettingsTabs.SelectedItem = candidateTab;
                pendingSettingsTabAutomationId = null;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A null result leaves the current tab alone. Otherwise this selects the first tab, in
    /// TabItems order, that IsSettingsSearchTabMatch accepts, then tries to scroll to and focus the
    /// target inside it. If no tab matches, the selection does not change.
    /// </summary>
    private void SelectSettingsSearchResult(SettingsSearchResult? result)
    {
        if (result is null)
        {
            return;
        }

        foreach (object item in SettingsTabs.TabItems)
        {
            if (item is not TabViewItem tab || !IsSettingsSearchTabMatch(tab, result))
            {
                continue;
            }

            SettingsTabs.SelectedItem = tab;
            TryBringSettingsTargetIntoView(tab, result.AutomationTarget);
            return;
        }
    }

    /// <summary>
    /// A tab matches in two ways, both ignoring case: the tab itself carries the result's
    /// AutomationTarget, or its header text equals TabName. For plugin tabs with a fixed header,
    /// TabName must be that fixed text, e.g. "Remote access", not the DisplayName.
    /// </summary>
    private static bool IsSettingsSearchTabMatch(TabViewItem tab, SettingsSearchResult result)
    {
        string? automationId = AutomationProperties.GetAutomationId(tab);
        if (string.Equals(automationId, result.AutomationTarget, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return string.Equals(tab.Header?.ToString(), result.TabName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns false for a blank ID, or when neither the tab's Content nor the tab itself holds an
    /// element with that ID.
    /// </summary>
    private static bool TryBringSettingsTargetIntoView(TabViewItem tab, string automationId)
    {
        if (string.IsNullOrWhiteSpace(automationId))
        {
            return false;
        }

        // Content is searched directly first. The tab's own visual tree is the fallback when
        // Content is not a DependencyObject or holds no match.
        FrameworkElement? target = FindElementByAutomationId(tab.Content as DependencyObject, automationId)
            ?? FindElementByAutomationId(tab, automationId);
        if (target is null)
        {
            return false;
        }

        // StartBringIntoView asks the enclosing scroll viewers to bring the target into view. Only
        // a Control can take focus, so a TextBlock or StackPanel target is scrolled to but not
        // focused.
        target.StartBringIntoView();
        if (target is Control control)
        {
            control.Focus(FocusState.Programmatic);
        }

        return true;
    }

    /// <summary>
    /// Depth-first search that tests the root before its children and visits children in index
    /// order. The first match in that order wins, so a matching parent hides matching descendants.
    /// Returns null for a null root or when nothing matches.
    /// </summary>
    private static FrameworkElement? FindElementByAutomationId(DependencyObject? root, string automationId)
    {
        if (root is null)
        {
            return null;
        }

        if (root is FrameworkElement element
            && string.Equals(
                AutomationProperties.GetAutomationId(element),
                automationId,
                StringComparison.OrdinalIgnoreCase))
        {
            return element;
        }

        // Recursion goes as deep as the visual tree below the root.
        int childCount = VisualTreeHelper.GetChildrenCount(root);
        for (int index = 0; index < childCount; index++)
        {
            FrameworkElement? match = FindElementByAutomationId(VisualTreeHelper.GetChild(root, index), automationId);
            if (match is not null)
            {
                return match;
            }
        }

        return null;
    }

    /// <summary>
    /// Builds a plugin tab's content: a title, a boundary text, controls for the two known plugin
    /// IDs, and a collapsed details expander. DataContext is set to the view model here so the
    /// string-path bindings in the built controls resolve against SettingsViewModel.
    /// </summary>
    private StackPanel CreatePluginSettingsTabContent(EndpointPluginDescriptor plugin)
    {
        var content = new StackPanel
        {
            Padding = new Thickness(0, 12, 0, 0),
            Spacing = 12,
            DataContext = viewModel
        };
        AutomationProperties.SetAutomationId(content, CreatePluginAutomationId(plugin, "Content"));
        AutomationProperties.SetName(content, plugin.DisplayName + " settings");
        content.Children.Add(new TextBlock
        {
            FontWeight = FontWeights.SemiBold,
            Text = plugin.DisplayName + " settings",
            TextWrapping = TextWrapping.Wrap
        });
        var boundary = new TextBlock
        {
            Text = CreatePluginBoundaryText(plugin),
            TextWrapping = TextWrapping.Wrap
        };
        AutomationProperties.SetAutomationId(boundary, CreatePluginAutomationId(plugin, "Boundary"));
        content.Children.Add(boundary);

        // Only these two IDs get controls; other plugins show just the title, boundary text and
        // details. The same case-insensitive ID checks pick the header and the boundary text, so
        // all three must change together.
        if (string.Equals(plugin.PluginId, "dorterio.com", StringComparison.OrdinalIgnoreCase))
        {
            content.Children.Add(CreateDorteRioPluginControls(plugin));
        }
        else if (string.Equals(
            plugin.PluginId,
            "memoryendpoints.com",
            StringComparison.OrdinalIgnoreCase))
        {
            content.Children.Add(CreateMemoryEndpointsPluginControls(plugin));
        }

        // Each field's ID is the plugin prefix plus PluginId plus a dot and the field name, e.g.
        // ending in ".Domain", so search results and automation can point at it.
        var details = new StackPanel { Padding = new Thickness(0, 8, 0, 0), Spacing = 10 };
        details.Children.Add(CreatePluginField(CreatePluginAutomationId(plugin, "PluginId"), "Plugin ID", plugin.PluginId));
        details.Children.Add(CreatePluginField(CreatePluginAutomationId(plugin, "Domain"), "Domain", plugin.Domain));
        details.Children.Add(CreatePluginField(CreatePluginAutomationId(plugin, "InstallState"), "Install state", plugin.InstallState));
        details.Children.Add(CreatePluginField(CreatePluginAutomationId(plugin, "IntakeStatus"), "Intake", plugin.IntakeStatus));
        details.Children.Add(CreatePluginField(
            CreatePluginAutomationId(plugin, "RuntimeAuthority"),
            "Runtime authority",
            plugin.RuntimeAuthorityGranted ? "Granted by current policy" : "Not granted by plugin install"));
        // Empty lists get fixed text instead of an empty string. Capabilities are joined with
        // commas and findings with semicolons, so capabilities a and b show as "a, b".
        details.Children.Add(CreatePluginField(
            CreatePluginAutomationId(plugin, "Capabilities"),
            "Capabilities",
            plugin.Capabilities.Count == 0 ? "None declared" : string.Join(", ", plugin.Capabilities)));
        details.Children.Add(CreatePluginField(
            CreatePluginAutomationId(plugin, "Findings"),
            "Findings",
            plugin.Findings.Count == 0 ? "No findings" : string.Join("; ", plugin.Findings)));

        Expander detailsExpander = new()
        {
            Header = "Plugin details",
            IsExpanded = false,
            Content = details
        };
        AutomationProperties.SetAutomationId(detailsExpander, CreatePluginAutomationId(plugin, "Details"));
        content.Children.Add(detailsExpander);

        return content;
    }

    /// <summary>
    /// Picks the text with the same case-insensitive plugin ID checks as the header. Every other
    /// plugin gets the generic text.
    /// </summary>
    private static string CreatePluginBoundaryText(EndpointPluginDescriptor plugin)
    {
        if (string.Equals(plugin.PluginId, "dorterio.com", StringComparison.OrdinalIgnoreCase))
        {
            return "DorteRio.com is optional. Installing it allows protected remote access; receiving must still be enabled here, and account authentication plus separate file, command, and memory controls still apply.";
        }

        if (string.Equals(plugin.PluginId, "memoryendpoints.com", StringComparison.OrdinalIgnoreCase))
        {
            return "MemoryEndpoints.com is optional. Installing it adds shared-agent memory; saving and search remain off until enabled here, and the workspace key stays in Windows Credential Manager for this user.";
        }

        return "Accepted plugin install creates this plugin-owned Settings tab. Runtime authority, credentials, and capability-specific controls remain separate from plugin discovery.";
    }

    /// <summary>
    /// Static because every control here reaches the view model only through bindings on the
    /// DataContext it inherits. The shared-memory builder below is an instance method because its
    /// buttons call viewModel directly.
    /// </summary>
    private static StackPanel CreateDorteRioPluginControls(EndpointPluginDescriptor plugin)
    {
        var stack = new StackPanel { Spacing = 10 };
        AutomationProperties.SetAutomationId(stack, CreatePluginAutomationId(plugin, "Controls"));
        AutomationProperties.SetName(stack, "DorteRio.com plugin controls");

        var receiveMessages = new ToggleSwitch { Header = "Allow remote requests on this computer", OffContent = "Off", OnContent = "Ready" };
        AutomationProperties.SetAutomationId(receiveMessages, CreatePluginAutomationId(plugin, "ReceiveMessages"));
        AutomationProperties.SetName(receiveMessages, "Receive protected DorteRio messages");
        // TwoWay, so flipping the switch writes the bound view-model property. The path is a plain
        // string and must match the property name exactly.
        receiveMessages.SetBinding(ToggleSwitch.IsOnProperty, new Microsoft.UI.Xaml.Data.Binding
        {
            Path = new PropertyPath("DorteRioReceivingEnabled"),
            Mode = Microsoft.UI.Xaml.Data.BindingMode.TwoWay
        });
        stack.Children.Add(receiveMessages);

        var advertiseEndpoint = new ToggleSwitch
        {
            Header = "Share this computer's connection address",
            OffContent = "Hidden",
            OnContent = "Shared"
        };
        AutomationProperties.SetAutomationId(advertiseEndpoint, CreatePluginAutomationId(plugin, "AdvertiseEndpoint"));
        AutomationProperties.SetName(advertiseEndpoint, "Advertise reachable Connect endpoint to DorteRio");
        advertiseEndpoint.SetBinding(ToggleSwitch.IsOnProperty, new Microsoft.UI.Xaml.Data.Binding
        {
            Path = new PropertyPath("DorteRioAdvertisedEndpointEnabled"),
            Mode = Microsoft.UI.Xaml.Data.BindingMode.TwoWay
        });
        stack.Children.Add(advertiseEndpoint);

        var endpointDetails = new StackPanel { Padding = new Thickness(0, 8, 0, 0), Spacing = 10 };
        endpointDetails.Children.Add(CreatePluginTextSetting(
            CreatePluginAutomationId(plugin, "AdvertisedHost"),
            "Domain name or IP",
            "DorteRioAdvertisedHost"));
        // 1 to 65535 is the range of valid nonzero port numbers, given to NumberBox as Minimum and
        // Maximum.
        endpointDetails.Children.Add(CreatePluginNumberSetting(
            CreatePluginAutomationId(plugin, "AdvertisedPort"),
            "Port",
            "DorteRioAdvertisedPort",
            1,
            65535));
        endpointDetails.Children.Add(CreatePluginTextSetting(
            CreatePluginAutomationId(plugin, "AdvertisedScheme"),
            "Scheme",
            "DorteRioAdvertisedScheme"));

        // Collapsed by default so host, port and scheme stay out of the way. Its ID, the prefix
        // plus ".ConnectionAddress", still lets a search result find it.
        Expander endpointDetailsExpander = new()
        {
            Header = "Connection address (advanced)",
            IsExpanded = false,
            Content = endpointDetails
        };
        AutomationProperties.SetAutomationId(endpointDetailsExpander, CreatePluginAutomationId(plugin, "ConnectionAddress"));
        stack.Children.Add(endpointDetailsExpander);
        stack.Children.Add(CreatePluginCommandRow(plugin));
        return stack;
    }

    /// <summary>
    /// The toggles and text settings bind by property name, like the other builder. The workspace
    /// key goes through a PasswordBox with no binding, so it reaches the view model only when Store
    /// is clicked.
    /// </summary>
    private StackPanel CreateMemoryEndpointsPluginControls(EndpointPluginDescriptor plugin)
    {
        var stack = new StackPanel { Spacing = 10 };
        AutomationProperties.SetAutomationId(stack, CreatePluginAutomationId(plugin, "Controls"));
        AutomationProperties.SetName(stack, "MemoryEndpoints.com plugin controls");

        var enableMemory = new ToggleSwitch
        {
            Header = "Use shared memory",
            OffContent = "Off",
            OnContent = "Enabled"
        };
        AutomationProperties.SetAutomationId(enableMemory, CreatePluginAutomationId(plugin, "EnableMemory"));
        AutomationProperties.SetName(enableMemory, "Enable MemoryEndpoints shared-agent memory");
        enableMemory.SetBinding(ToggleSwitch.IsOnProperty, new Microsoft.UI.Xaml.Data.Binding
        {
            Path = new PropertyPath("MemoryEndpointsMemoryEnabled"),
            Mode = Microsoft.UI.Xaml.Data.BindingMode.TwoWay
        });
        stack.Children.Add(enableMemory);

        var publicSafeSave = new ToggleSwitch
        {
            Header = "Save public-safe memory",
            OffContent = "Off",
            OnContent = "Allowed"
        };
        AutomationProperties.SetAutomationId(publicSafeSave, CreatePluginAutomationId(plugin, "PublicSafeSave"));
        AutomationProperties.SetName(publicSafeSave, "Allow public-safe memory save to MemoryEndpoints");
        publicSafeSave.SetBinding(ToggleSwitch.IsOnProperty, new Microsoft.UI.Xaml.Data.Binding
        {
            Path = new PropertyPath("MemoryEndpointsPublicSafeSaveEnabled"),
            Mode = Microsoft.UI.Xaml.Data.BindingMode.TwoWay
        });
        stack.Children.Add(publicSafeSave);

        var hostedSearch = new ToggleSwitch
        {
            Header = "Search shared memory",
            OffContent = "Off",
            OnContent = "Allowed"
        };
        AutomationProperties.SetAutomationId(hostedSearch, CreatePluginAutomationId(plugin, "HostedSearch"));
        AutomationProperties.SetName(hostedSearch, "Allow hosted MemoryEndpoints search");
        hostedSearch.SetBinding(ToggleSwitch.IsOnProperty, new Microsoft.UI.Xaml.Data.Binding
        {
            Path = new PropertyPath("MemoryEndpointsHostedSearchEnabled"),
            Mode = Microsoft.UI.Xaml.Data.BindingMode.TwoWay
        });
        stack.Children.Add(hostedSearch);

        stack.Children.Add(CreatePluginTextSetting(
            CreatePluginAutomationId(plugin, "BaseUrl"),
            "Base URL",
            "MemoryEndpointsBaseUrl"));
        stack.Children.Add(CreatePluginTextSetting(
            CreatePluginAutomationId(plugin, "WorkspaceId"),
            "Workspace ID",
            "MemoryEndpointsWorkspaceId"));
        stack.Children.Add(CreatePluginTextSetting(
            CreatePluginAutomationId(plugin, "AgentId"),
            "Agent ID",
            "MemoryEndpointsAgentId"));
        // Not bound, so the typed key stays only in this box until Store or Remove clears it.
        // Input is capped at 1024 characters and reveal is hidden.
        var workspaceKey = new PasswordBox
        {
            Header = "Workspace key",
            PlaceholderText = "Stored for this Windows user",
            MaxLength = 1024,
            PasswordRevealMode = PasswordRevealMode.Hidden
        };
        AutomationProperties.SetAutomationId(
            workspaceKey,
            CreatePluginAutomationId(plugin, "WorkspaceKeyInput"));
        AutomationProperties.SetName(
            workspaceKey,
            "MemoryEndpoints workspace key secure input");
        stack.Children.Add(workspaceKey);
        var credentialBoundary = new TextBlock
        {
            Text = "Stored in Windows Credential Manager for the current user. The key is never saved in app settings, reports, prompts, or logs.",
            TextWrapping = TextWrapping.Wrap
        };
        AutomationProperties.SetAutomationId(
            credentialBoundary,
            CreatePluginAutomationId(plugin, "CredentialBoundary"));
        AutomationProperties.SetName(
            credentialBoundary,
            "MemoryEndpoints secure credential boundary");
        stack.Children.Add(credentialBoundary);
        var credentialStatus = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap
        };
        AutomationProperties.SetAutomationId(
            credentialStatus,
            CreatePluginAutomationId(plugin, "CredentialStatus"));
        AutomationProperties.SetName(
            credentialStatus,
            "MemoryEndpoints secure credential status");
        credentialStatus.SetBinding(TextBlock.TextProperty, new Microsoft.UI.Xaml.Data.Binding
        {
            Path = new PropertyPath("MemoryEndpointsCredentialStatus"),
            Mode = Microsoft.UI.Xaml.Data.BindingMode.OneWay
        });
        stack.Children.Add(credentialStatus);
        var credentialActions = new StackPanel
        {
            Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal,
            Spacing = 8
        };
        var storeCredential = new Button { Content = "Store securely" };
        AutomationProperties.SetAutomationId(
            storeCredential,
            CreatePluginAutomationId(plugin, "StoreWorkspaceKey"));
        AutomationProperties.SetName(
            storeCredential,
            "Store MemoryEndpoints workspace key securely");
        storeCredential.Click += async (_, _) =>
        {
            // The key is read into a local and the box is cleared before the await, so the box is
            // already empty while the store runs and stays empty even if the store fails. An empty
            // box still calls the store with an empty string.
            string workspaceKeyValue = workspaceKey.Password;
            workspaceKey.Password = string.Empty;
            await viewModel.StoreMemoryEndpointsWorkspaceKeyAsync(workspaceKeyValue);
        };
        credentialActions.Children.Add(storeCredential);
        var removeCredential = new Button { Content = "Remove key" };
        AutomationProperties.SetAutomationId(
            removeCredential,
            CreatePluginAutomationId(plugin, "RemoveWorkspaceKey"));
        AutomationProperties.SetName(
            removeCredential,
            "Remove MemoryEndpoints workspace key");
        // Clears any typed key as well as the stored one, so the box shows no text after removal.
        removeCredential.Click += async (_, _) =>
        {
            workspaceKey.Password = string.Empty;
            await viewModel.DeleteMemoryEndpointsWorkspaceKeyAsync();
        };
        credentialActions.Children.Add(removeCredential);
        stack.Children.Add(credentialActions);
        var connectionTestDisclosure = new TextBlock
        {
            Text = "Test connection writes one clearly labeled public-safe test record, then searches for it. It never sends prompts, files, credentials, or private logs.",
            TextWrapping = TextWrapping.Wrap
        };
        AutomationProperties.SetAutomationId(
            connectionTestDisclosure,
            CreatePluginAutomationId(plugin, "ConnectionTestDisclosure"));
        stack.Children.Add(connectionTestDisclosure);
        stack.Children.Add(CreateMemoryEndpointsConnectionTestRow(plugin));
        stack.Children.Add(CreatePluginCommandRow(plugin));
        return stack;
    }

    /// <summary>
    /// Static: the button binds to TestMemoryEndpointsConnectionCommand by name and the status text
    /// binds OneWay, so the row needs only the DataContext it inherits.
    /// </summary>
    private static StackPanel CreateMemoryEndpointsConnectionTestRow(EndpointPluginDescriptor plugin)
    {
        var row = new StackPanel
        {
            Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal,
            Spacing = 8
        };
        AutomationProperties.SetAutomationId(row, CreatePluginAutomationId(plugin, "ConnectionTestRow"));
        AutomationProperties.SetName(row, "MemoryEndpoints connection test");
        row.Children.Add(CreatePluginCommandButton(
            CreatePluginAutomationId(plugin, "TestConnection"),
            "Test connection",
            nameof(SettingsViewModel.TestMemoryEndpointsConnectionCommand)));

        var status = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap
        };
        AutomationProperties.SetAutomationId(status, CreatePluginAutomationId(plugin, "ConnectionTestStatus"));
        AutomationProperties.SetName(status, "MemoryEndpoints connection test status");
        status.SetBinding(TextBlock.TextProperty, new Microsoft.UI.Xaml.Data.Binding
        {
            Path = new PropertyPath("MemoryEndpointsConnectionTestStatus"),
            Mode = Microsoft.UI.Xaml.Data.BindingMode.OneWay
        });
        row.Children.Add(status);

        return row;
    }

    /// <summary>
    /// Each plugin with controls gets its own bar, but every bar binds to the same SaveCommand,
    /// LoadCommand and StatusMessage. Saving from any plugin tab runs the view model's one
    /// SaveCommand, and all bars show the same status.
    /// </summary>
    private static StackPanel CreatePluginCommandRow(EndpointPluginDescriptor plugin)
    {
        var bar = new StackPanel
        {
            Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal,
            Spacing = 8
        };
        AutomationProperties.SetAutomationId(bar, CreatePluginAutomationId(plugin, "SaveBar"));
        AutomationProperties.SetName(bar, "Save " + plugin.DisplayName + " plugin settings");
        bar.Children.Add(CreatePluginCommandButton(
            CreatePluginAutomationId(plugin, "Save"),
            "Save plugin settings",
            nameof(SettingsViewModel.SaveCommand)));
        bar.Children.Add(CreatePluginCommandButton(
            CreatePluginAutomationId(plugin, "Reload"),
            "Reload",
            nameof(SettingsViewModel.LoadCommand)));

        var statusMessage = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap
        };
        AutomationProperties.SetAutomationId(statusMessage, CreatePluginAutomationId(plugin, "Status"));
        statusMessage.SetBinding(TextBlock.TextProperty, new Microsoft.UI.Xaml.Data.Binding
        {
            Path = new PropertyPath("StatusMessage"),
            Mode = Microsoft.UI.Xaml.Data.BindingMode.OneWay
        });
        bar.Children.Add(statusMessage);
        return bar;
    }

    /// <summary>
    /// Binds Command by property name instead of assigning a command object, so the button takes
    /// the command from whatever DataContext it inherits. The button text also serves as its
    /// accessible name.
    /// </summary>
    private static Button CreatePluginCommandButton(string automationId, string content, string commandPropertyName)
    {
        var button = new Button { Content = content };
        AutomationProperties.SetAutomationId(button, automationId);
        AutomationProperties.SetName(button, content);
        button.SetBinding(ButtonBase.CommandProperty, new Microsoft.UI.Xaml.Data.Binding
        {
            Path = new PropertyPath(commandPropertyName),
            Mode = Microsoft.UI.Xaml.Data.BindingMode.OneWay
        });
        return button;
    }

    /// <summary>
    /// UpdateSourceTrigger.PropertyChanged writes to the view model on every keystroke, instead of
    /// waiting for focus to leave the box as TextBox does by default.
    /// </summary>
    private static TextBox CreatePluginTextSetting(string automationId, string header, string propertyName)
    {
        var textBox = new TextBox { Header = header };
        AutomationProperties.SetAutomationId(textBox, automationId);
        textBox.SetBinding(TextBox.TextProperty, new Microsoft.UI.Xaml.Data.Binding
        {
            Path = new PropertyPath(propertyName),
            Mode = Microsoft.UI.Xaml.Data.BindingMode.TwoWay,
            UpdateSourceTrigger = Microsoft.UI.Xaml.Data.UpdateSourceTrigger.PropertyChanged
        });
        return textBox;
    }

    /// <summary>
    /// No UpdateSourceTrigger is set, so the default applies, unlike the text settings, which
    /// update on each keystroke.
    /// </summary>
    private static NumberBox CreatePluginNumberSetting(string automationId, string header, string propertyName, double minimum, double maximum)
    {
        var numberBox = new NumberBox
        {
            Header = header,
            Minimum = minimum,
            Maximum = maximum
        };
        AutomationProperties.SetAutomationId(numberBox, automationId);
        numberBox.SetBinding(NumberBox.ValueProperty, new Microsoft.UI.Xaml.Data.Binding
        {
            Path = new PropertyPath(propertyName),
            Mode = Microsoft.UI.Xaml.Data.BindingMode.TwoWay
        });
        return numberBox;
    }

    /// <summary>
    /// Builds IDs like "GaldeVo.Settings.PluginTab.&lt;PluginId&gt;.Save", which keep each plugin's
    /// element IDs apart.
    /// </summary>
    private static string CreatePluginAutomationId(EndpointPluginDescriptor plugin, string suffix) =>
        PluginTabAutomationPrefix + plugin.PluginId + "." + suffix;

    /// <summary>
    /// A labeled read-only field. A null, empty or whitespace value shows as "None", so an empty
    /// InstallState reads None.
    /// </summary>
    private static StackPanel CreatePluginField(string automationId, string label, string value)
    {
        var field = new StackPanel { Spacing = 2 };
        AutomationProperties.SetAutomationId(field, automationId);
        AutomationProperties.SetName(field, label);
        field.Children.Add(new TextBlock
        {
            FontWeight = FontWeights.SemiBold,
            Text = label
        });
        field.Children.Add(new TextBlock
        {
            Text = string.IsNullOrWhiteSpace(value) ? "None" : value,
            TextWrapping = TextWrapping.Wrap
        });
        return field;
    }
}
