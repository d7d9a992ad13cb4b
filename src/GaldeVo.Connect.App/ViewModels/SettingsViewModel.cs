/*
 * Drives the settings screen around one AppSettings value. Each bound property's setter builds a
 * changed copy with a with-expression and reassigns Settings, whose setter raises notifications
 * for every wrapper and rebuilds the local-control summary and approval rows. LoadAsync gathers
 * stored settings, installed-app candidates, credential status, feature flags, the plugin catalog
 * and the startup snapshot. SaveAsync chains the account email, local-control and runtime
 * policies, records the startup request, persists the result and audits only the capabilities that
 * changed. A catalog refresh rebuilds plugin tabs first, because the search index and ownership
 * map read them. The gate and emergency-stop commands persist and audit at once.
 */
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.App.Services;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;

namespace GaldeVo.Connect.App.ViewModels;

/// <summary>
/// ViewModel for local settings the user can inspect.
/// </summary>
public sealed class SettingsViewModel : ViewModelBase
{
    /// <summary>
    /// The services below are only stored by the constructor. They are called from the command
    /// handlers and refresh helpers further down, and the constructor itself calls none of them:
    /// its two refresh calls work only on in-memory lists.
    /// </summary>
    private readonly ISettingsStore settingsStore;
    private readonly IDevicePairingService pairingService;
    private readonly IPermissionManifestService permissionService;
    private readonly IFeatureFlagService featureFlagService;
    private readonly IStartupTaskService startupTaskService;
    private readonly IInstalledAppInventoryService installedAppInventoryService;
    private readonly IAccountEmailBrowserSetupService accountEmailBrowserSetupService;
    private readonly IEndpointPluginCatalogService endpointPluginCatalogService;
    private readonly IMemoryEndpointsConnectionTestService memoryEndpointsConnectionTestService;
    private readonly IMemoryEndpointsConnectorSecretStore memoryEndpointsSecretStore;
    private readonly IDesktopPathSelectionService pathSelectionService;
    private readonly IAuditLog auditLog;
    private readonly IUtcClock clock;
    /// <summary>
    /// Owner confirmation state for the command gate. EnableCommandExecutionGateAsync refuses to
    /// run while it is false. Every path past that first guard, and both disable commands, reset it
    /// to false, so each gate change needs a fresh tick. It is never written into Settings, so it
    /// is neither saved nor loaded.
    /// </summary>
    private bool commandExecutionGateApprovalChecked;
    private SettingsSearchResult? selectedSettingsSearchResult;
    private EndpointPluginDescriptor? selectedPluginSearchResult;
    /// <summary>
    /// Bumped at the end of each plugin catalog refresh. Because it only ever increases, anything
    /// watching it sees a change even when the refreshed catalog is identical to the previous one.
    /// </summary>
    private int pluginTabsRevision;
    /// <summary>
    /// Default settings until LoadAsync assigns the stored value. Before that, every wrapper
    /// property below reads these defaults.
    /// </summary>
    private AppSettings settings = new();
    /// <summary>
    /// Built from a default AppSettings so the local-control labels have values before the first
    /// load. The Settings setter replaces it whenever that setter reports a change.
    /// </summary>
    private LocalDesktopControlSurfaceSummary localControlSurfaceSummary = CreateLocalControlSurfaceSummary(new AppSettings());
    /// <summary>
    /// Installed-app approval candidates cached by LoadAsync. RefreshTrustedAutoApprovalOptions
    /// turns them into rows on every Settings change, so the installed-app rows stay empty until
    /// the first load.
    /// </summary>
    private IReadOnlyList<LocalTrustedAutoApprovalInstalledAppCandidate> installedAppCandidates = [];
    private string accountEmailBrowserSetupLaunchStatus = "Mailgun setup has not been opened from Connect.";
    /// <summary>
    /// Starts as the first-run explanation from the default settings' local-control summary. The
    /// status line therefore explains local control before any load or command has run.
    /// </summary>
    private string statusMessage = CreateLocalControlSurfaceSummary(new AppSettings()).FirstRunExplanation;
    private string startupTaskStatus = "Startup task has not been requested.";
    /// <summary>
    /// Empty, so the constructor's call to RefreshSettingsSearchResults takes the blank-query
    /// branch. That branch replaces the initial summary text below with the type-to-search prompt
    /// before the view ever reads it.
    /// </summary>
    private string settingsSearchText = string.Empty;
    private string settingsSearchSummary = "Search all centralized Settings tabs.";
    private string selectedSettingsDestinationSummary = "Select a Settings search result to open its tab and show the exact automation target.";
    private string settingsOwnershipSummary = "Settings ownership map covers built-in tabs; refresh plugins for plugin-owned tabs.";
    private string pluginSettingsTabSummary = "Plugin settings load inside Settings.";
    private string pluginCatalogStatus = "Plugin catalog has not been refreshed.";
    private string memoryEndpointsConnectionTestStatus = "MemoryEndpoints connection has not been tested.";
    private string memoryEndpointsCredentialStatus = "MemoryEndpoints secure credential status has not been checked.";
    /// <summary>
    /// Full catalog list from the last refresh, kept apart from the bound PluginCatalogEntries
    /// collection. Plugin search re-filters this list on every keystroke without calling the
    /// catalog service again.
    /// </summary>
    private IReadOnlyList<EndpointPluginDescriptor> pluginCatalogPlugins = [];
    /// <summary>
    /// A non-empty default query. The first plugin search after a catalog refresh filters by this
    /// text rather than listing every selectable plugin.
    /// </summary>
    private string pluginSearchText = "endpoint";
    private string pluginSearchSummary = "DorteRio.com and MemoryEndpoints.com are the current selectable endpoint plugins.";
    private string selectedPluginSettingsDestinationSummary = "Select an endpoint plugin from plugin search to open its top-level Settings tab.";

    /// <summary>
    /// Creates the settings view model.
    /// </summary>
    /// <param name="settingsStore">Local settings store.</param>
    /// <param name="pairingService">Local mock pairing service.</param>
    /// <param name="permissionService">Permission service.</param>
    /// <param name="featureFlagService">Feature flag service.</param>
    /// <param name="startupTaskService">Startup task/login preference service.</param>
    /// <param name="installedAppInventoryService">Local installed-app inventory service.</param>
    /// <param name="accountEmailBrowserSetupService">Account email browser setup planning and launch service.</param>
    /// <param name="endpointPluginCatalogService">Endpoint plugin catalog intake service.</param>
    /// <param name="memoryEndpointsConnectionTestService">MemoryEndpoints.com public-safe connection test service.</param>
    /// <param name="memoryEndpointsSecretStore">MemoryEndpoints.com secure workspace key store.</param>
    /// <param name="pathSelectionService">Desktop folder picker service.</param>
    /// <param name="auditLog">Local audit sink.</param>
    /// <param name="clock">Clock abstraction.</param>
    public SettingsViewModel(
        ISettingsStore settingsStore,
        IDevicePairingService pairingService,
        IPermissionManifestService permissionService,
        IFeatureFlagService featureFlagService,
        IStartupTaskService startupTaskService,
        IInstalledAppInventoryService installedAppInventoryService,
        IAccountEmailBrowserSetupService accountEmailBrowserSetupService,
        IEndpointPluginCatalogService endpointPluginCatalogService,
        IMemoryEndpointsConnectionTestService memoryEndpointsConnectionTestService,
        IMemoryEndpointsConnectorSecretStore memoryEndpointsSecretStore,
        IDesktopPathSelectionService pathSelectionService,
        IAuditLog auditLog,
        IUtcClock clock)
    {
        this.settingsStore = settingsStore;
        this.pairingService = pairingService;
        this.permissionService = permissionService;
        this.featureFlagService = featureFlagService;
        this.startupTaskService = startupTaskService;
        this.installedAppInventoryService = installedAppInventoryService;
        this.accountEmailBrowserSetupService = accountEmailBrowserSetupService;
        this.endpointPluginCatalogService = endpointPluginCatalogService;
        this.memoryEndpointsConnectionTestService = memoryEndpointsConnectionTestService;
        this.memoryEndpointsSecretStore = memoryEndpointsSecretStore;
        this.pathSelectionService = pathSelectionService;
        this.auditLog = auditLog;
        this.clock = clock;

        // Each command wraps one async handler. The toolkit's AsyncRelayCommand by default reports
        // that it cannot execute while its previous run is still in progress, so a repeated click
        // does not start an overlapping save or refresh.
        LoadCommand = new AsyncRelayCommand(LoadAsync);
        SaveCommand = new AsyncRelayCommand(SaveAsync);
        OpenAccountEmailMailgunSetupCommand = new AsyncRelayCommand(OpenAccountEmailMailgunSetupAsync);
        SelectModelStorageRootDirectoryCommand = new AsyncRelayCommand(SelectModelStorageRootDirectoryAsync);
        SelectModelDownloadDirectoryCommand = new AsyncRelayCommand(SelectModelDownloadDirectoryAsync);
        ClearMockPairingStateCommand = new AsyncRelayCommand(ClearMockPairingStateAsync);
        RevokeAllPermissionsCommand = new AsyncRelayCommand(RevokeAllPermissionsAsync);
        EnableCommandExecutionGateCommand = new AsyncRelayCommand(EnableCommandExecutionGateAsync);
        DisableCommandExecutionGateCommand = new AsyncRelayCommand(DisableCommandExecutionGateAsync);
        DisableLocalDesktopControlCommand = new AsyncRelayCommand(DisableLocalDesktopControlAsync);
        RefreshPluginsCommand = new AsyncRelayCommand(RefreshPluginCatalogAsync);
        TestMemoryEndpointsConnectionCommand = new AsyncRelayCommand(TestMemoryEndpointsConnectionAsync);
        // Populated here so the ownership map and search prompt exist before LoadAsync runs.
        // PluginSettingsTabs is still empty at this point, so the map holds only its ten built-in
        // rows. The summary then reads "10 centralized Settings ownership row(s); 0 current
        // endpoint plugin settings tab(s) loaded" followed by the fixed plugin sentence.
        RefreshSettingsOwnershipMap();
        RefreshSettingsSearchResults();
    }

    /// <summary>
    /// Enabled feature flags.
    /// </summary>
    [Display(Name = "Feature Flags")]
    public ObservableCollection<AppFeatureFlag> FeatureFlags { get; } = [];

    /// <summary>
    /// Current endpoint plugin tabs exposed as top-level Settings tabs.
    /// </summary>
    [Display(Name = "Plugin Settings Tabs")]
    public ObservableCollection<EndpointPluginDescriptor> PluginSettingsTabs { get; } = [];

    /// <summary>
    /// Centralized Settings tab and control search results.
    /// </summary>
    [Display(Name = "Settings Search Results")]
    public ObservableCollection<SettingsSearchResult> SettingsSearchResults { get; } = [];

    /// <summary>
    /// Settings ownership rows explaining which tab owns each setting area.
    /// </summary>
    [Display(Name = "Settings Ownership Items")]
    public ObservableCollection<SettingsOwnershipItem> SettingsOwnershipItems { get; } = [];

    /// <summary>
    /// Plugin catalog entries loaded from Connect plugin intake packages.
    /// </summary>
    [Display(Name = "Plugin Catalog Entries")]
    public ObservableCollection<EndpointPluginDescriptor> PluginCatalogEntries { get; } = [];

    /// <summary>
    /// Plugin search results shown in a dedicated Settings surface.
    /// </summary>
    [Display(Name = "Plugin Search Results")]
    public ObservableCollection<EndpointPluginDescriptor> PluginSearchResults { get; } = [];

    /// <summary>
    /// Trusted auto approval category rows.
    /// </summary>
    [Display(Name = "Trusted Auto Approval Categories")]
    public ObservableCollection<TrustedAutoApprovalCategoryOptionViewModel> TrustedAutoApprovalCategories { get; } = [];

    /// <summary>
    /// Trusted auto approval installed app rows.
    /// </summary>
    [Display(Name = "Trusted Auto Approval Apps")]
    public ObservableCollection<TrustedAutoApprovalAppOptionViewModel> TrustedAutoApprovalApps { get; } = [];

    /// <summary>
    /// Local installed app rows that Connect can grey out or select for trusted-machine auto approval.
    /// </summary>
    [Display(Name = "Trusted Auto Approval Installed Apps")]
    public ObservableCollection<TrustedAutoApprovalInstalledAppOptionViewModel> TrustedAutoApprovalInstalledApps { get; } = [];

    /// <summary>
    /// Selectable local runtime offload preferences.
    /// </summary>
    [Display(Name = "Runtime Offload Preference Choices")]
    public ObservableCollection<LocalModelRuntimeOffloadPreference> RuntimeOffloadPreferenceChoices { get; } =
    [
        LocalModelRuntimeOffloadPreference.Auto,
        LocalModelRuntimeOffloadPreference.GpuRequired,
        LocalModelRuntimeOffloadPreference.GpuPreferred,
        LocalModelRuntimeOffloadPreference.CpuOnly
    ];

    /// <summary>
    /// Local appearance preferences that fit in compact settings tabs.
    /// </summary>
    [Display(Name = "Appearance Theme Choices")]
    public ObservableCollection<string> AppearanceThemeChoices { get; } =
    [
        "Use system",
        "Light",
        "Dark"
    ];

    /// <summary>
    /// Refreshes local settings and feature flags.
    /// </summary>
    [Display(Name = "Load Command")]
    public IAsyncRelayCommand LoadCommand { get; }

    /// <summary>
    /// Saves local settings.
    /// </summary>
    [Display(Name = "Save Command")]
    public IAsyncRelayCommand SaveCommand { get; }

    /// <summary>
    /// Opens the Mailgun browser setup path without saving credentials.
    /// </summary>
    [Display(Name = "Open Account Email Mailgun Setup Command")]
    public IAsyncRelayCommand OpenAccountEmailMailgunSetupCommand { get; }

    /// <summary>
    /// Opens a native folder picker for owner-selected model storage.
    /// </summary>
    [Display(Name = "Select Model Storage Root Directory Command")]
    public IAsyncRelayCommand SelectModelStorageRootDirectoryCommand { get; }

    /// <summary>
    /// Opens a native folder picker for owner-selected model downloads.
    /// </summary>
    [Display(Name = "Select Model Download Directory Command")]
    public IAsyncRelayCommand SelectModelDownloadDirectoryCommand { get; }

    /// <summary>
    /// Clears local mock pairing state.
    /// </summary>
    [Display(Name = "Clear Mock Pairing State Command")]
    public IAsyncRelayCommand ClearMockPairingStateCommand { get; }

    /// <summary>
    /// Revokes all locally granted permissions.
    /// </summary>
    [Display(Name = "Revoke All Permissions Command")]
    public IAsyncRelayCommand RevokeAllPermissionsCommand { get; }

    /// <summary>
    /// Enables an owner-scoped local command execution gate.
    /// </summary>
    [Display(Name = "Enable Command Execution Gate Command")]
    public IAsyncRelayCommand EnableCommandExecutionGateCommand { get; }

    /// <summary>
    /// Disables the local command execution gate while keeping dispatch unavailable.
    /// </summary>
    [Display(Name = "Disable Command Execution Gate Command")]
    public IAsyncRelayCommand DisableCommandExecutionGateCommand { get; }

    /// <summary>
    /// Disables local AI desktop control and command execution capability preferences from one surface.
    /// </summary>
    [Display(Name = "Disable Local Desktop Control Command")]
    public IAsyncRelayCommand DisableLocalDesktopControlCommand { get; }

    /// <summary>
    /// Refreshes the endpoint plugin catalog from Connect-owned intake storage.
    /// </summary>
    [Display(Name = "Refresh Plugins Command")]
    public IAsyncRelayCommand RefreshPluginsCommand { get; }

