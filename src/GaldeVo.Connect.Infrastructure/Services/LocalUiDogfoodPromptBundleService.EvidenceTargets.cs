/*
 * Maps a dogfood prompt template to the UI evidence it is expected to point at: the routes to
 * visit, the automation identifiers of controls, and for one template the files and folders to
 * check. One static helper does this with a switch on the template key. Most known keys have their
 * own fixed, ordered list. One key takes its list from EndpointPluginDeveloperResourcesPolicy. Any
 * other key gets three generic entries built from the route. The helper reads no instance state,
 * so it can be called from anywhere in the partial class without setup.
 */
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed partial class LocalUiDogfoodPromptBundleService : ILocalUiDogfoodPromptBundleService
{
    /// <summary>
    /// Returns the evidence targets for one template. The route argument is read only in the
    /// fallback arm, so a template with a known key gets the same list whatever route is passed.
    /// The template itself is always read through template.Key, so the caller must pass a non-null
    /// template. Each entry is a prefixed string. "route:" names a shell route key and
    /// "automation:" names a UI automation identifier. "file:" and "folder:" give relative paths,
    /// and "page:" and "viewModel:" name types. The order of entries within an arm is kept in the
    /// result.
    /// </summary>
    private static IReadOnlyList<string> BuildExpectedUiEvidenceTargets(
        UiShellRoute route,
        DogfoodPromptTemplate template)
    {
        // The switch matches the key exactly, with case-sensitive string equality. A key that
        // differs only in case or spacing, or a null key, falls through to the discard arm and
        // gets the generic route-based list. Arms that visit more than one screen list each
        // "route:" entry before the identifiers on that screen. For example,
        // "trusted-auto-approval-policy" lists the Settings controls first, then "route:AuditLog"
        // and the audit log controls. The same identifier can appear under several keys, so a
        // renamed control must be renamed in every arm that lists it. In the fallback, a route
        // with RouteKey "Files" produces "route:Files" followed by its page and view-model type
        // names.
        IReadOnlyList<string> specific = template.Key switch
        {
            "pending-action" =>
            [
                "route:Dashboard",
                "automation:GaldeVo.Dashboard.PendingActionsQueuePanel",
                "automation:GaldeVo.Dashboard.PendingActions",
                "automation:GaldeVo.Dashboard.ApproveSelected",
                "automation:GaldeVo.Dashboard.DenySelected"
            ],
            "dashboard-action-map" =>
            [
                "route:Dashboard",
                "automation:GaldeVo.Dashboard.PromptInput",
                "automation:GaldeVo.Dashboard.EnterButton",
                "automation:GaldeVo.Dashboard.ChooseModelFromChat",
                "automation:GaldeVo.Dashboard.NextActionTitle",
                "automation:GaldeVo.Dashboard.NextActionSummary",
                "automation:GaldeVo.Dashboard.ReadinessMap",
                "automation:GaldeVo.Dashboard.Readiness.LocalModel",
                "automation:GaldeVo.Dashboard.Readiness.Requests",
                "automation:GaldeVo.Dashboard.Readiness.Settings",
                "automation:GaldeVo.Dashboard.Readiness.Plugins",
                "automation:GaldeVo.Dashboard.OpenSettings",
                "automation:GaldeVo.Dashboard.OpenPluginSettings",
                "automation:GaldeVo.Dashboard.OpenRequests",
                "automation:GaldeVo.Dashboard.OpenDogfoodSuite",
                "route:Settings",
                "automation:GaldeVo.Settings.Plugins.Tab"
            ],
            "mode-toggle" =>
            [
                "route:Dashboard",
                "automation:GaldeVo.DeveloperMode.Toggle",
                "automation:GaldeVo.Mode.Status",
                "automation:GaldeVo.Dashboard.SimpleModeBanner",
                "automation:GaldeVo.Dashboard.AdvancedModeBanner",
                "automation:GaldeVo.Dashboard.ModeState",
                "automation:GaldeVo.Dashboard.ModeEffectSummary",
                "automation:GaldeVo.Dashboard.AdvancedOptionsPanel"
            ],
            "local-model-language" =>
            [
                "route:Dashboard",
                "automation:GaldeVo.Dashboard.ModelPicker",
                "automation:GaldeVo.Dashboard.ModelPicker.HuggingFaceTab",
                "automation:GaldeVo.Dashboard.ModelPicker.LocalTab"
            ],
            "installed-setup-options" =>
            [
                "route:InstallerReadiness",
                "automation:GaldeVo.InstallerReadiness.Summary",
                "automation:GaldeVo.InstallerReadiness.SetupChoiceSummary",
                "automation:GaldeVo.InstallerReadiness.Refresh",
                "automation:GaldeVo.InstallerReadiness.Items"
            ],
            "settings-centralized" =>
            [
                "route:Settings",
                "automation:GaldeVo.Settings.Finder",
                "automation:GaldeVo.Settings.Search",
                "automation:GaldeVo.Settings.SearchResults",
                "automation:GaldeVo.Settings.SelectedDestination",
                "automation:GaldeVo.Settings.OwnershipSummary",
                "automation:GaldeVo.Settings.OwnershipMap",
                "automation:GaldeVo.Settings.Save.Top",
                "automation:GaldeVo.Settings.Reload.Top",
                "automation:GaldeVo.Settings.TopStatusMessage",
                "automation:GaldeVo.Settings.Tabs",
                "automation:GaldeVo.Settings.General.Tab",
                "automation:GaldeVo.Settings.Plugins.Tab",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.ReceiveMessages",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.Controls",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.EnableMemory",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.Controls"
            ],
            "settings-tabs" =>
            [
                "route:Settings",
                "automation:GaldeVo.Settings.Tabs",
                "automation:GaldeVo.Settings.General.Tab",
                "automation:GaldeVo.Settings.Appearance.Tab",
                "automation:GaldeVo.Settings.Runtime.Tab",
                "automation:GaldeVo.Settings.Plugins.Tab"
            ],
            "plugin-settings-tab" =>
            [
                "route:Settings",
                "automation:GaldeVo.Settings.Plugins.Tab",
                "automation:GaldeVo.Settings.Plugins.RefreshCatalog",
                "automation:GaldeVo.Settings.Plugins.CatalogStatus",
                "automation:GaldeVo.Settings.PluginOverview",
                "automation:GaldeVo.Settings.PluginSearch.Scope",
                "automation:GaldeVo.Settings.PluginSearchResults",
                "automation:GaldeVo.Settings.PluginSearch.SelectedDestination",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.Content",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.Boundary",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.InstallState",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.IntakeStatus",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.RuntimeAuthority",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.Capabilities",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.Findings",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.Controls",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.ReceiveMessages",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.AdvertiseEndpoint",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.AdvertisedHost",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.AdvertisedPort",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.AdvertisedScheme",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.SaveBar",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.Save",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.Reload",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.Status",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.Content",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.Boundary",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.InstallState",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.IntakeStatus",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.RuntimeAuthority",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.Capabilities",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.Findings",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.Controls",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.EnableMemory",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.PublicSafeSave",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.HostedSearch",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.BaseUrl",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.WorkspaceId",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.AgentId",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.WorkspaceKeyInput",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.CredentialBoundary",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.CredentialStatus",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.StoreWorkspaceKey",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.RemoveWorkspaceKey",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.ConnectionTestRow",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.TestConnection",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.ConnectionTestStatus",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.SaveBar",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.Save",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.Reload",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.Status"
            ],
            "plugin-developer-resources" => EndpointPluginDeveloperResourcesPolicy.PluginDeveloperEvidenceTargets,
            "memoryendpoints-settings-connection-test" =>
            [
                "route:Settings",
                "automation:GaldeVo.Settings.Plugins.Tab",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.Content",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.Boundary",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.InstallState",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.IntakeStatus",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.RuntimeAuthority",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.Controls",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.EnableMemory",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.PublicSafeSave",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.HostedSearch",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.BaseUrl",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.WorkspaceId",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.AgentId",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.WorkspaceKeyInput",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.CredentialBoundary",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.CredentialStatus",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.StoreWorkspaceKey",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.RemoveWorkspaceKey",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.ConnectionTestRow",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.TestConnection",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.ConnectionTestStatus",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.Save",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.Status"
            ],
            "dark-mode-settings" =>
            [
                "route:Settings",
                "automation:GaldeVo.Settings.Appearance.Tab",
                "automation:GaldeVo.Settings.Appearance.ThemePreference",
                "automation:GaldeVo.Settings.Appearance.ThemeStatus",
                "automation:GaldeVo.Settings.Appearance.SaveBar",
                "automation:GaldeVo.Settings.Appearance.Save",
                "automation:GaldeVo.Settings.Appearance.Reload",
                "automation:GaldeVo.Settings.Appearance.Status"
            ],
            "trusted-auto-approval-policy" =>
            [
                "route:Settings",
                "automation:GaldeVo.Settings.LocalControl.Tab",
                "automation:GaldeVo.Settings.TrustedAutoApproval.StatusHeadline",
                "automation:GaldeVo.Settings.TrustedAutoApproval.StatusLabel",
                "automation:GaldeVo.Settings.TrustedAutoApproval.Enabled",
                "automation:GaldeVo.Settings.TrustedAutoApproval.Acknowledged",
                "automation:GaldeVo.Settings.TrustedAutoApproval.CompleteControl",
                "automation:GaldeVo.Settings.TrustedAutoApproval.Warning",
                "automation:GaldeVo.Settings.TrustedAutoApproval.EmergencyStop",
                "automation:GaldeVo.Settings.TrustedAutoApproval.Boundary",
                "automation:GaldeVo.Settings.TrustedAutoApproval.AllowlistNote",
                "automation:GaldeVo.Settings.TrustedAutoApproval.AuditTrail",
                "automation:GaldeVo.Settings.TrustedAutoApproval.CategoryList",
                "automation:GaldeVo.Settings.TrustedAutoApproval.AppList",
                "automation:GaldeVo.Settings.TrustedAutoApproval.InstalledAppSummary",
                "automation:GaldeVo.Settings.TrustedAutoApproval.InstalledAppList",
                "automation:GaldeVo.Settings.TrustedAutoApproval.CategoryRisk",
                "automation:GaldeVo.Settings.TrustedAutoApproval.AppRisk",
                "automation:GaldeVo.Settings.TrustedAutoApproval.InstalledAppRisk",
                "route:AuditLog",
                "automation:GaldeVo.AuditLog.EventTypeFilter",
                "automation:GaldeVo.AuditLog.ApplyFilters",
                "automation:GaldeVo.AuditLog.Events",
                "automation:GaldeVo.AuditLog.ExportRedactedJson",
                "automation:GaldeVo.AuditLog.ExportStatus"
            ],
            "journey-first-run-local-chat" =>
            [
                "route:Chat",
                "automation:GaldeVo.Chat.FirstRunComposer",
                "automation:GaldeVo.Chat.AvailabilityStatus",
                "automation:GaldeVo.Chat.ResponseWindow",
                "automation:GaldeVo.Chat.PromptInput",
                "automation:GaldeVo.Chat.EnterButton"
            ],
            "journey-model-runtime-chat" =>
            [
                "route:Models",
                "automation:GaldeVo.Models.FirstRunGuide.Title",
                "automation:GaldeVo.Models.HubRun.ApproveRuntime",
                "route:Runtime",
                "route:Chat",
                "automation:GaldeVo.Chat.FirstRunComposer",
                "automation:GaldeVo.Chat.AvailabilityStatus",
                "automation:GaldeVo.Chat.ResponseWindow",
                "automation:GaldeVo.Chat.PromptInput",
                "automation:GaldeVo.Chat.EnterButton"
            ],
            "journey-approval-loop" =>
            [
                "route:ApprovalQueue",
                "automation:GaldeVo.ApprovalQueue.PendingRequests",
                "automation:GaldeVo.ApprovalQueue.ApproveSelected",
                "automation:GaldeVo.ApprovalQueue.DenySelected",
                "automation:GaldeVo.ApprovalQueue.DecisionMeaning"
            ],
            "journey-plugin-onboarding" =>
            [
                "route:Settings",
                "automation:GaldeVo.Settings.Plugins.Tab",
                "automation:GaldeVo.Settings.Plugins.RefreshCatalog",
                "automation:GaldeVo.Settings.Plugins.CatalogStatus",
                "automation:GaldeVo.Settings.PluginSearch",
                "automation:GaldeVo.Settings.PluginSearch.Scope",
                "automation:GaldeVo.Settings.PluginSearchResults",
                "automation:GaldeVo.Settings.PluginSearch.Selected",
                "automation:GaldeVo.Settings.PluginSearch.SelectedDestination",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.Content",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.RuntimeAuthority",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.Controls",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.ReceiveMessages",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.AdvertiseEndpoint",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.Save",
                "automation:GaldeVo.Settings.PluginTab.dorterio.com.Status",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.Content",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.RuntimeAuthority",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.Controls",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.EnableMemory",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.PublicSafeSave",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.HostedSearch",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.TestConnection",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.ConnectionTestStatus",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.Save",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.Status",
                "automation:GaldeVo.Settings.PluginDeveloperResources"
            ],
            "journey-memoryendpoints-plugin-memory" =>
            [
                "route:Settings",
                "automation:GaldeVo.Settings.Plugins.Tab",
                "automation:GaldeVo.Settings.Plugins.RefreshCatalog",
                "automation:GaldeVo.Settings.Plugins.CatalogStatus",
                "automation:GaldeVo.Settings.PluginSearch",
                "automation:GaldeVo.Settings.PluginSearch.Scope",
                "automation:GaldeVo.Settings.PluginSearchResults",
                "automation:GaldeVo.Settings.PluginSearch.SelectedDestination",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.Content",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.Boundary",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.RuntimeAuthority",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.Controls",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.EnableMemory",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.PublicSafeSave",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.HostedSearch",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.WorkspaceId",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.AgentId",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.WorkspaceKeyInput",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.CredentialBoundary",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.CredentialStatus",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.StoreWorkspaceKey",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.RemoveWorkspaceKey",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.TestConnection",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.ConnectionTestStatus",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.Save",
                "automation:GaldeVo.Settings.PluginTab.memoryendpoints.com.Status",
                "route:UxSmokeTest",
                "automation:GaldeVo.UxSmoke.CodexRepairPrompt",
                "automation:GaldeVo.UxSmoke.CodexIntakePacket"
            ],
            "journey-privacy-file-chat" =>
            [
                "route:Files",
                "route:Chat",
                "automation:GaldeVo.Chat.FirstRunComposer",
                "automation:GaldeVo.Chat.AvailabilityStatus",
                "automation:GaldeVo.Chat.ResponseWindow",
                "automation:GaldeVo.Chat.PromptInput",
                "automation:GaldeVo.Chat.EnterButton",
                "automation:GaldeVo.SecurityStatus"
            ],
            "journey-dogfood-repair" =>
            [
                "route:UxSmokeTest",
                "automation:GaldeVo.UxSmoke.OwnerFeedbackIntake",
                "automation:GaldeVo.UxSmoke.OwnerFeedbackText",
                "automation:GaldeVo.UxSmoke.BuildOwnerFeedbackPrompt",
                "automation:GaldeVo.UxSmoke.OwnerFeedbackIntakeSummary",
                "automation:GaldeVo.UxSmoke.OwnerFeedbackPromptText",
                "automation:GaldeVo.UxSmoke.NextAction",
                "automation:GaldeVo.UxSmoke.SelectedPromptChain",
                "automation:GaldeVo.UxSmoke.PromptQueueChain",
                "automation:GaldeVo.UxSmoke.PromptQueueSearch",
                "automation:GaldeVo.UxSmoke.PromptQueueSearchSummary",
                "automation:GaldeVo.UxSmoke.QueuedPrompts",
                "automation:GaldeVo.UxSmoke.FunctionalityPassed",
                "automation:GaldeVo.UxSmoke.ClarityPassed",
                "automation:GaldeVo.UxSmoke.EasyToFindPassed",
                "automation:GaldeVo.UxSmoke.EasyToUnderstandPassed",
                "automation:GaldeVo.UxSmoke.EasyToDoPassed",
                "automation:GaldeVo.UxSmoke.NeedsFixes",
                "automation:GaldeVo.UxSmoke.FixQueueCount",
                "automation:GaldeVo.UxSmoke.FunctionalityFixes",
                "automation:GaldeVo.UxSmoke.ClarityFixes",
                "automation:GaldeVo.UxSmoke.EasyToFindFixes",
                "automation:GaldeVo.UxSmoke.EasyToUnderstandFixes",
                "automation:GaldeVo.UxSmoke.EasyToDoFixes",
                "automation:GaldeVo.UxSmoke.PromptReadinessSummary",
                "automation:GaldeVo.UxSmoke.PromptReadinessChecks",
                "automation:GaldeVo.UxSmoke.GoalCoverageSummary",
                "automation:GaldeVo.UxSmoke.GoalCoverageItems",
                "automation:GaldeVo.UxSmoke.InstalledAppUiDogfoodEvidence",
                "automation:GaldeVo.UxSmoke.PromptCoverageSummary",
                "automation:GaldeVo.UxSmoke.PromptRouteCoverage",
                "automation:GaldeVo.UxSmoke.PromptExperienceCoverage",
                "automation:GaldeVo.UxSmoke.SelectedPromptReportTarget",
                "automation:GaldeVo.UxSmoke.SelectedPromptRequiredContract",
                "automation:GaldeVo.UxSmoke.PreviewBoundary",
                "automation:GaldeVo.UxSmoke.RunFullDogfoodSuite",
                "automation:GaldeVo.UxSmoke.FullModelPromptRunModeSummary",
                "automation:GaldeVo.UxSmoke.RunPromptBundleThroughFullModel",
                "automation:GaldeVo.UxSmoke.FullModelPromptRunProgress",
                "automation:GaldeVo.UxSmoke.FullModelCurrentPromptStatus",
                "automation:GaldeVo.UxSmoke.FullModelPromptRunTarget",
                "automation:GaldeVo.UxSmoke.FullModelPromptRunRemaining",
                "automation:GaldeVo.UxSmoke.FullModelPromptRunProgressPercent",
                "automation:GaldeVo.UxSmoke.FullModelCurrentPromptId",
                "automation:GaldeVo.UxSmoke.FullModelCurrentRoute",
                "automation:GaldeVo.UxSmoke.FullModelStartedPrompts",
                "automation:GaldeVo.UxSmoke.FullModelStreamingReadyPrompts",
                "automation:GaldeVo.UxSmoke.FullModelCompletedPrompts",
                "automation:GaldeVo.UxSmoke.FullModelStructuredValidPrompts",
                "automation:GaldeVo.UxSmoke.FullModelFailedPrompts",
                "automation:GaldeVo.UxSmoke.FullModelRunning",
                "automation:GaldeVo.UxSmoke.FullModelCancelRequested",
                "automation:GaldeVo.UxSmoke.FullModelRunStatus",
                "automation:GaldeVo.UxSmoke.ModelScoringCalibrationStatus",
                "automation:GaldeVo.UxSmoke.DogfoodModelSuitabilityStatus",
                "automation:GaldeVo.UxSmoke.PromptFullModelResults",
                "automation:GaldeVo.UxSmoke.ResultIntakeSummary",
                "automation:GaldeVo.UxSmoke.ResultIntakeChecks",
                "automation:GaldeVo.UxSmoke.CodexReadiness",
                "automation:GaldeVo.UxSmoke.CodexReadinessStatus",
                "automation:GaldeVo.UxSmoke.CodexReadinessDetail",
                "automation:GaldeVo.UxSmoke.ProviderRuntimeRepairDiagnosis",
                "automation:GaldeVo.UxSmoke.ModelScoringCalibrationHandoffStatus",
                "automation:GaldeVo.UxSmoke.DogfoodModelSuitabilityHandoffStatus",
                "automation:GaldeVo.UxSmoke.LaneScorecards",
                "automation:GaldeVo.UxSmoke.RouteScorecards",
                "automation:GaldeVo.UxSmoke.FixQueue",
                "automation:GaldeVo.UxSmoke.CodexHandoffChecklist",
                "automation:GaldeVo.UxSmoke.CodexRepairPrompt",
                "automation:GaldeVo.UxSmoke.CodexIntakePacket",
                "automation:GaldeVo.UxSmoke.GenerateFailedPromptRerun"
            ],
            "journey-appearance-accessibility" =>
            [
                "route:Settings",
                "automation:GaldeVo.Settings.Appearance.Tab",
                "automation:GaldeVo.Settings.Appearance.ThemePreference",
                "route:Dashboard",
                "automation:GaldeVo.Dashboard.ModeState"
            ],
            "journey-runtime-recovery" =>
            [
                "route:Runtime",
                "automation:GaldeVo.Models.HubRun.ReadinessStatus",
                "route:Models",
                "automation:GaldeVo.Models.HubRun.ReadinessCard.PrimaryAction",
                "route:Chat"
            ],
            "model-distillation-readiness-report" =>
            [
                "route:Models",
                "automation:GaldeVo.Models.FirstRunGuide.SelectedCatalogEntry",
                "automation:GaldeVo.Models.Hub.SelectedCatalogEntry",
                "automation:GaldeVo.Models.Hub.SelectedCatalogEntryIdentity",
                "automation:GaldeVo.Models.Hub.SelectedCatalogEntryEvidence",
                "automation:GaldeVo.Models.HubRun.ContextTokens",
                "automation:GaldeVo.Models.HubRun.MaxOutputTokens",
                "automation:GaldeVo.Models.HubRun.ReadinessStatus",
                "automation:GaldeVo.Models.HubRun.ReadinessChecklist",
                "automation:GaldeVo.Models.HubRun.GeneratedText"
            ],
            "model-distillation-data-boundary-report" =>
            [
                "route:Files",
                "route:Chat",
                "automation:GaldeVo.Chat.FirstRunComposer",
                "automation:GaldeVo.Chat.AvailabilityStatus",
                "automation:GaldeVo.Chat.PromptInput",
                "automation:GaldeVo.Chat.EnterButton",
                "automation:GaldeVo.SecurityStatus"
            ],
            "model-distillation-eval-report" =>
            [
                "route:UxSmokeTest",
                "automation:GaldeVo.UxSmoke.RunFullDogfoodSuite",
                "automation:GaldeVo.UxSmoke.RunPromptBundleThroughFullModel",
                "automation:GaldeVo.UxSmoke.PromptRouteCoverage",
                "automation:GaldeVo.UxSmoke.PromptExperienceCoverage",
                "automation:GaldeVo.UxSmoke.ResultIntakeSummary",
                "automation:GaldeVo.UxSmoke.ResultIntakeChecks",
                "automation:GaldeVo.UxSmoke.PromptFullModelResults",
                "automation:GaldeVo.UxSmoke.LaneScorecards",
                "automation:GaldeVo.UxSmoke.RouteScorecards",
                "automation:GaldeVo.UxSmoke.SelectedPromptRunLink"
            ],
            "model-distillation-runtime-profile-report" =>
            [
                "route:Models",
                "automation:GaldeVo.Models.HubRun.ContextTokens",
                "automation:GaldeVo.Models.HubRun.MaxOutputTokens",
                "automation:GaldeVo.Models.HubRun.ReadinessCard",
                "automation:GaldeVo.Models.HubRun.ReadinessCard.State",
                "automation:GaldeVo.Models.HubRun.ReadinessCard.Progress",
                "automation:GaldeVo.Models.HubRun.ReadinessStatus",
                "automation:GaldeVo.Models.HubRun.LatestProgress",
                "automation:GaldeVo.Models.HubRun.ProgressPhases",
                "route:Runtime"
            ],
            "model-use-playbook-report" =>
            [
                "route:Chat",
                "automation:GaldeVo.Chat.FirstRunComposer",
                "automation:GaldeVo.Chat.AvailabilityStatus",
                "automation:GaldeVo.Chat.ResponseWindow",
                "automation:GaldeVo.Chat.PromptInput",
                "automation:GaldeVo.Chat.EnterButton",
                "automation:GaldeVo.Chat.RunStatePanel",
                "automation:GaldeVo.Chat.ActionState",
                "automation:GaldeVo.Chat.FollowUpStatus",
                "automation:GaldeVo.Chat.ActionStatus",
                "automation:GaldeVo.Chat.StreamProgressStatus",
                "automation:GaldeVo.Chat.ApproveTurnExecution",
                "automation:GaldeVo.Chat.CancelStreamButton",
                "automation:GaldeVo.Chat.ChooseModelButton",
                "automation:GaldeVo.SecurityStatus"
            ],
            "model-distillation-handoff-report" =>
            [
                "route:UxSmokeTest",
                "automation:GaldeVo.UxSmoke.CodexHandoffChecklist",
                "automation:GaldeVo.UxSmoke.CodexRepairPrompt",
                "automation:GaldeVo.UxSmoke.CodexIntakePacket",
                "automation:GaldeVo.UxSmoke.FixHandoffPath",
                "automation:GaldeVo.UxSmoke.FixHandoffSha256",
                "automation:GaldeVo.UxSmoke.CodexIntakePacketPath",
                "automation:GaldeVo.UxSmoke.CodexRepairHandoff",
                "automation:GaldeVo.UxSmoke.FixQueue",
                "automation:GaldeVo.UxSmoke.GenerateFailedPromptRerun"
            ],
            "memory-file-handoff-distribution" =>
            [
                "route:Memory",
                "route:UxSmokeTest",
                "automation:GaldeVo.Memory.Page",
                "automation:GaldeVo.Memory.LocalPaths",
                "automation:GaldeVo.Memory.PackageIntakePath",
                "automation:GaldeVo.Memory.StatusMessage",
                "automation:GaldeVo.Memory.PackageFileRequirements",
                "automation:GaldeVo.Memory.AgentFileHandoffDistribution",
                "automation:GaldeVo.Memory.AgentFileHandoffStatus",
                "automation:GaldeVo.Memory.AgentFileHandoffNextAction",
                "automation:GaldeVo.Memory.AgentFileHandoffWorkspaceFound",
                "automation:GaldeVo.Memory.AgentFileHandoffContentActiveCount",
                "automation:GaldeVo.Memory.AgentFileHandoffImprovementActiveCount",
                "automation:GaldeVo.Memory.AgentFileHandoffContentReadmeCount",
                "automation:GaldeVo.Memory.AgentFileHandoffImprovementReadmeCount",
                "automation:GaldeVo.Memory.AgentFileHandoffReadmeMismatch",
                "automation:GaldeVo.Memory.AgentFileHandoffActiveBucketsClear",
                "automation:GaldeVo.Memory.AgentFileHandoffEvidenceSummary",
                "automation:GaldeVo.Memory.AgentFileHandoffEvidencePassedCount",
                "automation:GaldeVo.Memory.AgentFileHandoffEvidenceCheckCount",
                "automation:GaldeVo.Memory.AgentFileHandoffRequiredEvidencePresent",
                "automation:GaldeVo.Memory.AgentFileHandoffEvidenceChecks",
                "automation:GaldeVo.Memory.AgentFileHandoffActiveFiles",
                "automation:GaldeVo.Memory.IntakePackages",
                "automation:GaldeVo.Memory.ProcessIntake",
                "automation:GaldeVo.Memory.LastImportedCount",
                "automation:GaldeVo.Memory.LastBlockedCount",
                "automation:GaldeVo.Memory.Exports",
                "automation:GaldeVo.UxSmoke.PromptQueueSearch",
                "automation:GaldeVo.UxSmoke.SelectedPromptExpectedUiSignals",
                "automation:GaldeVo.UxSmoke.SelectedPromptExpectedUiEvidenceTargets",
                "file:agent-file-handoff/Content",
                "file:agent-file-handoff/Improvement",
                "file:.uai/intake-outcome-ledger.uai",
                "file:.uai/memory.uai",
                "file:.uai/short-term-memory.uai",
                "file:.uai/long-term-memory.uai",
                "file:.uai/file-handoff.uai",
                "file:.uai/current-state.uai",
                "file:.uai/manifest.solvelia.json",
                "folder:.uai/archives",
                "folder:.uai/exports",
                "folder:docs/long-term-memory"
            ],
            _ =>
            [
                $"route:{route.RouteKey}",
                $"page:{route.PageTypeName}",
                $"viewModel:{route.ViewModelTypeName}",
            ]
        };

        // The chosen list is returned as is, with no merge of the route-based fallback entries and
        // no removal of duplicates. For example, "settings-tabs" returns exactly six entries:
        // "route:Settings" and then the five tab-related identifiers, and none of them is a
        // "page:" or "viewModel:" entry. To add a new template, add an arm here; until then it
        // silently gets the three-entry fallback.
        return specific;
    }
}