    /// <summary>
    /// Tests the configured MemoryEndpoints.com connection using public-safe probes.
    /// </summary>
    [Display(Name = "Test MemoryEndpoints Connection Command")]
    public IAsyncRelayCommand TestMemoryEndpointsConnectionCommand { get; }

    /// <summary>
    /// Current search text for centralized Settings tabs and controls.
    /// </summary>
    [Display(Name = "Settings Search Text")]
    public string SettingsSearchText
    {
        get => settingsSearchText;
        set
        {
            // The search reruns only when the text actually changes. Each rerun rebuilds the whole
            // index and may move the selection to another entry, as described in
            // RefreshSettingsSearchResults.
            if (SetProperty(ref settingsSearchText, value))
            {
                RefreshSettingsSearchResults();
            }
        }
    }

    /// <summary>
    /// Count and guidance for centralized Settings search results.
    /// </summary>
    [Display(Name = "Settings Search Summary")]
    public string SettingsSearchSummary
    {
        get => settingsSearchSummary;
        private set => SetProperty(ref settingsSearchSummary, value);
    }

    /// <summary>
    /// Navigation evidence for the selected centralized Settings search result.
    /// </summary>
    [Display(Name = "Selected Settings Destination Summary")]
    public string SelectedSettingsDestinationSummary
    {
        get => selectedSettingsDestinationSummary;
        private set => SetProperty(ref selectedSettingsDestinationSummary, value);
    }

    /// <summary>
    /// Summary of the owner-view settings destination map.
    /// </summary>
    [Display(Name = "Settings Ownership Summary")]
    public string SettingsOwnershipSummary
    {
        get => settingsOwnershipSummary;
        private set => SetProperty(ref settingsOwnershipSummary, value);
    }

    /// <summary>
    /// Currently selected centralized Settings search result.
    /// </summary>
    [Display(Name = "Selected Settings Search Result")]
    public SettingsSearchResult? SelectedSettingsSearchResult
    {
        get => selectedSettingsSearchResult;
        set
        {
            // A selection made through this setter passes updateStatusMessage as true, so the
            // status line shows the destination. Refreshes caused by typing set the backing field
            // directly and pass false, which leaves the status line alone.
            if (SetProperty(ref selectedSettingsSearchResult, value))
            {
                ApplySelectedSettingsDestinationSummary(value, updateStatusMessage: true);
            }
        }
    }

    /// <summary>
    /// Local non-secret settings.
    /// </summary>
    [Display(Name = "Settings")]
    public AppSettings Settings
    {
        get => settings;
        private set
        {
            // AppSettings is handled as an immutable value. Every wrapper setter below builds a
            // copy with a with-expression and assigns it here, so this block is the single place
            // where change notifications and derived state are refreshed.
            if (SetProperty(ref settings, value))
            {
                // Every wrapper property reads through Settings, so each must be named in this
                // list, or its binding keeps showing the old value after a change. A new wrapper
                // property needs its own line here.
                OnPropertyChanged(nameof(AppVersion));
                OnPropertyChanged(nameof(PackageChannel));
                OnPropertyChanged(nameof(UpdateChannel));
                OnPropertyChanged(nameof(RelayStatus));
                OnPropertyChanged(nameof(AppearanceThemePreference));
                OnPropertyChanged(nameof(AppearanceThemeStatus));
                OnPropertyChanged(nameof(DorteRioAdvertisedEndpointEnabled));
                OnPropertyChanged(nameof(DorteRioReceivingEnabled));
                OnPropertyChanged(nameof(DorteRioAdvertisedHost));
                OnPropertyChanged(nameof(DorteRioAdvertisedPort));
                OnPropertyChanged(nameof(DorteRioAdvertisedScheme));
                OnPropertyChanged(nameof(MemoryEndpointsMemoryEnabled));
                OnPropertyChanged(nameof(MemoryEndpointsPublicSafeSaveEnabled));
                OnPropertyChanged(nameof(MemoryEndpointsHostedSearchEnabled));
                OnPropertyChanged(nameof(MemoryEndpointsBaseUrl));
                OnPropertyChanged(nameof(MemoryEndpointsWorkspaceId));
                OnPropertyChanged(nameof(MemoryEndpointsAgentId));
                OnPropertyChanged(nameof(MemoryEndpointsAuthConfiguredExternally));
                OnPropertyChanged(nameof(AccountEmailProvider));
                OnPropertyChanged(nameof(AccountEmailMailgunDomain));
                OnPropertyChanged(nameof(AccountEmailFromAddress));
                OnPropertyChanged(nameof(AccountEmailMailgunApiKeyConfiguredExternally));
                OnPropertyChanged(nameof(AccountEmailConfigurationStatusLabel));
                OnPropertyChanged(nameof(AccountEmailConfigurationStatusHeadline));
                OnPropertyChanged(nameof(AccountEmailConfigurationBoundarySummary));
                OnPropertyChanged(nameof(AccountEmailConfigurationMissingItemsSummary));
                OnPropertyChanged(nameof(AccountEmailCredentialReference));
                OnPropertyChanged(nameof(AccountEmailBrowserSetupStatusLabel));
                OnPropertyChanged(nameof(AccountEmailBrowserSetupSummary));
                OnPropertyChanged(nameof(AccountEmailBrowserSetupChecklistSummary));
                OnPropertyChanged(nameof(AccountEmailBrowserSetupBoundary));
                OnPropertyChanged(nameof(McpStatus));
                OnPropertyChanged(nameof(CommandExecutionStatus));
                OnPropertyChanged(nameof(CommandExecutionCapabilityEnabled));
                OnPropertyChanged(nameof(CommandExecutionCapabilityStatus));
                OnPropertyChanged(nameof(CommandExecutionCapabilityBoundary));
                OnPropertyChanged(nameof(AiDesktopControlEnabled));
                OnPropertyChanged(nameof(AiDesktopControlStatus));
                OnPropertyChanged(nameof(AiDesktopControlBoundary));
                OnPropertyChanged(nameof(TrustedAutoApprovalEnabled));
                OnPropertyChanged(nameof(TrustedAutoApprovalTrustedMachineAcknowledged));
                OnPropertyChanged(nameof(TrustedAutoApprovalCompleteControlEnabled));
                OnPropertyChanged(nameof(TrustedAutoApprovalActive));
                OnPropertyChanged(nameof(TrustedAutoApprovalStatusLabel));
                OnPropertyChanged(nameof(TrustedAutoApprovalStatusHeadline));
                OnPropertyChanged(nameof(TrustedAutoApprovalWarningSummary));
                OnPropertyChanged(nameof(TrustedAutoApprovalBoundarySummary));
                OnPropertyChanged(nameof(TrustedAutoApprovalDefaultSummary));
                OnPropertyChanged(nameof(TrustedAutoApprovalInstalledAppSummary));
                OnPropertyChanged(nameof(CommandExecutionGateEnabled));
                OnPropertyChanged(nameof(CommandExecutionGateStatus));
                OnPropertyChanged(nameof(CommandExecutionGateLoadSessionId));
                OnPropertyChanged(nameof(CommandExecutionGateWikiRootId));
                OnPropertyChanged(nameof(CommandExecutionGateUpdatedUtc));
                OnPropertyChanged(nameof(CommandExecutionGateReceiptSha256));
                OnPropertyChanged(nameof(CommandExecutionGateBoundary));
                OnPropertyChanged(nameof(RuntimeOffloadPreference));
                OnPropertyChanged(nameof(RuntimePreferredBackendId));
                OnPropertyChanged(nameof(RuntimePreferredDeviceId));
                OnPropertyChanged(nameof(ModelStorageRootDirectory));
                OnPropertyChanged(nameof(ModelDownloadDirectory));
                OnPropertyChanged(nameof(ModelStorageRootDirectoryStatus));
                OnPropertyChanged(nameof(ModelDownloadDirectoryStatus));
                OnPropertyChanged(nameof(LoggingLevel));
                OnPropertyChanged(nameof(AuditRetentionDays));
                OnPropertyChanged(nameof(StartWithWindows));
                OnPropertyChanged(nameof(StartAtSignInRequested));
                OnPropertyChanged(nameof(QuietReviewMode));
                OnPropertyChanged(nameof(DefaultSnoozeMinutes));
                OnPropertyChanged(nameof(RequestRoomTone));
                // The cached summary is recomputed from the new value. Its own setter then raises
                // the eight derived local-control label notifications.
                LocalControlSurfaceSummary = CreateLocalControlSurfaceSummary(value);
                // Rebuilds the three approval row collections from the new value. The rows'
                // callbacks write back through Settings, so toggling a row re-enters this setter
                // and replaces every row, including the one that was toggled.
                RefreshTrustedAutoApprovalOptions(value);
            }
        }
    }

    /// <summary>
    /// Allium local control policy summary for Settings presentation.
    /// </summary>
    [Display(Name = "Local Control Surface Summary")]
    public LocalDesktopControlSurfaceSummary LocalControlSurfaceSummary
    {
        get => localControlSurfaceSummary;
        private set
        {
            // The eight derived label notifications fire only when SetProperty reports that the
            // summary object changed.
            if (SetProperty(ref localControlSurfaceSummary, value))
            {
                OnPropertyChanged(nameof(LocalControlStatusHeadline));
                OnPropertyChanged(nameof(LocalControlStatusLabel));
                OnPropertyChanged(nameof(LocalControlFirstRunExplanation));
                OnPropertyChanged(nameof(LocalControlBoundarySummary));
                OnPropertyChanged(nameof(LocalControlDisableActionLabel));
                OnPropertyChanged(nameof(LocalControlAdvancedSettingsLabel));
                OnPropertyChanged(nameof(LocalControlDisableActionRequired));
                OnPropertyChanged(nameof(LocalControlScopedCommandDispatchEnabled));
            }
        }
    }

    /// <summary>
    /// First-run local control headline.
    /// </summary>
    [Display(Name = "Local Control Status Headline")]
    public string LocalControlStatusHeadline => LocalControlSurfaceSummary.StatusHeadline;

    /// <summary>
    /// Compact local control status label for settings screens.
    /// </summary>
    [Display(Name = "Local Control Status Label")]
    public string LocalControlStatusLabel => LocalControlSurfaceSummary.StatusLabel;

    /// <summary>
    /// First-run local control explanation.
    /// </summary>
    [Display(Name = "Local Control First Run Explanation")]
    public string LocalControlFirstRunExplanation => LocalControlSurfaceSummary.FirstRunExplanation;

    /// <summary>
    /// Local control boundary summary.
    /// </summary>
    [Display(Name = "Local Control Boundary Summary")]
    public string LocalControlBoundarySummary => LocalControlSurfaceSummary.BoundarySummary;

    /// <summary>
    /// Label for local preference disable action.
    /// </summary>
    [Display(Name = "Local Control Disable Action Label")]
    public string LocalControlDisableActionLabel => LocalControlSurfaceSummary.DisableActionLabel;

    /// <summary>
    /// Label for advanced capability settings.
    /// </summary>
    [Display(Name = "Local Control Advanced Settings Label")]
    public string LocalControlAdvancedSettingsLabel => LocalControlSurfaceSummary.AdvancedSettingsLabel;

    /// <summary>
    /// Whether local preference disable action is enabled.
    /// </summary>
    [Display(Name = "Local Control Disable Action Required")]
    public bool LocalControlDisableActionRequired => LocalControlSurfaceSummary.DisableActionRequired;

    /// <summary>
    /// Whether scoped command dispatch is enabled.
    /// </summary>
    [Display(Name = "Local Control Scoped Command Dispatch Enabled")]
    public bool LocalControlScopedCommandDispatchEnabled => LocalControlSurfaceSummary.ScopedCommandDispatchEnabled;

    /// <summary>
    /// Local app version.
    /// </summary>
    [Display(Name = "App Version")]
    public string AppVersion => Settings.AppVersion;

    /// <summary>
    /// Signed package channel.
    /// </summary>
    [Display(Name = "Package Channel")]
    public string PackageChannel => Settings.PackageChannel;

    /// <summary>
    /// Local update channel.
    /// </summary>
    [Display(Name = "Update Channel")]
    public string UpdateChannel => Settings.UpdateChannel;

    /// <summary>
    /// Current relay status boundary.
    /// </summary>
    [Display(Name = "Relay Status")]
    public string RelayStatus => Settings.RelayStatus;

    /// <summary>
    /// Requested local app theme.
    /// </summary>
    [Display(Name = "Appearance Theme Preference")]
    public string AppearanceThemePreference
    {
        // Normalized on read as well as on write. A stored value that never passed through the
        // setter still reaches the UI and AppearanceThemeStatus in normalized form, and any value
        // other than "Light" or "Dark" falls to the system-theme message.
        get => AppSettings.NormalizeAppearanceThemePreference(Settings.AppearanceThemePreference);
        set => Settings = Settings with { AppearanceThemePreference = AppSettings.NormalizeAppearanceThemePreference(value) };
    }

    /// <summary>
    /// Human-readable theme status.
    /// </summary>
    [Display(Name = "Appearance Theme Status")]
    public string AppearanceThemeStatus => AppearanceThemePreference switch
    {
        "Light" => "Light mode is selected. Save settings to keep this appearance.",
        "Dark" => "Dark mode is selected. Save settings to keep this appearance.",
        _ => "Using the Windows theme. Save settings to keep this appearance."
    };

    /// <summary>
    /// Whether receiving a reachable-endpoint permission request is enabled.
    /// </summary>
    [Display(Name = "DorteRio Advertised Endpoint Enabled")]
    public bool DorteRioAdvertisedEndpointEnabled
    {
        get => Settings.DorteRioAdvertisedEndpointEnabled;
        // A plain flag with no policy pass in the setter. The value set is the value held in
        // memory until SaveAsync runs its chain of policies.
        set => Settings = Settings with { DorteRioAdvertisedEndpointEnabled = value };
    }

    /// <summary>
    /// Whether DorteRio.com receiving is local software enabled.
    /// </summary>
    [Display(Name = "DorteRio Receiving Enabled")]
    public bool DorteRioReceivingEnabled
    {
        get => Settings.DorteRioReceivingEnabled;
        set => Settings = Settings with { DorteRioReceivingEnabled = value };
    }

    /// <summary>
    /// Reachable endpoint host value. Empty means unknown.
    /// </summary>
    [Display(Name = "DorteRio Advertised Host")]
    public string DorteRioAdvertisedHost
    {
        get => Settings.DorteRioAdvertisedHost;
        // Null becomes empty and surrounding spaces are dropped, so " host01 " is stored as
        // "host01". An empty value stands for an unknown host.
        set => Settings = Settings with { DorteRioAdvertisedHost = (value ?? string.Empty).Trim() };
    }

    /// <summary>
    /// Reachable endpoint port value.
    /// </summary>
    [Display(Name = "DorteRio Advertised Port")]
    public int DorteRioAdvertisedPort
    {
        get => Settings.DorteRioAdvertisedPort;
        // No range check here. Any int, including zero or a negative number, is kept in memory as
        // typed until SaveAsync runs its policies.
        set => Settings = Settings with { DorteRioAdvertisedPort = value };
    }

    /// <summary>
    /// Reachable endpoint scheme value.
    /// </summary>
    [Display(Name = "DorteRio Advertised Scheme")]
    public string DorteRioAdvertisedScheme
    {
        get => Settings.DorteRioAdvertisedScheme;
        // Null falls back to "https". Any other input is trimmed and lower-cased, so " HTTP "
        // becomes "http". Whitespace-only input becomes an empty string rather than the fallback,
        // because only null takes the fallback.
        set => Settings = Settings with { DorteRioAdvertisedScheme = (value ?? "https").Trim().ToLowerInvariant() };
    }

    /// <summary>
    /// Whether MemoryEndpoints shared agent memory is local software enabled.
    /// </summary>
    [Display(Name = "MemoryEndpoints Memory Enabled")]
    public bool MemoryEndpointsMemoryEnabled
    {
        get => Settings.MemoryEndpointsMemoryEnabled;
        set => Settings = Settings with { MemoryEndpointsMemoryEnabled = value };
    }

    /// <summary>
    /// Whether MemoryEndpoints.com public-safe save is enabled.
    /// </summary>
    [Display(Name = "MemoryEndpoints Public Safe Save Enabled")]
    public bool MemoryEndpointsPublicSafeSaveEnabled
    {
        get => Settings.MemoryEndpointsPublicSafeSaveEnabled;
        set => Settings = Settings with { MemoryEndpointsPublicSafeSaveEnabled = value };
    }

    /// <summary>
    /// Whether MemoryEndpoints.com hosted search is enabled.
    /// </summary>
    [Display(Name = "MemoryEndpoints Hosted Search Enabled")]
    public bool MemoryEndpointsHostedSearchEnabled
    {
        get => Settings.MemoryEndpointsHostedSearchEnabled;
        set => Settings = Settings with { MemoryEndpointsHostedSearchEnabled = value };
    }

    /// <summary>
    /// MemoryEndpoints.com base URL.
    /// </summary>
    [Display(Name = "MemoryEndpoints Base URL")]
    public string MemoryEndpointsBaseUrl
    {
        get => Settings.MemoryEndpointsBaseUrl;
        // Trimmed but not checked as a URL here. The connection test receives whatever text is
        // stored, including unsaved edits.
        set => Settings = Settings with { MemoryEndpointsBaseUrl = (value ?? string.Empty).Trim() };
    }

    /// <summary>
    /// MemoryEndpoints.com workspace identifier.
    /// </summary>
    [Display(Name = "MemoryEndpoints Workspace ID")]
    public string MemoryEndpointsWorkspaceId
    {
        get => Settings.MemoryEndpointsWorkspaceId;
        // Null becomes empty, and whitespace-only input also ends up empty after Trim.
        set => Settings = Settings with { MemoryEndpointsWorkspaceId = (value ?? string.Empty).Trim() };
    }

    /// <summary>
    /// MemoryEndpoints.com agent identifier.
    /// </summary>
    [Display(Name = "MemoryEndpoints Agent ID")]
    public string MemoryEndpointsAgentId
    {
        get => Settings.MemoryEndpointsAgentId;
        // A blank or whitespace-only agent ID falls back to "galdevo-agent".
        set => Settings = Settings with { MemoryEndpointsAgentId = string.IsNullOrWhiteSpace(value) ? "galdevo-agent" : value.Trim() };
    }

    /// <summary>
    /// Whether MemoryEndpoints auth is configured externally.
    /// </summary>
    [Display(Name = "MemoryEndpoints Auth Configured Externally")]
    public bool MemoryEndpointsAuthConfiguredExternally
    {
        get => Settings.MemoryEndpointsAuthConfiguredExternally;
        // Also overwritten from the secret store's report by LoadAsync, by
        // TestMemoryEndpointsConnectionAsync and by the store and delete key methods. A manual
        // change therefore lasts only until the next of those runs.
        set => Settings = Settings with { MemoryEndpointsAuthConfiguredExternally = value };
    }

    /// <summary>
    /// Configured account email provider.
    /// </summary>
    [Display(Name = "Account Email Provider")]
    public string AccountEmailProvider => Settings.AccountEmailProvider;

    /// <summary>
    /// Provider-owned Mailgun/email sending domain for account email.
    /// </summary>
    [Display(Name = "Account Email Mailgun Domain")]
    public string AccountEmailMailgunDomain
    {
        get => Settings.AccountEmailMailgunDomain;
        // Unlike the plain wrappers, the account email setters send the candidate through
        // AccountEmailConfigurationPolicy.NormalizeSettings before assigning it. The stored domain
        // can therefore differ from the typed text. Null is turned into an empty string first.
        set => ApplyAccountEmailConfigurationSettings(Settings with { AccountEmailMailgunDomain = value ?? string.Empty });
    }

    /// <summary>
    /// Controlled sender address for account email.
    /// </summary>
    [Display(Name = "Account Email From Address")]
    public string AccountEmailFromAddress
    {
        get => Settings.AccountEmailFromAddress;
        // Same normalizing path as the domain, so the sender address shown after editing is
        // whatever the policy returns for the candidate settings.
        set => ApplyAccountEmailConfigurationSettings(Settings with { AccountEmailFromAddress = value ?? string.Empty });
    }

    /// <summary>
    /// Whether MemoryEndpoints.com account email Mailgun API key is configured externally.
    /// </summary>
    [Display(Name = "Account Email Mailgun Api Key Configured Externally")]
    public bool AccountEmailMailgunApiKeyConfiguredExternally
    {
        get => Settings.AccountEmailMailgunApiKeyConfiguredExternally;
        // This flag also passes through the account email normalization. Any readiness label that
        // depends on it is recomputed on the next read through the Settings notifications.
        set => ApplyAccountEmailConfigurationSettings(Settings with { AccountEmailMailgunApiKeyConfiguredExternally = value });
    }

    /// <summary>
    /// Non-secret account email configuration readiness label.
    /// </summary>
    [Display(Name = "Account Email Configuration Status Label")]
    public string AccountEmailConfigurationStatusLabel =>
        AccountEmailConfigurationPolicy.Create(Settings).StatusLabel;

    /// <summary>
    /// Non-secret account email configuration readiness headline.
    /// </summary>
    [Display(Name = "Account Email Configuration Status Headline")]
    public string AccountEmailConfigurationStatusHeadline =>
        AccountEmailConfigurationPolicy.Create(Settings).StatusHeadline;

    /// <summary>
    /// Account email configuration Allium boundary summary.
    /// </summary>
    [Display(Name = "Account Email Configuration Boundary Summary")]
    public string AccountEmailConfigurationBoundarySummary =>
        AccountEmailConfigurationPolicy.Create(Settings).BoundarySummary;

    /// <summary>
    /// Missing non-secret account email configuration items.
    /// </summary>
    [Display(Name = "Account Email Configuration Missing Items Summary")]
    public string AccountEmailConfigurationMissingItemsSummary
    {
        get
        {
            // Builds a fresh readiness object on every read. With no missing items a fixed ready
            // sentence is returned; otherwise the items follow "Missing: " and are joined with a
            // comma and a space.
            var readiness = AccountEmailConfigurationPolicy.Create(Settings);
            return readiness.MissingItems.Count == 0
                ? "All non-secret Mailgun account email inputs are ready."
                : "Missing: " + string.Join(", ", readiness.MissingItems);
        }
    }

    /// <summary>
    /// Local-only credential handoff reference for account email config.
    /// </summary>
    [Display(Name = "Account Email Credential Reference")]
    public string AccountEmailCredentialReference =>
        "E:\\Source\\Python\\Email.txt";

    /// <summary>
    /// Mailgun account email browser setup state label.
    /// </summary>
    [Display(Name = "Account Email Browser Setup Status Label")]
    public string AccountEmailBrowserSetupStatusLabel =>
        AccountEmailBrowserSetupServicePlan.StatusLabel;

    /// <summary>
    /// Mailgun account email browser setup summary.
    /// </summary>
    [Display(Name = "Account Email Browser Setup Summary")]
    public string AccountEmailBrowserSetupSummary =>
        AccountEmailBrowserSetupServicePlan.Summary;

    /// <summary>
    /// Mailgun account email browser setup checklist.
    /// </summary>
    [Display(Name = "Account Email Browser Setup Checklist Summary")]
    public string AccountEmailBrowserSetupChecklistSummary =>
        string.Join(" ", AccountEmailBrowserSetupServicePlan.Checklist);

    /// <summary>
    /// Mailgun account email browser setup boundary.
    /// </summary>
    [Display(Name = "Account Email Browser Setup Boundary")]
    public string AccountEmailBrowserSetupBoundary =>
        AccountEmailBrowserSetupServicePlan.Boundary;

    /// <summary>
    /// Browser setup launch result evidence for the visible setup surface.
    /// </summary>
    [Display(Name = "Account Email Browser Setup Launch Status")]
    public string AccountEmailBrowserSetupLaunchStatus
    {
        get => accountEmailBrowserSetupLaunchStatus;
        // Set only by OpenAccountEmailMailgunSetupAsync and not derived from Settings, so it keeps
        // the last launch outcome across later edits and reloads.
        private set => SetProperty(ref accountEmailBrowserSetupLaunchStatus, value);
    }

    /// <summary>
    /// Current account email browser setup plan.
    /// </summary>
    private AccountEmailBrowserSetupPlan AccountEmailBrowserSetupServicePlan =>
        accountEmailBrowserSetupService.CreatePlan(Settings, clock.UtcNow());

    /// <summary>
    /// Disabled MCP boundary.
    /// </summary>
    [Display(Name = "Mcp Status")]
    public string McpStatus => Settings.McpStatus;

    /// <summary>
    /// Command execution appears disabled until a defined owner-controlled .solvelia load session enables it.
    /// </summary>
    [Display(Name = "Command Execution Status")]
    public string CommandExecutionStatus => Settings.CommandExecutionStatus;

    /// <summary>
    /// Whether Local Desktop Wiki command execution capability is enabled by owner settings.
    /// </summary>
    [Display(Name = "Command Execution Capability Enabled")]
    public bool CommandExecutionCapabilityEnabled
    {
        get => Settings.CommandExecutionCapabilityEnabled;
        // The toggle goes through ApplyLocalControlPreferences, which runs the local-control
        // policy and then the runtime selection policy before assigning Settings. If those
        // policies change the requested value, the checkbox re-reads and shows their result
        // instead of the click.
        set => ApplyLocalControlPreferences(Settings with { CommandExecutionCapabilityEnabled = value });
    }

    /// <summary>
    /// Command execution capability status.
    /// </summary>
    [Display(Name = "Command Execution Capability Status")]
    public string CommandExecutionCapabilityStatus => Settings.CommandExecutionCapabilityStatus;

    /// <summary>
    /// Command execution capability boundary.
    /// </summary>
    [Display(Name = "Command Execution Capability Boundary")]
    public string CommandExecutionCapabilityBoundary => Settings.CommandExecutionCapabilityBoundary;

    /// <summary>
    /// Whether local AI desktop-control planning/support is enabled.
    /// </summary>
    [Display(Name = "AI Desktop Control Enabled")]
    public bool AiDesktopControlEnabled
    {
        get => Settings.AiDesktopControlEnabled;
        // Same policy path as the command capability toggle. The desktop-control status and
        // boundary texts shown next to it come from whatever settings the policies return.
        set => ApplyLocalControlPreferences(Settings with { AiDesktopControlEnabled = value });
    }

    /// <summary>
    /// Local AI desktop-control status.
    /// </summary>
    [Display(Name = "AI Desktop Control Status")]
    public string AiDesktopControlStatus => Settings.AiDesktopControlStatus;

    /// <summary>
    /// Local AI desktop-control boundary.
    /// </summary>
    [Display(Name = "AI Desktop Control Boundary")]
    public string AiDesktopControlBoundary => Settings.AiDesktopControlBoundary;

    /// <summary>
    /// Whether local trusted-machine auto approval is requested.
    /// </summary>
    [Display(Name = "Trusted Auto Approval Enabled")]
    public bool TrustedAutoApprovalEnabled
    {
        get => Settings.TrustedAutoApprovalEnabled;
        // Routed through the local-control and runtime policies like the other local-control
        // toggles. TrustedAutoApprovalActive is then recomputed from the resulting settings rather
        // than from this flag alone.
        set => ApplyLocalControlPreferences(Settings with { TrustedAutoApprovalEnabled = value });
    }

    /// <summary>
    /// Whether the PC is acknowledged as trusted for local auto approval.
    /// </summary>
    [Display(Name = "Trusted Auto Approval Trusted Machine Acknowledged")]
    public bool TrustedAutoApprovalTrustedMachineAcknowledged
    {
        get => Settings.TrustedAutoApprovalTrustedMachineAcknowledged;
        // The trusted-machine acknowledgement is one of the inputs LocalTrustedAutoApprovalPolicy
        // reads. Changing it rebuilds the approval rows through the Settings setter.
        set => ApplyLocalControlPreferences(Settings with { TrustedAutoApprovalTrustedMachineAcknowledged = value });
    }

    /// <summary>
    /// Whether complete local control auto-approval is requested.
    /// </summary>
    [Display(Name = "Trusted Auto Approval Complete Control Enabled")]
    public bool TrustedAutoApprovalCompleteControlEnabled
    {
        get => Settings.TrustedAutoApprovalCompleteControlEnabled;
        // Routed through the same policies. A change here is also one of the five fields
        // AppendTrustedAutoApprovalAuditAsync compares when deciding whether to log.
        set => ApplyLocalControlPreferences(Settings with { TrustedAutoApprovalCompleteControlEnabled = value });
    }

    /// <summary>
    /// Whether trusted auto approval is fully active after conditions are met.
    /// </summary>
    [Display(Name = "Trusted Auto Approval Active")]
    public bool TrustedAutoApprovalActive => CreateTrustedAutoApprovalPolicy(Settings).IsActive;

    /// <summary>
    /// Trusted auto approval status label.
    /// </summary>
    [Display(Name = "Trusted Auto Approval Status Label")]
    public string TrustedAutoApprovalStatusLabel => CreateTrustedAutoApprovalPolicy(Settings).StatusLabel;

    /// <summary>
    /// Trusted auto approval warning headline.
    /// </summary>
    [Display(Name = "Trusted Auto Approval Status Headline")]
    public string TrustedAutoApprovalStatusHeadline => CreateTrustedAutoApprovalPolicy(Settings).StatusHeadline;

    /// <summary>
    /// Trusted auto approval warning summary shown to owner.
    /// </summary>
    [Display(Name = "Trusted Auto Approval Warning Summary")]
    public string TrustedAutoApprovalWarningSummary => CreateTrustedAutoApprovalPolicy(Settings).WarningSummary;

    /// <summary>
    /// Trusted auto approval boundary summary.
    /// </summary>
    [Display(Name = "Trusted Auto Approval Boundary Summary")]
    public string TrustedAutoApprovalBoundarySummary => CreateTrustedAutoApprovalPolicy(Settings).BoundarySummary;

    /// <summary>
    /// Why browser and email are checked by default.
    /// </summary>
    [Display(Name = "Trusted Auto Approval Default Summary")]
    public string TrustedAutoApprovalDefaultSummary =>
        "Browser and email apps are preselected for non-sensitive workstations. Complete local control must still be enabled separately and keeps the risk labels visible.";

    /// <summary>
    /// Trusted auto approval installed-app inventory count.
    /// </summary>
    [Display(Name = "Trusted Auto Approval Installed App Summary")]
    public string TrustedAutoApprovalInstalledAppSummary =>
        $"{TrustedAutoApprovalInstalledApps.Count} local app candidate(s) are available for approval review.";

    /// <summary>
    /// Command execution gate disabled until explicit owner-controlled gate configuration.
    /// </summary>
    [Display(Name = "Command Execution Gate Enabled")]
    public bool CommandExecutionGateEnabled => Settings.CommandExecutionGateEnabled;

    /// <summary>
    /// Command execution gate status for package/load-session review.
    /// </summary>
    [Display(Name = "Command Execution Gate Status")]
    public string CommandExecutionGateStatus => Settings.CommandExecutionGateStatus;

    /// <summary>
    /// Required .solvelia load session ID for the gate. Empty is valid when the gate is disabled.
    /// </summary>
    [Display(Name = "Command Execution Gate Load Session ID")]
    public string CommandExecutionGateLoadSessionId
    {
        get => Settings.CommandExecutionGateLoadSessionId;
        // Trimmed only. EnableCommandExecutionGateAsync rejects an empty or whitespace value, and
        // both disable commands reset it to empty.
        set => Settings = Settings with { CommandExecutionGateLoadSessionId = (value ?? string.Empty).Trim() };
    }

    /// <summary>
    /// Required wiki root ID for future command inspection/dispatch requests.
    /// </summary>
    [Display(Name = "Command Execution Gate Wiki Root ID")]
    public string CommandExecutionGateWikiRootId
    {
        get => Settings.CommandExecutionGateWikiRootId;
        // Trimmed only, with the same empty-value check in EnableCommandExecutionGateAsync and the
        // same reset to empty on disable.
        set => Settings = Settings with { CommandExecutionGateWikiRootId = (value ?? string.Empty).Trim() };
    }

    /// <summary>
    /// UTC timestamp for the most recent command execution gate update.
    /// </summary>
    [Display(Name = "Command Execution Gate Updated UTC")]
    public DateTimeOffset? CommandExecutionGateUpdatedUtc => Settings.CommandExecutionGateUpdatedUtc;

    /// <summary>
    /// Owner-opaque command execution gate receipt binding SHA-256.
    /// </summary>
    [Display(Name = "Command Execution Gate Receipt SHA 256")]
    public string CommandExecutionGateReceiptSha256 => Settings.CommandExecutionGateReceiptSha256;

    /// <summary>
    /// Command execution gate boundary.
    /// </summary>
    [Display(Name = "Command Execution Gate Boundary")]
    public string CommandExecutionGateBoundary => Settings.CommandExecutionGateBoundary;

    /// <summary>
    /// Local runtime offload preference for model serving.
    /// </summary>
    [Display(Name = "Runtime Offload Preference")]
    public LocalModelRuntimeOffloadPreference RuntimeOffloadPreference
    {
        get => Settings.RuntimeOffloadPreference;
        // No policy runs here. SaveAsync passes the choice through
        // AppSettingsRuntimeSelectionEvidence, which may store a different value and then logs a
        // normalization event.
        set => Settings = Settings with { RuntimeOffloadPreference = value };
    }

    /// <summary>
    /// Optional backend ID preferred by the owner.
    /// </summary>
    [Display(Name = "Runtime Preferred Backend ID")]
    public string RuntimePreferredBackendId
    {
        get => Settings.RuntimePreferredBackendId;
        // Null and whitespace-only input both end up as an empty string.
        set => Settings = Settings with { RuntimePreferredBackendId = (value ?? string.Empty).Trim() };
    }

    /// <summary>
    /// Optional device ID preferred by the owner.
    /// </summary>
    [Display(Name = "Runtime Preferred Device ID")]
    public string RuntimePreferredDeviceId
    {
        get => Settings.RuntimePreferredDeviceId;
        // Null and whitespace-only input both end up as an empty string.
        set => Settings = Settings with { RuntimePreferredDeviceId = (value ?? string.Empty).Trim() };
    }

    /// <summary>
    /// Owner-selected app-local model storage root. Blank uses the default app-local Models folder.
    /// </summary>
    [Display(Name = "Model Storage Root Directory")]
    public string ModelStorageRootDirectory
    {
        get => Settings.ModelStorageRootDirectory;
        // Trimmed. ModelStorageRootDirectoryStatus reports the default folder while this value is
        // blank.
        set => Settings = Settings with { ModelStorageRootDirectory = (value ?? string.Empty).Trim() };
    }

    /// <summary>
    /// Owner-selected resumable download directory. Blank uses the model storage Downloads folder.
    /// </summary>
    [Display(Name = "Model Download Directory")]
    public string ModelDownloadDirectory
    {
        get => Settings.ModelDownloadDirectory;
        // Trimmed. ModelDownloadDirectoryStatus reports the default folder while this value is
        // blank.
        set => Settings = Settings with { ModelDownloadDirectory = (value ?? string.Empty).Trim() };
    }

    /// <summary>
    /// User-facing model storage folder posture.
    /// </summary>
    [Display(Name = "Model Storage Root Directory Status")]
    public string ModelStorageRootDirectoryStatus => string.IsNullOrWhiteSpace(ModelStorageRootDirectory)
        ? "Using the default app-local Models folder."
        : "Using owner-selected model storage folder.";

    /// <summary>
    /// User-facing model download folder posture.
    /// </summary>
    [Display(Name = "Model Download Directory Status")]
    public string ModelDownloadDirectoryStatus => string.IsNullOrWhiteSpace(ModelDownloadDirectory)
        ? "Using the model storage Downloads folder."
        : "Using owner-selected resumable download folder.";

    /// <summary>
    /// Explicit owner confirmation checkbox for command execution gate evidence.
    /// </summary>
    [Display(Name = "Command Execution Gate Approval Checked")]
    public bool CommandExecutionGateApprovalChecked
    {
        get => commandExecutionGateApprovalChecked;
        // Plain view-model state. Ticking it records the owner's intent for the next gate change
        // only; nothing here persists it.
        set => SetProperty(ref commandExecutionGateApprovalChecked, value);
    }

    /// <summary>
    /// Selected local logging level.
    /// </summary>
    [Display(Name = "Logging Level")]
    public string LoggingLevel
    {
        get => Settings.LoggingLevel;
        // Stored as given, with no normalization or allowed-value check in this setter.
        set => Settings = Settings with { LoggingLevel = value };
    }

    /// <summary>
    /// Audit retention window in days.
    /// </summary>
    [Display(Name = "Audit Retention Days")]
    public int AuditRetentionDays
    {
        get => Settings.AuditRetentionDays;
        // No range check. Zero or negative values are kept in memory exactly as typed.
        set => Settings = Settings with { AuditRetentionDays = value };
    }

    /// <summary>
    /// Whether GaldeVo Connect should start with Windows.
    /// </summary>
    [Display(Name = "Start With Windows")]
    public bool StartWithWindows
    {
        get => Settings.StartWithWindows;
        // Only records the request. SaveAsync passes it to the startup task service, and
        // StartAtSignInRequested then shows what that service actually reported back.
        set => Settings = Settings with { StartWithWindows = value };
    }

    /// <summary>
    /// Last startup task request sent to Windows.
    /// </summary>
    [Display(Name = "Start At Sign In Requested")]
    public bool StartAtSignInRequested => Settings.StartAtSignInRequested;
    /// <summary>
    /// Whether review prompts are local and quiet by default.
    /// </summary>
    [Display(Name = "Quiet Review Mode")]
    public bool QuietReviewMode
    {
        get => Settings.QuietReviewMode;
        set => Settings = Settings with { QuietReviewMode = value };
    }

    /// <summary>
    /// Default snooze length in minutes.
    /// </summary>
    [Display(Name = "Default Snooze Minutes")]
    public int DefaultSnoozeMinutes
    {
        get => Settings.DefaultSnoozeMinutes;
        // No range check. Zero or negative minutes are kept as typed.
        set => Settings = Settings with { DefaultSnoozeMinutes = value };
    }

    /// <summary>
    /// App-local room-tone choice for nearby endpoint requests.
    /// </summary>
    [Display(Name = "Request Room Tone")]
    public string RequestRoomTone
    {
        get => Settings.RequestRoomTone;
        // Stored as given, with no normalization.
        set => Settings = Settings with { RequestRoomTone = value };
    }

    /// <summary>
    /// Opens a folder picker for the model storage root.
    /// </summary>
    /// <returns>A task that completes after the picker closes.</returns>
    public async Task SelectModelStorageRootDirectoryAsync()
    {
        // The current value is passed as the picker's starting folder. ConfigureAwait(true)
        // resumes on the captured context, so the bound property is set on the thread that started
        // the command.
        var selectedFolder = await pathSelectionService.PickFolderAsync(
            "Choose Model Storage Folder",
            ModelStorageRootDirectory).ConfigureAwait(true);
        // A null or blank result leaves the existing folder and the status message unchanged.
        if (!string.IsNullOrWhiteSpace(selectedFolder))
        {
            // Goes through the trimming setter and changes only the in-memory Settings. Nothing is
            // written to the store until SaveAsync runs.
            ModelStorageRootDirectory = selectedFolder;
            StatusMessage = "Model storage folder selected. Save settings to apply it to model catalog, intake, store, and registry paths.";
        }
    }

    /// <summary>
    /// Opens a folder picker for resumable model downloads.
    /// </summary>
    /// <returns>A task that completes after the picker closes.</returns>
    public async Task SelectModelDownloadDirectoryAsync()
    {
        // Same picker flow as the storage root, seeded with the current download folder.
        var selectedFolder = await pathSelectionService.PickFolderAsync(
            "Choose Model Download Folder",
            ModelDownloadDirectory).ConfigureAwait(true);
        // A null or blank result keeps the previous download folder.
        if (!string.IsNullOrWhiteSpace(selectedFolder))
        {
            ModelDownloadDirectory = selectedFolder;
            StatusMessage = "Model download folder selected. Save settings to apply it to resumable downloads.";
        }
    }

    /// <summary>
    /// Last Windows startup task status.
    /// </summary>
    [Display(Name = "Startup Task Status")]
    public string StartupTaskStatus
    {
        get => startupTaskStatus;
        // Written by LoadAsync and SaveAsync from the startup service's snapshot message.
        private set => SetProperty(ref startupTaskStatus, value);
    }

    /// <summary>
    /// User-visible plugin settings tab summary.
    /// </summary>
    [Display(Name = "Plugin Settings Tab Summary")]
    public string PluginSettingsTabSummary
    {
        get => pluginSettingsTabSummary;
        // Written only by RefreshPluginCatalogAsync after the tab collection has been rebuilt.
        private set => SetProperty(ref pluginSettingsTabSummary, value);
    }

    /// <summary>
    /// User-visible endpoint plugin catalog status.
    /// </summary>
    [Display(Name = "Plugin Catalog Status")]
    public string PluginCatalogStatus
    {
        get => pluginCatalogStatus;
        private set => SetProperty(ref pluginCatalogStatus, value);
    }

    /// <summary>
    /// User-visible MemoryEndpoints.com connection test status.
    /// </summary>
    [Display(Name = "MemoryEndpoints Connection Test Status")]
    public string MemoryEndpointsConnectionTestStatus
    {
        get => memoryEndpointsConnectionTestStatus;
        // Overwritten twice per test: once with the in-progress text, then with the final result.
        private set => SetProperty(ref memoryEndpointsConnectionTestStatus, value);
    }

    /// <summary>
    /// User-visible MemoryEndpoints secure credential status.
    /// </summary>
    [Display(Name = "MemoryEndpoints Credential Status")]
    public string MemoryEndpointsCredentialStatus
    {
        get => memoryEndpointsCredentialStatus;
        // Written from the secret store's status by the refresh, store and delete paths.
        private set => SetProperty(ref memoryEndpointsCredentialStatus, value);
    }

    /// <summary>
    /// Revision used to force plugin-backed tabs to reload after catalog refresh.
    /// </summary>
    [Display(Name = "Plugin Tabs Revision")]
    public int PluginTabsRevision
    {
        get => pluginTabsRevision;
        private set => SetProperty(ref pluginTabsRevision, value);
    }

    /// <summary>
    /// Current plugin search text.
    /// </summary>
    [Display(Name = "Plugin Search Text")]
    public string PluginSearchText
    {
        get => pluginSearchText;
        set
        {
            if (SetProperty(ref pluginSearchText, value))
            {
                // Re-filters the cached catalog only, with no service call, so typing never
                // triggers a catalog refresh.
                RefreshPluginSearchResults();
            }
        }
    }

    /// <summary>
    /// Count and guidance for the current plugin search results.
    /// </summary>
    [Display(Name = "Plugin Search Summary")]
    public string PluginSearchSummary
    {
        get => pluginSearchSummary;
        private set => SetProperty(ref pluginSearchSummary, value);
    }

    /// <summary>
    /// User-visible boundary for the local plugin search surface.
    /// </summary>
    [Display(Name = "Plugin Search Scope Summary")]
    public string PluginSearchScopeSummary =>
        "DorteRio.com and MemoryEndpoints.com are the current selectable endpoint plugins. GaldeVos.com is core; blocked plugins stay in the overview.";

    /// <summary>
    /// Destination evidence for the selected plugin search result.
    /// </summary>
    [Display(Name = "Selected Plugin Settings Destination Summary")]
    public string SelectedPluginSettingsDestinationSummary
    {
        get => selectedPluginSettingsDestinationSummary;
        private set => SetProperty(ref selectedPluginSettingsDestinationSummary, value);
    }

    /// <summary>
    /// Canonical GaldeVos.com plugin developer guide.
    /// </summary>
    [Display(Name = "Plugin Developer Guide Uri")]
    public Uri PluginDeveloperGuideUri => EndpointPluginDeveloperResourcesPolicy.PluginDeveloperGuideUri;

    /// <summary>
    /// Canonical GaldeVos.com plugin manifest template.
    /// </summary>
    [Display(Name = "Plugin Manifest Template Uri")]
    public Uri PluginManifestTemplateUri => EndpointPluginDeveloperResourcesPolicy.PluginManifestTemplateUri;

    /// <summary>
    /// Canonical GaldeVos.com plugin starter kit.
    /// </summary>
    [Display(Name = "Plugin Starter Kit Uri")]
    public Uri PluginStarterKitUri => EndpointPluginDeveloperResourcesPolicy.PluginStarterKitUri;

    /// <summary>
    /// Canonical GaldeVos.com plugin starter kit ZIP download.
    /// </summary>
    [Display(Name = "Plugin Starter Kit Zip Uri")]
    public Uri PluginStarterKitZipUri => EndpointPluginDeveloperResourcesPolicy.PluginStarterKitZipUri;

    /// <summary>
    /// Canonical GaldeVos.com plugin install schema.
    /// </summary>
    [Display(Name = "Plugin Starter Kit Install Schema Uri")]
    public Uri PluginStarterKitInstallSchemaUri => EndpointPluginDeveloperResourcesPolicy.PluginStarterKitInstallSchemaUri;

    /// <summary>
    /// Canonical GaldeVos.com plugin submission schema.
    /// </summary>
    [Display(Name = "Plugin Starter Kit Submission Schema Uri")]
    public Uri PluginStarterKitSubmissionSchemaUri => EndpointPluginDeveloperResourcesPolicy.PluginStarterKitSubmissionSchemaUri;

    /// <summary>
    /// Canonical GaldeVos.com proposed manifest template.
    /// </summary>
    [Display(Name = "Plugin Proposed Manifest Template Uri")]
    public Uri PluginProposedManifestTemplateUri => EndpointPluginDeveloperResourcesPolicy.PluginProposedManifestTemplateUri;

    /// <summary>
    /// Canonical GaldeVos.com proposed submission template.
    /// </summary>
    [Display(Name = "Plugin Proposed Submission Template Uri")]
    public Uri PluginProposedSubmissionTemplateUri => EndpointPluginDeveloperResourcesPolicy.PluginProposedSubmissionTemplateUri;

    /// <summary>
    /// Canonical GaldeVos.com plugin validation checklist.
    /// </summary>
    [Display(Name = "Plugin Validation Checklist Uri")]
    public Uri PluginValidationChecklistUri => EndpointPluginDeveloperResourcesPolicy.PluginValidationChecklistUri;

    /// <summary>
    /// Canonical GaldeVos.com plugin submission template.
    /// </summary>
    [Display(Name = "Plugin Submission Template Uri")]
    public Uri PluginSubmissionTemplateUri => EndpointPluginDeveloperResourcesPolicy.PluginSubmissionTemplateUri;

    /// <summary>
    /// Canonical GaldeVos.com plugin submission process.
    /// </summary>
    [Display(Name = "Plugin Submission Process Uri")]
    public Uri PluginSubmissionProcessUri => EndpointPluginDeveloperResourcesPolicy.PluginSubmissionProcessUri;

    /// <summary>
    /// Recommended local plugin install manifest path.
    /// </summary>
    [Display(Name = "Plugin Local Install Path")]
    public string PluginLocalInstallPath =>
        "%LOCALAPPDATA%\\GaldeVo\\Connect\\Plugins\\dorterio.com.plugin.json";

    /// <summary>
    /// User-facing plugin developer resource boundary.
    /// </summary>
    [Display(Name = "Plugin Developer Resources Summary")]
    public string PluginDeveloperResourcesSummary =>
        "Build plugins from the GaldeVos.com guide, starter kit ZIP, README, templates, bundled schema copies, validation checklist, review packet assembly, and submission process; validate the proposed manifest and submission before installing the manifest locally for Connect intake review.";

    /// <summary>
    /// User-facing review packet file naming and assembly guidance for plugin developers.
    /// </summary>
    [Display(Name = "Plugin Review Packet Assembly Summary")]
    public string PluginReviewPacketAssemblySummary =>
        "Review packet: create {pluginId}-review-packet with exactly six redacted files: {pluginId}.plugin.json, {pluginId}-submission.json, {pluginId}-schema-validation.txt, {pluginId}-connect-evidence.md, {pluginId}-privacy-boundary.md, and {pluginId}-threat-model.md.";

    /// <summary>
    /// User-facing help text for the plugin developer guide.
    /// </summary>
    [Display(Name = "Plugin Developer Guide Help Text")]
    public string PluginDeveloperGuideHelpText =>
        "Opens the Developers path on GaldeVos.com; verify the top menu button strip while keeping logo/location/site-name unchanged, bundled schema copies, copy-paste JSON Schema validation commands, the end-to-end authoring workflow, and the six-file review packet assembly.";

    /// <summary>
    /// Currently selected result from plugin search.
    /// </summary>
    [Display(Name = "Selected Plugin Search Result")]
    public EndpointPluginDescriptor? SelectedPluginSearchResult
    {
        get => selectedPluginSearchResult;
        set
        {
            if (SetProperty(ref selectedPluginSearchResult, value))
            {
                // Selecting a tab-ready plugin also moves the Settings search selection to that
                // plugin's own tab entry. Plugins that are not tab-ready are skipped inside
                // SelectSettingsDestinationForPlugin.
                if (value is not null)
                {
                    SelectSettingsDestinationForPlugin(value);
                }

                // Computed after the destination selection. A null value resets the summary to the
                // selection prompt.
                SelectedPluginSettingsDestinationSummary = BuildSelectedPluginSettingsDestinationSummary(value);

                if (value is not null)
                {
                    // Written after SelectSettingsDestinationForPlugin, so it replaces the
                    // destination text that call put into the status line. Clearing the selection
                    // to null leaves the status line as it was.
                    StatusMessage = IsCurrentSettingsTabPlugin(value)
                        ? $"{value.DisplayName} selected from plugin search. Opened its top-level Settings tab; accepted plugin install is the plugin-specific consent boundary."
                        : $"{value.DisplayName} selected from plugin search. It stays in the Plugins overview until its separate install manifest is accepted; plugin selection does not grant runtime authority.";
                }
            }
        }
    }

    /// <summary>
    /// User-visible status message.
    /// </summary>
    [Display(Name = "Status Message")]
    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }


    /// <summary>
    /// Reloads settings and feature flags.
    /// </summary>
    /// <returns>The async operation.</returns>
    public async Task LoadAsync()
    {
        // Settings are loaded first but assigned only after the installed-app candidates are
        // fetched. Assigning Settings rebuilds the approval rows from installedAppCandidates, so
        // the reverse order would build rows from the old list.
        var loadedSettings = await settingsStore.LoadAsync();
        installedAppCandidates = await installedAppInventoryService.ListApprovalCandidatesAsync();
        Settings = loadedSettings;
        // Runs after the assignment so its with-expression starts from the loaded settings. Run
        // earlier, its credential flag would be overwritten by the stored one.
        await RefreshMemoryEndpointsCredentialStatusAsync();
        // Cleared and refilled rather than replaced, because the collection property is get-only
        // and bound by reference.
        FeatureFlags.Clear();
        foreach (var flag in await featureFlagService.ListAsync())
        {
            FeatureFlags.Add(flag);
        }

        // Rebuilds plugin tabs, the search index, the ownership map and plugin search before the
        // startup snapshot is merged in.
        await RefreshPluginCatalogAsync();

        // The snapshot's message goes both to StartupTaskStatus and into Settings.
        var startupSnapshot = await startupTaskService.GetSnapshotAsync();
        StartupTaskStatus = startupSnapshot.StatusMessage;
        // The startup state comes from the startup service rather than from the store, so the
        // stored values of these two fields are replaced by what the service reports now.
        Settings = Settings with
        {
            StartAtSignInRequested = startupSnapshot.IsRequested,
            StartupTaskStatus = startupSnapshot.StatusMessage
        };
        StatusMessage = "Settings loaded. Changes stay on this computer unless an optional plugin is enabled.";
    }

    private async Task RefreshPluginCatalogAsync()
    {
        var catalogSnapshot = await endpointPluginCatalogService.GetCatalogAsync();
        // Kept for plugin search, which re-filters this list rather than the bound collection.
        pluginCatalogPlugins = catalogSnapshot.Plugins;
        PluginCatalogEntries.Clear();
        foreach (var plugin in pluginCatalogPlugins)
        {
            PluginCatalogEntries.Add(plugin);
        }

        // Only plugins the catalog policy marks as settings-tab plugins become tabs. The rest
        // appear only in PluginCatalogEntries and, if selectable, in plugin search.
        PluginSettingsTabs.Clear();
        foreach (var plugin in pluginCatalogPlugins.Where(IsCurrentSettingsTabPlugin))
        {
            PluginSettingsTabs.Add(plugin);
        }

        // The count is formatted with the invariant culture. For example, two tab-ready plugins
        // give "2 current endpoint plugin settings tab(s) loaded in Settings."
        PluginSettingsTabSummary = PluginSettingsTabs.Count == 0
            ? "No current endpoint plugin settings tabs are available yet."
            : $"{PluginSettingsTabs.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)} current endpoint plugin settings tab(s) loaded in Settings.";
        // These three must follow the tab rebuild. The ownership map and search index add
        // per-plugin entries from PluginSettingsTabs, and plugin search re-filters the new
        // pluginCatalogPlugins.
        RefreshSettingsOwnershipMap();
        RefreshSettingsSearchResults();
        RefreshPluginSearchResults();

        // Uses "entry" only when exactly one plugin was returned. So 0 plugins give "0 catalog
        // entries reviewed" and 1 gives "1 catalog entry reviewed". The tab summary computed above
        // is embedded in the middle of the text.
        PluginCatalogStatus =
            $"Plugin catalog refreshed. {pluginCatalogPlugins.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)} catalog entr{(pluginCatalogPlugins.Count == 1 ? "y" : "ies")} reviewed. {PluginSettingsTabSummary} Available or blocked plugins stay in the overview until a separate install manifest is accepted and tab-ready.";
        // Bumped last, after every collection has been rebuilt, so anything reacting to it sees
        // the finished catalog state.
        PluginTabsRevision++;
    }

    /// <summary>
    /// Tests the saved MemoryEndpoints.com settings.
    /// </summary>
    /// <returns>The async operation.</returns>
    public async Task TestMemoryEndpointsConnectionAsync()
    {
        // Refreshes the credential flag first, so the Settings passed to the test show whether a
        // workspace key is currently stored.
        await RefreshMemoryEndpointsCredentialStatusAsync();

        // Set before the await so the UI shows the in-progress text while the test runs.
        MemoryEndpointsConnectionTestStatus = "Testing MemoryEndpoints connection...";
        StatusMessage = MemoryEndpointsConnectionTestStatus;

        // Passes the in-memory Settings, so unsaved edits to the address, workspace or agent
        // fields are what get tested.
        var result = await memoryEndpointsConnectionTestService.TestConnectionAsync(
            Settings,
            clock.UtcNow());
        // Findings, when present, are appended after the status message, each separated by a
        // single space.
        MemoryEndpointsConnectionTestStatus = result.Findings.Count == 0
            ? result.StatusMessage
            : result.StatusMessage + " " + string.Join(" ", result.Findings);
        StatusMessage = MemoryEndpointsConnectionTestStatus;
    }

    /// <summary>
    /// Stores the MemoryEndpoints.com workspace key in secure local storage.
    /// </summary>
    /// <param name="workspaceKey">Workspace key.</param>
    /// <returns>The async operation.</returns>
    public async Task StoreMemoryEndpointsWorkspaceKeyAsync(string workspaceKey)
    {
        // The key is handed straight to the secret store. Only the store's status message and
        // availability flag are kept, and the audit details record booleans and fixed labels,
        // never the key.
        var result = await memoryEndpointsSecretStore.StoreWorkspaceKeyAsync(workspaceKey);
        MemoryEndpointsCredentialStatus = result.StatusMessage;
        // The flag follows the store's report of whether a secret is available, not whether this
        // particular call succeeded.
        Settings = Settings with { MemoryEndpointsAuthConfiguredExternally = result.SecretAvailable };
        StatusMessage = MemoryEndpointsCredentialStatus;
        // The audit is appended after the UI already reflects the result, so the status line is
        // updated before the audit write begins.
        await AppendMemoryEndpointsCredentialAuditAsync("store", result);
    }

    /// <summary>
    /// Removes the MemoryEndpoints.com workspace key from secure local storage.
    /// </summary>
    /// <returns>The async operation.</returns>
    public async Task DeleteMemoryEndpointsWorkspaceKeyAsync()
    {
        // Same flow as storing, with "delete" as the operation. The audit helper maps a successful
        // delete to a Revoked decision.
        var result = await memoryEndpointsSecretStore.DeleteWorkspaceKeyAsync();
        MemoryEndpointsCredentialStatus = result.StatusMessage;
        Settings = Settings with { MemoryEndpointsAuthConfiguredExternally = result.SecretAvailable };
        StatusMessage = MemoryEndpointsCredentialStatus;
        await AppendMemoryEndpointsCredentialAuditAsync("delete", result);
    }

    private async Task RefreshMemoryEndpointsCredentialStatusAsync()
    {
        // Only reads availability. The flag is set through a with-expression, so it passes through
        // the Settings setter and all its notifications.
        var status = await memoryEndpointsSecretStore.GetStatusAsync();
        MemoryEndpointsCredentialStatus = status.StatusMessage;
        Settings = Settings with { MemoryEndpointsAuthConfiguredExternally = status.IsAvailable };
    }

    /// <summary>
    /// Refreshes the centralized Settings search results.
    /// </summary>
    private void RefreshSettingsSearchResults()
    {
        // Leading and trailing spaces are ignored, so "  theme " searches for "theme".
        var query = SettingsSearchText.Trim();
        SettingsSearchResults.Clear();
        // A blank query empties the results and clears any selection through the backing field, so
        // the status line is not changed while the user clears the box.
        if (string.IsNullOrWhiteSpace(query))
        {
            if (selectedSettingsSearchResult is not null)
            {
                selectedSettingsSearchResult = null;
                OnPropertyChanged(nameof(SelectedSettingsSearchResult));
                ApplySelectedSettingsDestinationSummary(null, updateStatusMessage: false);
            }

            SettingsSearchSummary = "Type a setting name to search all advanced settings.";
            return;
        }

        // The index is rebuilt on every call so plugin entries follow the current
        // PluginSettingsTabs. Matching is a case-insensitive substring test; results sort by
        // SortOrder, then tab name, then name. With no plugin tabs loaded, "folder" matches only
        // the two Downloads entries, 40 and 50, through their names and keywords, and the summary
        // reads "2 centralized Settings results...".
        var results = BuildSettingsSearchIndex()
            .Where(result => MatchesSettingsSearch(result, query))
            .OrderBy(result => result.SortOrder)
            .ThenBy(result => result.TabName, StringComparer.OrdinalIgnoreCase)
            .ThenBy(result => result.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        foreach (var result in results)
        {
            SettingsSearchResults.Add(result);
        }

        // The previous selection is kept when an entry with the same automation target, compared
        // without case, is still among the results. Otherwise the first result is selected, or
        // none when nothing matched.
        var selectedTarget = selectedSettingsSearchResult?.AutomationTarget;
        var selected = results.FirstOrDefault(result =>
                string.Equals(result.AutomationTarget, selectedTarget, StringComparison.OrdinalIgnoreCase))
            ?? results.FirstOrDefault();
        // Compared by reference. The index builds new result objects on each call, so a surviving
        // selection is replaced by its fresh copy and notified, while the status line is left
        // alone.
        if (!ReferenceEquals(selectedSettingsSearchResult, selected))
        {
            selectedSettingsSearchResult = selected;
            OnPropertyChanged(nameof(SelectedSettingsSearchResult));
            ApplySelectedSettingsDestinationSummary(selected, updateStatusMessage: false);
        }

        // Zero, one and several results each get their own text. The count in the last case is
        // formatted with the invariant culture.
        SettingsSearchSummary = results.Count switch
        {
            0 => "No centralized Settings result matches this search.",
            1 => "1 centralized Settings result. Use the named tab and control below.",
            _ => results.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) + " centralized Settings results. Use the tab and control names below."
        };
    }

    private void RefreshSettingsOwnershipMap()
    {
        // Built before the collection is cleared, so the count used in the summary is the new
        // map's size.
        var ownershipItems = BuildSettingsOwnershipMap();
        SettingsOwnershipItems.Clear();
        foreach (var item in ownershipItems)
        {
            SettingsOwnershipItems.Add(item);
        }

        // With both known plugins tab-ready, the map holds 10 built-in rows plus 2 per plugin. The
        // summary then starts "14 centralized Settings ownership row(s); 2 current endpoint plugin
        // settings tab(s) loaded."
        SettingsOwnershipSummary =
            ownershipItems.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)
            + " centralized Settings ownership row(s); "
            + PluginSettingsTabs.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)
            + " current endpoint plugin settings tab(s) loaded. DorteRio.com and MemoryEndpoints.com are the current selectable non-core plugins.";
    }

    private void SelectSettingsDestinationForPlugin(EndpointPluginDescriptor plugin)
    {
        // Plugins that are not tab-ready have no tab entry in the index, so nothing is looked up
        // for them.
        if (!IsCurrentSettingsTabPlugin(plugin))
        {
            return;
        }

        // Same target string as the generic per-plugin entry in BuildSettingsSearchIndex, so the
        // lookup finds that entry at sort order 1000.
        var pluginTabAutomationTarget = "GaldeVo.Settings.PluginTab." + plugin.PluginId;
        var destination = BuildSettingsSearchIndex()
            .FirstOrDefault(result =>
                string.Equals(result.AutomationTarget, pluginTabAutomationTarget, StringComparison.OrdinalIgnoreCase));
        // Assigned through the public setter, so the destination summary and status line update as
        // for a user selection. The entry does not need to be among the currently filtered search
        // results.
        if (destination is not null)
        {
            SelectedSettingsSearchResult = destination;
        }
    }

    private IReadOnlyList<SettingsSearchResult> BuildSettingsSearchIndex()
    {
        // Sixteen fixed entries. The sort numbers leave gaps so plugin-specific entries can sit
        // between them, such as the remotePlugin rows at 80 to 93, which fall between Plugins at
        // 70 and Account email at 100.
        var results = new List<SettingsSearchResult>
        {
            SearchResult(10, "General", "Logging level", "Adjust app logging verbosity.", "GaldeVo.Settings.General.LoggingLevel", "logs diagnostics verbosity"),
            SearchResult(20, "General", "Audit retention days", "Choose how long local audit records stay on this PC.", "GaldeVo.Settings.General.AuditRetentionDays", "audit history retention"),
            SearchResult(30, "Appearance", "Theme", "Switch GaldeVo Connect between system, light, and dark themes.", "GaldeVo.Settings.Appearance.ThemePreference", "dark mode light appearance"),
            SearchResult(40, "Downloads", "Model storage folder", "Set where verified local model files are stored.", "GaldeVo.Settings.Downloads.ModelStorageRoot", "models storage folder path"),
            SearchResult(50, "Downloads", "Download folder", "Set where model downloads are staged before intake.", "GaldeVo.Settings.Downloads.ModelDownloadDirectory", "models download folder path"),
            SearchResult(55, "Settings ownership", "Settings ownership map", "Review which tab owns each setting area so settings are not scattered.", "GaldeVo.Settings.OwnershipMap", "ownership central settings tabs scattered"),
            SearchResult(60, "Plugins", "Plugin search", "Find the current selectable endpoint plugin options and keep blocked plugins in the overview.", "GaldeVo.Settings.PluginSearch", "dorterio memoryendpoints plugin search selectable"),
            SearchResult(70, "Plugins", "Developer resources", "Open the plugin guide, starter kit, templates, bundled schema copies, validation checklist, submission packet, and review process.", "GaldeVo.Settings.PluginDeveloperResources", "plugin guide starter kit template schema checklist submission developer"),
            SearchResult(100, "Account email", "Mailgun account email setup", "Configure account email evidence without storing the API key in Connect settings.", "GaldeVo.Settings.AccountEmail.Tab", "email mailgun account setup"),
            SearchResult(110, "Local control", "AI desktop control", "Enable or disable local AI desktop-control capability.", "GaldeVo.Settings.AiDesktopControl.Toggle", "desktop control local ai"),
            SearchResult(120, "Local control", "Command execution capability", "Enable or disable command execution capability while command dispatch remains gated.", "GaldeVo.Settings.CommandExecutionCapability.Toggle", "command execution shell capability"),
            SearchResult(130, "Local control", "Trusted-machine auto approval", "Review auto-approval posture, risk warnings, and emergency stop.", "GaldeVo.Settings.TrustedAutoApproval.StatusHeadline", "trusted machine auto approval emergency stop"),
            SearchResult(140, "Runtime", "Runtime offload preference", "Choose automatic, GPU preferred, CPU only, or GPU required local runtime behavior.", "GaldeVo.Settings.Runtime.OffloadPreference", "gpu cpu runtime offload"),
            SearchResult(150, "Startup", "Start with Windows", "Choose whether GaldeVo Connect starts at sign-in.", "GaldeVo.Settings.Startup.Tab", "startup sign in windows"),
            SearchResult(160, "Command gate", "Scoped command gate", "Review owner approval, load session, wiki root, and command gate receipt.", "GaldeVo.Settings.CommandGate.Tab", "command gate receipt owner approval wiki"),
            SearchResult(170, "Feature flags", "Feature flags", "Review non-sensitive local feature flag states.", "GaldeVo.Settings.FeatureFlags.Tab", "features flags preview")
        };

        // Plugin-specific rows appear only when a plugin with this id is among PluginSettingsTabs.
        // The id test ignores case, but the automation targets below are written with lower-case
        // ids.
        var remotePlugin = PluginSettingsTabs.FirstOrDefault(plugin =>
            string.Equals(plugin.PluginId, "dorterio.com", StringComparison.OrdinalIgnoreCase));
        if (remotePlugin is not null)
        {
            results.Add(SearchResult(80, remotePlugin.DisplayName, "DorteRio messages", "Plugin-owned receiving control lives in the DorteRio.com Settings tab.", "GaldeVo.Settings.PluginTab.dorterio.com.ReceiveMessages", "remote messages receiving dorterio plugin tab"));
            results.Add(SearchResult(90, remotePlugin.DisplayName, "Reachable endpoint", "Plugin-owned reachable endpoint control lives in the DorteRio.com Settings tab.", "GaldeVo.Settings.PluginTab.dorterio.com.AdvertiseEndpoint", "advertise endpoint host port scheme plugin tab"));
            results.Add(SearchResult(91, remotePlugin.DisplayName, "Advertised host", "Set the DorteRio.com plugin advertised host in its own Settings tab.", "GaldeVo.Settings.PluginTab.dorterio.com.AdvertisedHost", "remote host domain ip plugin tab"));
            results.Add(SearchResult(92, remotePlugin.DisplayName, "Advertised port", "Set the DorteRio.com plugin advertised port in its own Settings tab.", "GaldeVo.Settings.PluginTab.dorterio.com.AdvertisedPort", "remote port plugin tab"));
            results.Add(SearchResult(93, remotePlugin.DisplayName, "Advertised scheme", "Set the DorteRio.com plugin advertised scheme in its own Settings tab.", "GaldeVo.Settings.PluginTab.dorterio.com.AdvertisedScheme", "remote scheme https plugin tab"));
        }

        // The last of these rows shares sort order 100 with the built-in account email entry, so
        // the tab-name comparison decides their relative order.
        var memoryPlugin = PluginSettingsTabs.FirstOrDefault(plugin =>
            string.Equals(plugin.PluginId, "memoryendpoints.com", StringComparison.OrdinalIgnoreCase));
        if (memoryPlugin is not null)
        {
            results.Add(SearchResult(94, memoryPlugin.DisplayName, "Shared memory", "Plugin-owned shared memory enablement lives in the MemoryEndpoints.com Settings tab.", "GaldeVo.Settings.PluginTab.memoryendpoints.com.EnableMemory", "memory shared agent memoryendpoints plugin tab"));
            results.Add(SearchResult(95, memoryPlugin.DisplayName, "Public-safe save", "Plugin-owned public-safe memory save control lives in the MemoryEndpoints.com Settings tab.", "GaldeVo.Settings.PluginTab.memoryendpoints.com.PublicSafeSave", "memory save public safe memoryendpoints plugin tab"));
            results.Add(SearchResult(96, memoryPlugin.DisplayName, "Hosted memory search", "Plugin-owned hosted memory search control lives in the MemoryEndpoints.com Settings tab.", "GaldeVo.Settings.PluginTab.memoryendpoints.com.HostedSearch", "memory search hosted memoryendpoints plugin tab"));
            results.Add(SearchResult(97, memoryPlugin.DisplayName, "Workspace", "Set the MemoryEndpoints.com workspace identifier in its own Settings tab.", "GaldeVo.Settings.PluginTab.memoryendpoints.com.WorkspaceId", "workspace memoryendpoints plugin tab"));
            results.Add(SearchResult(98, memoryPlugin.DisplayName, "Agent ID", "Set the GaldeVo agent identifier for MemoryEndpoints.com in its own Settings tab.", "GaldeVo.Settings.PluginTab.memoryendpoints.com.AgentId", "agent galdevo memoryendpoints plugin tab"));
            results.Add(SearchResult(99, memoryPlugin.DisplayName, "Workspace key", "Store the MemoryEndpoints.com workspace key in current-user Windows Credential Manager.", "GaldeVo.Settings.PluginTab.memoryendpoints.com.WorkspaceKeyInput", "workspace key credential secure windows memoryendpoints plugin tab"));
            results.Add(SearchResult(100, memoryPlugin.DisplayName, "Credential status", "Review whether the current Windows user has a secure MemoryEndpoints workspace key.", "GaldeVo.Settings.PluginTab.memoryendpoints.com.CredentialStatus", "credential status secure windows memoryendpoints plugin tab"));
            results.Add(SearchResult(101, memoryPlugin.DisplayName, "Remove workspace key", "Remove the current user's MemoryEndpoints workspace key from Windows Credential Manager.", "GaldeVo.Settings.PluginTab.memoryendpoints.com.RemoveWorkspaceKey", "remove workspace key credential memoryendpoints plugin tab"));
            results.Add(SearchResult(102, memoryPlugin.DisplayName, "Connection test", "Run a public-safe MemoryEndpoints.com submit and search check from its own Settings tab.", "GaldeVo.Settings.PluginTab.memoryendpoints.com.TestConnection", "connection test memoryendpoints plugin tab hosted memory"));
        }

        // Every tab-ready plugin, including the two above, also gets one generic entry at 1000,
        // after all built-ins. Its keywords combine plugin id and domain, so either finds it. With
        // both known plugins loaded, the index holds 16 + 5 + 9 + 2 = 32 entries.
        foreach (var plugin in PluginSettingsTabs)
        {
            results.Add(SearchResult(
                1000,
                plugin.DisplayName,
                $"{plugin.DisplayName} plugin settings",
                $"Top-level Settings tab for {plugin.DisplayName}; plugin install still grants no runtime authority.",
                "GaldeVo.Settings.PluginTab." + plugin.PluginId,
                plugin.PluginId + " " + plugin.Domain + " plugin endpoint settings tab"));
        }

        return results;
    }

    private IReadOnlyList<SettingsOwnershipItem> BuildSettingsOwnershipMap()
    {
        // Ten built-in rows; sort order 50 is unused.
        var items = new List<SettingsOwnershipItem>
        {
            OwnershipItem(10, "General", "Built-in Settings", "Application basics", "App version, logging level, and audit retention live in Settings > General.", "GaldeVo.Settings.General.Tab"),
            OwnershipItem(20, "Appearance", "Built-in Settings", "Theme and readability", "Light, dark, and system theme controls live in Settings > Appearance.", "GaldeVo.Settings.Appearance.Tab"),
            OwnershipItem(30, "Downloads", "Built-in Settings", "Model storage and downloads", "Model storage and download folders live in Settings > Downloads.", "GaldeVo.Settings.Downloads.Tab"),
            OwnershipItem(40, "Plugins", "Built-in Settings", "Plugin catalog and developer resources", "Plugin search, catalog overview, GaldeVos.com guide links, templates, bundled schema copies, checklist, and submission process live in Settings > Plugins.", "GaldeVo.Settings.Plugins.Tab"),
            OwnershipItem(60, "Account email", "Built-in Settings", "Mailgun account email setup", "Non-secret account email settings and browser setup handoff live in Settings > Account email.", "GaldeVo.Settings.AccountEmail.Tab"),
            OwnershipItem(70, "Local control", "Built-in Settings", "AI desktop control and trusted auto approval", "AI desktop control, command capability, trusted-machine auto approval, and emergency stop live in Settings > Local control.", "GaldeVo.Settings.LocalControl.Tab"),
            OwnershipItem(80, "Runtime", "Built-in Settings", "Local runtime preference", "Runtime offload, backend, and device preferences live in Settings > Runtime.", "GaldeVo.Settings.Runtime.Tab"),
            OwnershipItem(90, "Startup", "Built-in Settings", "Sign-in startup", "Start-with-Windows and quiet review preferences live in Settings > Startup.", "GaldeVo.Settings.Startup.Tab"),
            OwnershipItem(100, "Command gate", "Built-in Settings", "Scoped command gate", "Owner-scoped command gate evidence lives in Settings > Command gate.", "GaldeVo.Settings.CommandGate.Tab"),
            OwnershipItem(110, "Feature flags", "Built-in Settings", "Feature flags", "Non-sensitive feature flag review lives in Settings > Feature flags.", "GaldeVo.Settings.FeatureFlags.Tab")
        };

        // Each tab-ready plugin adds a generic row at 1000. For the two known ids it also adds a
        // controls row at 1001; other plugins get only the generic row.
        foreach (var plugin in PluginSettingsTabs)
        {
            items.Add(OwnershipItem(1000, plugin.DisplayName, "Endpoint plugin", plugin.DisplayName + " plugin settings", "Supported plugin settings live in their own top-level Settings tab; plugin install still grants no runtime authority.", "GaldeVo.Settings.PluginTab." + plugin.PluginId));
            if (string.Equals(plugin.PluginId, "dorterio.com", StringComparison.OrdinalIgnoreCase))
            {
                items.Add(OwnershipItem(1001, plugin.DisplayName, "Endpoint plugin", "DorteRio receiving and endpoint advertisement", "DorteRio message receiving, reachable endpoint advertisement, advertised host, port, and scheme live in the DorteRio.com plugin Settings tab.", "GaldeVo.Settings.PluginTab.dorterio.com.Controls"));
            }
            else if (string.Equals(plugin.PluginId, "memoryendpoints.com", StringComparison.OrdinalIgnoreCase))
            {
                items.Add(OwnershipItem(1001, plugin.DisplayName, "Endpoint plugin", "MemoryEndpoints shared-agent memory", "Memory enablement, public-safe save, hosted search, workspace ID, agent ID, current-user Windows Credential Manager storage, and connection testing live in the MemoryEndpoints.com plugin Settings tab.", "GaldeVo.Settings.PluginTab.memoryendpoints.com.Controls"));
            }
        }

        // Sorted by SortOrder and then by tab name, so rows from several plugins interleave by
        // order first: plugin A's 1000 row, plugin B's 1000 row, then A's 1001 row and B's 1001
        // row.
        return items
            .OrderBy(item => item.SortOrder)
            .ThenBy(item => item.TabName, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// Small builder that keeps the long literal lists readable. It copies its arguments without
    /// any validation.
    /// </summary>
    private static SettingsOwnershipItem OwnershipItem(
        int sortOrder,
        string tabName,
        string owner,
        string settingArea,
        string summary,
        string automationTarget)
    {
        return new SettingsOwnershipItem
        {
            SortOrder = sortOrder,
            TabName = tabName,
            Owner = owner,
            SettingArea = settingArea,
            Summary = summary,
            AutomationTarget = automationTarget
        };
    }

    /// <summary>
    /// Builder for index entries. The keywords string only widens matching and is never shown on
    /// its own.
    /// </summary>
    private static SettingsSearchResult SearchResult(
        int sortOrder,
        string tabName,
        string name,
        string description,
        string automationTarget,
        string keywords)
    {
        return new SettingsSearchResult
        {
            SortOrder = sortOrder,
            TabName = tabName,
            Name = name,
            Description = description,
            AutomationTarget = automationTarget,
            Keywords = keywords
        };
    }

    private static bool MatchesSettingsSearch(SettingsSearchResult result, string query)
    {
        // Short-circuits at the first field that contains the query.
        return ContainsSearchText(result.TabName, query)
            || ContainsSearchText(result.Name, query)
            || ContainsSearchText(result.Description, query)
            || ContainsSearchText(result.AutomationTarget, query)
            || ContainsSearchText(result.Keywords, query);
    }

    /// <summary>
    /// Refreshes plugin search results.
    /// </summary>
    private void RefreshPluginSearchResults()
    {
        var query = PluginSearchText.Trim();
        // Only catalog entries the policy marks as selectable are searchable. A blank query keeps
        // all of them, and results sort by display name ignoring case.
        var results = pluginCatalogPlugins
            .Where(IsCurrentSelectableEndpointPlugin)
            .Where(plugin => string.IsNullOrWhiteSpace(query) || MatchesPluginSearch(plugin, query))
            .OrderBy(plugin => plugin.DisplayName, StringComparer.OrdinalIgnoreCase)
            .ToList();

        PluginSearchResults.Clear();
        foreach (var result in results)
        {
            PluginSearchResults.Add(result);
        }

        // The selection is kept by plugin id, otherwise the first result is taken. The backing
        // field is written directly, so a refresh does not trigger
        // SelectSettingsDestinationForPlugin or the status message in the public setter.
        var selectedPluginId = selectedPluginSearchResult?.PluginId;
        var selected = results.FirstOrDefault(plugin =>
                string.Equals(plugin.PluginId, selectedPluginId, StringComparison.OrdinalIgnoreCase))
            ?? results.FirstOrDefault();
        if (!ReferenceEquals(selectedPluginSearchResult, selected))
        {
            selectedPluginSearchResult = selected;
            OnPropertyChanged(nameof(SelectedPluginSearchResult));
            SelectedPluginSettingsDestinationSummary = BuildSelectedPluginSettingsDestinationSummary(selected);
        }

        // The single-result text names the plugin, such as "1 current endpoint plugin option: "
        // followed by its display name and a period.
        PluginSearchSummary = results.Count switch
        {
            0 => "No current endpoint plugin matches this search.",
            1 => "1 current endpoint plugin option: " + results[0].DisplayName + ".",
            _ => results.Count.ToString() + " current endpoint plugin options."
        };
    }

    /// <summary>
    /// Method-group wrapper so LINQ Where can take the policy check directly.
    /// </summary>
    private static bool IsCurrentSelectableEndpointPlugin(EndpointPluginDescriptor plugin)
    {
        return EndpointPluginCatalogPolicy.IsCurrentSelectablePlugin(plugin);
    }

    /// <summary>
    /// Same kind of wrapper. Both tab building and destination lookup rely on this one check, so
    /// they agree on which plugins have tabs.
    /// </summary>
    private static bool IsCurrentSettingsTabPlugin(EndpointPluginDescriptor plugin)
    {
        return EndpointPluginCatalogPolicy.IsCurrentSettingsTabPlugin(plugin);
    }

    private void ApplySelectedSettingsDestinationSummary(SettingsSearchResult? result, bool updateStatusMessage)
    {
        // The summary always updates. The status line copies it only when asked and a result is
        // present, so clearing a selection never blanks the status line.
        SelectedSettingsDestinationSummary = result is null
            ? "Select a Settings search result to open its tab and show the exact automation target."
            : "Opened Settings > " + result.TabName + " for " + result.Name + ". The page brings the exact target into view and focuses it when possible. Automation target: " + result.AutomationTarget + ".";

        if (updateStatusMessage && result is not null)
        {
            StatusMessage = SelectedSettingsDestinationSummary;
        }
    }

    private static string BuildSelectedPluginSettingsDestinationSummary(EndpointPluginDescriptor? plugin)
    {
        // Three cases: no plugin gives the prompt, a plugin that is not tab-ready says it stays in
        // the overview, and a tab-ready plugin names its Settings tab.
        if (plugin is null)
        {
            return "Select an endpoint plugin from plugin search to open its top-level Settings tab.";
        }

        if (!IsCurrentSettingsTabPlugin(plugin))
        {
            return plugin.DisplayName + " stays in the Plugins overview until its separate install manifest is accepted and tab-ready.";
        }

        return plugin.DisplayName + " opens Settings > " + plugin.DisplayName + ". Accepted plugin install is the plugin-specific consent boundary.";
    }

    private static bool MatchesPluginSearch(EndpointPluginDescriptor plugin, string query)
    {
        // Also searches install state, intake status and every capability string, so a capability
        // name finds plugins whose own name does not contain it.
        return ContainsSearchText(plugin.DisplayName, query)
            || ContainsSearchText(plugin.PluginId, query)
            || ContainsSearchText(plugin.Domain, query)
            || ContainsSearchText(plugin.InstallState, query)
            || ContainsSearchText(plugin.IntakeStatus, query)
            || plugin.Capabilities.Any(capability => ContainsSearchText(capability, query));
    }

    private static bool ContainsSearchText(string value, string query)
    {
        // An ordinal, case-insensitive substring test, so "MEMORY" matches "memory plugin tab".
        return value.Contains(query, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Saves current settings locally.
    /// </summary>
    /// <returns>The async operation.</returns>
    public async Task SaveAsync()
    {
        // The stored copy is read before anything is saved so the audit helpers can compare old
        // and new capability flags. Edits not yet saved are not in it.
        var previousSettings = await settingsStore.LoadAsync();
        // The three policy passes run as a fixed chain: account email normalization, then the
        // local-control policy on its output, then runtime selection on that, each taking the
        // previous pass's settings.
        var accountEmailNormalizedSettings = AccountEmailConfigurationPolicy.NormalizeSettings(Settings);
        var localControlPreferenceEvidence = LocalDesktopControlPreferencePolicyEvidence.Create(accountEmailNormalizedSettings);
        var runtimeSelectionEvidence = AppSettingsRuntimeSelectionEvidence.Create(localControlPreferenceEvidence.Settings);
        // Sends the raw StartWithWindows value. The service's snapshot, not the request, decides
        // the StartAtSignInRequested value and startup status that get stored.
        var startupSnapshot = await startupTaskService.SetRequestedAsync(Settings.StartWithWindows);

        Settings = runtimeSelectionEvidence.Settings with
        {
            StartAtSignInRequested = startupSnapshot.IsRequested,
            StartupTaskStatus = startupSnapshot.StatusMessage
        };
        await settingsStore.SaveAsync(Settings);
        // The evidence is re-pointed at the final persisted settings, so audit details describe
        // what was written, including the startup fields added after the policy pass.
        var persistedLocalControlPreferenceEvidence = localControlPreferenceEvidence with { Settings = Settings };
        // Each audit helper returns without writing when its tracked fields did not change, so an
        // unchanged save writes no capability events. Runtime normalization is logged only when
        // that policy reports that it applied one.
        await AppendCommandExecutionCapabilityPreferenceAuditAsync(previousSettings, Settings, persistedLocalControlPreferenceEvidence);
        await AppendRuntimeSelectionNormalizationAuditAsync(runtimeSelectionEvidence);
        await AppendAiDesktopControlPreferenceAuditAsync(previousSettings, Settings, persistedLocalControlPreferenceEvidence);
        await AppendTrustedAutoApprovalAuditAsync(previousSettings, Settings, persistedLocalControlPreferenceEvidence);
        StartupTaskStatus = startupSnapshot.StatusMessage;
        // A rejection by either policy still saves; the status text then says defaults were
        // applied instead of confirming a plain save.
        StatusMessage = runtimeSelectionEvidence.IsAccepted && localControlPreferenceEvidence.IsAccepted
            ? "Settings saved on this computer."
            : "Settings saved with safe defaults applied.";
    }

    /// <summary>
    /// Opens the Mailgun account email browser setup path without storing API credentials.
    /// </summary>
    /// <returns>The async operation.</returns>
    public async Task OpenAccountEmailMailgunSetupAsync()
    {
        // The timestamp is passed to the launch service. The audit event later uses the
        // GeneratedUtc carried back on the result.
        var generatedUtc = clock.UtcNow();
        var launchResult = await accountEmailBrowserSetupService.LaunchAsync(Settings, generatedUtc);
        // With no findings the service's status label is shown; otherwise the findings are joined
        // by single spaces.
        AccountEmailBrowserSetupLaunchStatus = launchResult.Findings.Count == 0
            ? launchResult.StatusLabel
            : string.Join(" ", launchResult.Findings);
        StatusMessage = launchResult.IsAccepted
            ? "Mailgun setup opened in the browser. Keep API keys in E:\\Source\\Python\\Email.txt and deployment environment only."
            : "Mailgun setup did not open from Connect. " + AccountEmailBrowserSetupLaunchStatus;
        // Written whether or not the launch was accepted; the decision records Approved or Blocked
        // to match.
        await AppendAccountEmailBrowserSetupAuditAsync(launchResult);
    }

    private void ApplyLocalControlPreferences(AppSettings candidateSettings)
    {
        // Same local-control then runtime chain that SaveAsync applies, in the same order, but
        // without the account email pass. The screen therefore shows the policy outcome as soon as
        // a toggle changes.
        var evidence = LocalDesktopControlPreferencePolicyEvidence.Create(candidateSettings);
        Settings = AppSettingsRuntimeSelectionEvidence.Create(evidence.Settings).Settings;
    }

    private void ApplyAccountEmailConfigurationSettings(AppSettings candidateSettings)
    {
        // Every account email edit is normalized here immediately, not only at save time.
        Settings = AccountEmailConfigurationPolicy.NormalizeSettings(candidateSettings);
    }

    private static LocalDesktopControlSurfaceSummary CreateLocalControlSurfaceSummary(AppSettings settings)
    {
        // Runs the local-control evidence on the given settings and builds the summary from it. It
        // is static so the field initializers can call it before construction finishes.
        return LocalDesktopControlSurfaceSummary.Create(LocalDesktopControlPreferencePolicyEvidence.Create(settings));
    }

    private static LocalTrustedAutoApprovalPolicy CreateTrustedAutoApprovalPolicy(AppSettings settings)
    {
        // Each trusted-auto-approval label property calls this separately, so one screen refresh
        // creates the policy several times.
        return LocalTrustedAutoApprovalPolicy.Create(settings);
    }

    private void RefreshTrustedAutoApprovalOptions(AppSettings currentSettings)
    {
        var policy = CreateTrustedAutoApprovalPolicy(currentSettings);

        TrustedAutoApprovalCategories.Clear();
        foreach (var row in policy.CategoryRows)
        {
            // Each row gets a callback rather than a reference to Settings. The callback writes a
            // new Settings value, which re-enters the setter and rebuilds these collections.
            TrustedAutoApprovalCategories.Add(new TrustedAutoApprovalCategoryOptionViewModel(
                row,
                SetTrustedAutoApprovalCategoryApproval));
        }

        TrustedAutoApprovalApps.Clear();
        foreach (var row in policy.AppRows)
        {
            TrustedAutoApprovalApps.Add(new TrustedAutoApprovalAppOptionViewModel(
                row,
                SetTrustedAutoApprovalAppApproval));
        }

        TrustedAutoApprovalInstalledApps.Clear();
        // Installed-app rows reuse the app-approval callback. An installed app and a built-in app
        // row with the same id therefore toggle the same entry in the approved app ids.
        foreach (var row in policy.CreateInstalledAppRows(installedAppCandidates))
        {
            TrustedAutoApprovalInstalledApps.Add(new TrustedAutoApprovalInstalledAppOptionViewModel(
                row,
                SetTrustedAutoApprovalAppApproval));
        }

        // The Settings setter raises this notification before calling this method. It is raised
        // again here once the installed-app rows, whose count it shows, have been rebuilt.
        OnPropertyChanged(nameof(TrustedAutoApprovalInstalledAppSummary));
    }

    private void SetTrustedAutoApprovalCategoryApproval(string categoryId, bool approved)
    {
        // Rebuilds Settings with the changed category list, which triggers the full setter refresh
        // including new approval rows.
        Settings = Settings with
        {
            TrustedAutoApprovalApprovedCategoryIds = ToggleId(Settings.TrustedAutoApprovalApprovedCategoryIds, categoryId, approved)
        };
    }

    private void SetTrustedAutoApprovalAppApproval(string appId, bool approved)
    {
        Settings = Settings with
        {
            TrustedAutoApprovalApprovedAppIds = ToggleId(Settings.TrustedAutoApprovalApprovedAppIds, appId, approved)
        };
    }

    private static IReadOnlyList<string> ToggleId(IEnumerable<string> sourceIds, string id, bool include)
    {
        // Deduplicated with ordinal comparison and returned in ordinal order. Starting from
        // ["mail", "browser"], including "chat" gives ["browser", "chat", "mail"], and including
        // "mail" again gives ["browser", "mail"] with no duplicate.
        var ids = sourceIds.ToHashSet(StringComparer.Ordinal);
        if (include)
        {
            ids.Add(id);
        }
        else
        {
            // Removing an id that is absent changes nothing.
            ids.Remove(id);
        }

        // With a fixed order, an off-then-on toggle of a list already stored in this order yields
        // the same sequence. The ordinal SequenceEqual check in
        // AppendTrustedAutoApprovalAuditAsync then treats it as no change.
        return ids.OrderBy(value => value, StringComparer.Ordinal).ToArray();
    }

    /// <summary>
    /// Enables the local command execution gate metadata after explicit owner confirmation.
    /// </summary>
    /// <returns>The async operation.</returns>
    public async Task EnableCommandExecutionGateAsync()
    {
        // Nothing is saved or audited when the owner has not ticked the confirmation.
        if (!CommandExecutionGateApprovalChecked)
        {
            StatusMessage = "Command execution gate change blocked: explicit owner approval is required.";
            return;
        }

        if (string.IsNullOrWhiteSpace(CommandExecutionGateLoadSessionId)
            || string.IsNullOrWhiteSpace(CommandExecutionGateWikiRootId))
        {
            // Both ids are needed before any gate fields change.
            StatusMessage = "Command execution gate change blocked: load session ID and wiki root ID are Required For Command Execution Scope.";
            // The checkbox is cleared so a retry after filling in the ids needs a fresh
            // confirmation.
            CommandExecutionGateApprovalChecked = false;
            return;
        }

        var generatedUtc = clock.UtcNow();
        // Written with with-expressions rather than through ApplyLocalControlPreferences, so these
        // literal values are what gets stored. Enabling the gate also turns on the command
        // execution capability.
        var gateSettings = Settings with
        {
            CommandExecutionStatus = "Enabled For Scoped Local Session",
            CommandExecutionCapabilityEnabled = true,
            CommandExecutionCapabilityStatus = "Enabled For Owner-Scoped Local Sessions",
            CommandExecutionCapabilityBoundary = "Command execution capability is enabled by default for owner-scoped local .solvelia load sessions and selected wiki memory roots; dispatch remains unavailable to public-site control, cloud relay, provider APIs, network dispatch, credential collection, protected-anchor mutation, and package-granted authority.",
            CommandExecutionGateEnabled = true,
            CommandExecutionGateStatus = "Enabled For Scoped Local Session",
            CommandExecutionGateBoundary = "Command execution dispatch requires the enabled local capability, explicit owner approval, a named .solvelia load session, a selected wiki memory root, and app-local audit evidence.",
            CommandExecutionGateUpdatedUtc = generatedUtc
        };
        // The receipt is computed in a second step from a value that already carries every other
        // gate field and the new timestamp, so the hash input is complete before the receipt is
        // stored.
        gateSettings = gateSettings with
        {
            CommandExecutionGateReceiptSha256 = CommandExecutionGateBindingEvidence.CreateReceiptSha256(gateSettings)
        };

        Settings = gateSettings;
        // Saved at once, independently of SaveCommand, so any other unsaved edits in Settings are
        // persisted along with the gate.
        await settingsStore.SaveAsync(Settings);
        // Called after Settings is assigned, because the audit helper reads the load session id,
        // wiki root id and receipt from the current properties.
        await AppendCommandExecutionGateAuditAsync(generatedUtc, enabled: true);
        // Reset after a successful enable too, so the next gate change requires ticking again.
        CommandExecutionGateApprovalChecked = false;
        StatusMessage = "Command execution gate evidence saved for the scoped local session. Dispatch remains limited to the enabled local capability, explicit owner scope, selected wiki memory root, and app-local audit evidence.";
    }

    /// <summary>
    /// Disables the command execution gate metadata and clears session/root IDs.
    /// </summary>
    /// <returns>The async operation.</returns>
    public async Task DisableCommandExecutionGateAsync()
    {
        var generatedUtc = clock.UtcNow();
        // The status texts depend on whether the capability stays on. With it on, the gate reads
        // "Scope Required"; with it off, both statuses read "Disabled By Local Settings". The ids
        // are cleared and a new receipt is computed over the cleared values.
        var gateSettings = Settings with
        {
            CommandExecutionStatus = Settings.CommandExecutionCapabilityEnabled
                ? "Enabled For Owner-Scoped Local Sessions"
                : "Disabled By Local Settings",
            CommandExecutionGateEnabled = false,
            CommandExecutionGateStatus = Settings.CommandExecutionCapabilityEnabled
                ? "Scope Required"
                : "Disabled By Local Settings",
            CommandExecutionGateLoadSessionId = string.Empty,
            CommandExecutionGateWikiRootId = string.Empty,
            CommandExecutionGateBoundary = "Command execution dispatch requires the enabled local capability, explicit owner approval, a named .solvelia load session, a selected wiki memory root, and app-local audit evidence.",
            CommandExecutionGateUpdatedUtc = generatedUtc
        };
        gateSettings = gateSettings with
        {
            CommandExecutionGateReceiptSha256 = CommandExecutionGateBindingEvidence.CreateReceiptSha256(gateSettings)
        };

        Settings = gateSettings;
        // Like enabling, this persists every pending edit in Settings, not only the gate fields.
        await settingsStore.SaveAsync(Settings);
        // The audit reads the now-empty ids, so the event records them as cleared.
        await AppendCommandExecutionGateAuditAsync(generatedUtc, enabled: false);
        CommandExecutionGateApprovalChecked = false;
        StatusMessage = Settings.CommandExecutionCapabilityEnabled
            ? "Command execution gate cleared. Command execution capability remains enabled for a future owner-scoped local session."
            : "Command execution gate cleared. Command execution capability is disabled in this desktop app.";
    }

    /// <summary>
    /// Disables local AI desktop control and command execution capability preferences.
    /// </summary>
    /// <returns>The async operation.</returns>
    public async Task DisableLocalDesktopControlAsync()
    {
        // Read before saving so the audits below compare against what was stored, not against
        // unsaved edits.
        var previousSettings = await settingsStore.LoadAsync();
        var generatedUtc = clock.UtcNow();
        // Every control capability is turned off and gate state cleared. The receipt becomes empty
        // here, instead of being recomputed as in DisableCommandExecutionGateAsync.
        var controlSettings = Settings with
        {
            AiDesktopControlEnabled = false,
            CommandExecutionCapabilityEnabled = false,
            TrustedAutoApprovalEnabled = false,
            TrustedAutoApprovalCompleteControlEnabled = false,
            CommandExecutionGateEnabled = false,
            CommandExecutionGateLoadSessionId = string.Empty,
            CommandExecutionGateWikiRootId = string.Empty,
            CommandExecutionGateReceiptSha256 = string.Empty,
            CommandExecutionGateUpdatedUtc = generatedUtc
        };
        var localControlPreferenceEvidence = LocalDesktopControlPreferencePolicyEvidence.Create(controlSettings);
        // The timestamp is set again after the two policy passes, so the stored value is
        // generatedUtc whatever those passes return for it.
        Settings = AppSettingsRuntimeSelectionEvidence.Create(localControlPreferenceEvidence.Settings).Settings with
        {
            CommandExecutionGateUpdatedUtc = generatedUtc
        };

        // Settings are persisted before grants are revoked, so the disabled preferences are
        // already written when revocation starts.
        await settingsStore.SaveAsync(Settings);
        var revokedGrantCount = await permissionService.RevokeAllAsync("GaldeVo Connect emergency stop");
        var persistedLocalControlPreferenceEvidence = localControlPreferenceEvidence with { Settings = Settings };
        // These compare against the copy read at the start, so only flags whose stored value
        // differs from the new one produce events. The gate event below is written every time.
        await AppendCommandExecutionCapabilityPreferenceAuditAsync(previousSettings, Settings, persistedLocalControlPreferenceEvidence);
        await AppendAiDesktopControlPreferenceAuditAsync(previousSettings, Settings, persistedLocalControlPreferenceEvidence);
        await AppendTrustedAutoApprovalAuditAsync(previousSettings, Settings, persistedLocalControlPreferenceEvidence);
        await AppendCommandExecutionGateAuditAsync(generatedUtc, enabled: false);
        CommandExecutionGateApprovalChecked = false;
        // With three grants revoked, for example, the text ends "...and 3 active permission
        // grant(s) were revoked."
        StatusMessage = $"Local AI desktop control and command execution capability disabled. Scoped command gate state is cleared and {revokedGrantCount} active permission grant(s) were revoked.";
    }

    /// <summary>
    /// Clears mock pairing state.
    /// </summary>
    /// <returns>The async operation.</returns>
    public async Task ClearMockPairingStateAsync()
    {
        // No settings change; only the pairing service's state is cleared.
        await pairingService.ClearAsync();
        StatusMessage = "Mock pairing state cleared.";
    }

    /// <summary>
    /// Revokes all current grants.
    /// </summary>
    /// <returns>The async operation.</returns>
    public async Task RevokeAllPermissionsAsync()
    {
        // The count from the permission service is shown as returned. The reason string passed
        // here differs from the one DisableLocalDesktopControlAsync passes.
        var revoked = await permissionService.RevokeAllAsync("GaldeVo Connect Settings");
        StatusMessage = $"Revoked {revoked} active permission grant(s).";
    }

    private Task AppendAccountEmailBrowserSetupAuditAsync(
        AccountEmailBrowserSetupLaunchResult result)
    {
        // Booleans are lower-cased because bool.ToString gives "True" or "False". A launch that
        // was attempted but refused records browserLaunchAttempted as "true" and
        // browserLaunchAccepted as "false".
        return auditLog.AppendAsync(AuditEvent.Create(
            AuditEventType.CapabilityChanged,
            "GaldeVo Connect Settings",
            result.GeneratedUtc,
            decision: result.IsAccepted ? ApprovalDecision.Approved : ApprovalDecision.Blocked,
            scopeSummary: result.IsAccepted
                ? "Mailgun account email setup browser handoff opened through Connect."
                : "Mailgun account email setup browser handoff did not open.",
            redactionStatus: "No sensitive data persisted.",
            details: new Dictionary<string, string>
            {
                ["setting"] = "accountEmailMailgunBrowserSetup",
                ["provider"] = result.Request.Provider,
                ["setupUrl"] = result.Request.SetupUrl,
                ["urlAllowed"] = result.Request.Allowed.ToString().ToLowerInvariant(),
                ["requiresOperatorApproval"] = result.Request.RequiresOperatorApproval.ToString().ToLowerInvariant(),
                ["browserLaunchAttempted"] = result.BrowserLaunchAttempted.ToString().ToLowerInvariant(),
                ["browserLaunchAccepted"] = result.BrowserLaunchAccepted.ToString().ToLowerInvariant(),
                ["credentialsPersistedInConnect"] = "false",
                ["credentialHandoffReference"] = "E:\\Source\\Python\\Email.txt"
            }));
    }

    private Task AppendMemoryEndpointsCredentialAuditAsync(
        string operation,
        MemoryEndpointsConnectorSecretMutationResult result)
    {
        // Only the exact ordinal string "delete" counts as removal. On success it maps to Revoked
        // and any other operation to Approved; any failure maps to Blocked whatever the operation.
        var removal = string.Equals(operation, "delete", StringComparison.Ordinal);
        return auditLog.AppendAsync(AuditEvent.Create(
            AuditEventType.CapabilityChanged,
            "GaldeVo Connect Settings",
            clock.UtcNow(),
            decision: result.Succeeded
                ? removal ? ApprovalDecision.Revoked : ApprovalDecision.Approved
                : ApprovalDecision.Blocked,
            scopeSummary: result.Succeeded
                ? removal
                    ? "MemoryEndpoints workspace key removed from secure current-user credential storage."
                    : "MemoryEndpoints workspace key stored in secure current-user credential storage."
                : "MemoryEndpoints secure credential operation did not complete.",
            redactionStatus: "No sensitive data persisted.",
            details: new Dictionary<string, string>
            {
                ["setting"] = "memoryEndpointsWorkspaceCredential",
                ["operation"] = operation,
                ["operationSucceeded"] = result.Succeeded.ToString().ToLowerInvariant(),
                ["secretAvailable"] = result.SecretAvailable.ToString().ToLowerInvariant(),
                ["valuesRedacted"] = result.ValuesRedacted.ToString().ToLowerInvariant(),
                ["workspaceKeyPersistedInAppSettings"] = "false",
                ["secretProvider"] = "windows-credential-manager/current-user"
            }));
    }

    private Task AppendRuntimeSelectionNormalizationAuditAsync(AppSettingsRuntimeSelectionEvidence runtimeSelectionEvidence)
    {
        // Returns an already completed task instead of skipping the call, so callers can await
        // every helper the same way.
        if (!runtimeSelectionEvidence.NormalizationApplied)
        {
            return Task.CompletedTask;
        }

        // The event is built by the evidence object from the source name, the current time and the
        // "Settings" label.
        return auditLog.AppendAsync(runtimeSelectionEvidence.CreateNormalizationAuditEvent(
            "GaldeVo Connect Settings",
            clock.UtcNow(),
            "Settings"));
    }

    private Task AppendAiDesktopControlPreferenceAuditAsync(
        AppSettings previousSettings,
        AppSettings currentSettings,
        LocalDesktopControlPreferencePolicyEvidence localControlPreferenceEvidence)
    {
        // Logs only a real change of the desktop-control flag between the stored and new settings.
        if (previousSettings.AiDesktopControlEnabled == currentSettings.AiDesktopControlEnabled)
        {
            return Task.CompletedTask;
        }

        // The decision mirrors the new flag: Approved when it is now on, Revoked when it is now
        // off.
        return auditLog.AppendAsync(AuditEvent.Create(
            AuditEventType.CapabilityChanged,
            "GaldeVo Connect Settings",
            clock.UtcNow(),
            decision: currentSettings.AiDesktopControlEnabled
                ? ApprovalDecision.Approved
                : ApprovalDecision.Revoked,
            scopeSummary: currentSettings.AiDesktopControlEnabled
                ? "Local AI desktop control preference enabled for allowlisted, operator-reviewable desktop actions."
                : "Local AI desktop control preference disabled for this desktop app.",
            redactionStatus: "No sensitive data persisted.",
            details: localControlPreferenceEvidence.CreateAiDesktopControlAuditDetails()));
    }

    private Task AppendCommandExecutionCapabilityPreferenceAuditAsync(
        AppSettings previousSettings,
        AppSettings currentSettings,
        LocalDesktopControlPreferencePolicyEvidence localControlPreferenceEvidence)
    {
        // Logs only a real change of the capability flag. A save that leaves it as stored writes
        // nothing.
        if (previousSettings.CommandExecutionCapabilityEnabled == currentSettings.CommandExecutionCapabilityEnabled)
        {
            return Task.CompletedTask;
        }

        // The details come from the evidence re-pointed at the persisted settings, so they
        // describe the saved state.
        return auditLog.AppendAsync(AuditEvent.Create(
            AuditEventType.CapabilityChanged,
            "GaldeVo Connect Settings",
            clock.UtcNow(),
            decision: currentSettings.CommandExecutionCapabilityEnabled
                ? ApprovalDecision.Approved
                : ApprovalDecision.Revoked,
            scopeSummary: currentSettings.CommandExecutionCapabilityEnabled
                ? "Local command execution capability preference enabled for owner-scoped .solvelia load sessions and selected wiki roots."
                : "Local command execution capability preference disabled and scoped gate state cleared.",
            redactionStatus: "No sensitive data persisted.",
            details: localControlPreferenceEvidence.CreateCommandExecutionCapabilityAuditDetails()));
    }

    private Task AppendTrustedAutoApprovalAuditAsync(
        AppSettings previousSettings,
        AppSettings currentSettings,
        LocalDesktopControlPreferencePolicyEvidence localControlPreferenceEvidence)
    {
        // All five trusted-approval fields are compared. The id lists use ordinal SequenceEqual,
        // so the same ids in a different order count as a change.
        if (previousSettings.TrustedAutoApprovalEnabled == currentSettings.TrustedAutoApprovalEnabled
            && previousSettings.TrustedAutoApprovalTrustedMachineAcknowledged
                == currentSettings.TrustedAutoApprovalTrustedMachineAcknowledged
            && previousSettings.TrustedAutoApprovalCompleteControlEnabled
                == currentSettings.TrustedAutoApprovalCompleteControlEnabled
            && previousSettings.TrustedAutoApprovalApprovedCategoryIds.SequenceEqual(currentSettings.TrustedAutoApprovalApprovedCategoryIds, StringComparer.Ordinal)
            && previousSettings.TrustedAutoApprovalApprovedAppIds.SequenceEqual(currentSettings.TrustedAutoApprovalApprovedAppIds, StringComparer.Ordinal))
        {
            return Task.CompletedTask;
        }

        // The decision follows policy.IsActive, not any single flag. A change that leaves the
        // policy inactive is logged as Revoked even when a flag was turned on.
        var policy = localControlPreferenceEvidence.TrustedAutoApprovalPolicy;
        return auditLog.AppendAsync(AuditEvent.Create(
            AuditEventType.CapabilityChanged,
            "GaldeVo Connect Settings",
            clock.UtcNow(),
            decision: policy.IsActive ? ApprovalDecision.Approved : ApprovalDecision.Revoked,
            scopeSummary: policy.IsActive
                ? "Trusted-machine auto approval enabled for owner-selected local apps and categories with risk warnings."
                : "Trusted-machine auto approval inactive or disabled.",
            redactionStatus: "No sensitive data persisted.",
            details: localControlPreferenceEvidence.CreateTrustedAutoApprovalAuditDetails()));
    }

    private Task AppendCommandExecutionGateAuditAsync(DateTimeOffset generatedUtc, bool enabled)
    {
        // Reads the status, ids and receipt from the current Settings, so callers must assign
        // Settings first. The gate flag comes from the argument, and the capability flag from
        // Settings, lower-cased.
        return auditLog.AppendAsync(AuditEvent.Create(
            AuditEventType.CapabilityChanged,
            "GaldeVo Connect Settings",
            generatedUtc,
            decision: enabled ? ApprovalDecision.Approved : ApprovalDecision.Revoked,
            scopeSummary: enabled
                ? $"Command execution gate evidence scoped to .solvelia load session {CommandExecutionGateLoadSessionId} and wiki root {CommandExecutionGateWikiRootId}."
                : "Command execution gate evidence disabled and scoped identifiers cleared.",
            redactionStatus: "No sensitive data persisted.",
            details: new Dictionary<string, string>
            {
                ["setting"] = "commandExecutionGate",
                ["gateEnabled"] = enabled.ToString(),
                ["commandExecutionStatus"] = CommandExecutionStatus,
                ["loadSessionId"] = CommandExecutionGateLoadSessionId,
                ["wikiRootId"] = CommandExecutionGateWikiRootId,
                ["receiptSha256"] = CommandExecutionGateReceiptSha256,
                ["commandExecutionCapabilityEnabled"] = Settings.CommandExecutionCapabilityEnabled.ToString().ToLowerInvariant(),
                ["loadSessionScopeRequired"] = "true",
                ["wikiRootRequired"] = "true",
                ["providerApisAllowed"] = "false",
                ["networkDispatchAllowed"] = "false",
                ["publicSiteDispatchAllowed"] = "false"
            }));
    }
}
