using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// The desktop shell's navigation routes as MainWindow lists them: route key (the navigation tag),
/// menu label and menu group. Every page is named {RouteKey}Page and resolves {RouteKey}ViewModel,
/// and every route uses the app's packaged logo assets.
/// </summary>
public sealed class UiShellCatalogService : IUiShellCatalogService
{
    /// <summary>
    /// Array order is the menu order. Group reaches the snapshot only through Notes. The route key
    /// becomes part of the type names, so "Chat" needs ChatPage and ChatViewModel to exist, and
    /// renaming a key renames both expected types. A repeated key would yield two routes with the
    /// same page and view model names.
    /// </summary>
    private static readonly (string RouteKey, string DisplayName, string Group)[] NavigationRoutes =
    [
        ("Dashboard", "Home", "Standard"),
        ("Chat", "Chat", "Standard"),
        ("Models", "Models", "Standard"),
        ("ApprovalQueue", "Approvals", "Standard"),
        ("Permissions", "Permissions", "Standard"),
        ("AuditLog", "Audit log", "Standard"),
        ("HumanExperienceGuide", "Experience guide", "Standard"),
        ("Settings", "Settings", "Standard"),
        ("HumanOnboardingWizard", "Onboarding wizard", "Guided reviews"),
        ("LocalActionRehearsal", "Action rehearsal", "Guided reviews"),
        ("FirstLocalSessionWizard", "First local session", "Guided reviews"),
        ("ReceiptTimelineReview", "Receipt timeline", "Guided reviews"),
        ("HumanEvidenceReview", "Evidence review", "Guided reviews"),
        ("HumanFixItPlanner", "Fix-it planner", "Guided reviews"),
        ("HumanSafeTaskChecklist", "Safe task checklist", "Guided reviews"),
        ("HumanMemoryNavigator", "Memory navigator", "Guided reviews"),
        ("HumanLearningPath", "Learning path", "Guided reviews"),
        ("HumanAgentBrief", "Agent brief", "Guided reviews"),
        ("HumanAgentResponseInbox", "Agent responses", "Guided reviews"),
        ("HumanDecisionJournal", "Decision journal", "Guided reviews"),
        ("HumanOperatorRunbook", "Operator runbook", "Guided reviews"),
        ("HumanPreFlightReview", "Pre-flight review", "Guided reviews"),
        ("HumanSiteClarity", "Site clarity", "Guided reviews"),
        ("Runtime", "Runtime", "Local runtime"),
        ("GgufSmokeTest", "GGUF smoke test", "Local runtime"),
        ("Memory", "Memory", "Local runtime"),
        ("Files", "Files", "Local runtime"),
        ("Onboarding", "Onboarding", "Local runtime"),
        ("DevicePairing", "Device pairing", "Local runtime"),
        ("FirstRunDemo", "First run demo", "Local runtime"),
        ("ChatControl", "Chat control", "Local runtime"),
        ("LocalActionQueue", "Local action queue", "Local runtime"),
        ("SolveliaTalismanClient", "Talisman client", "Local runtime"),
        ("Governance", "Governance", "Local runtime"),
        ("AgentStatus", "Agent status", "Local runtime"),
        ("DeveloperGatewayGuide", "Gateway guide", "Developer"),
        ("BrowserValidatorWorkbench", "Browser validator", "Developer"),
        ("HandoffReadiness", "Handoff readiness", "Developer"),
        ("ReleaseEvidenceCenter", "Release evidence", "Developer"),
        ("WindowsBuildRemediation", "Build remediation", "Developer"),
        ("DesktopFeatureReview", "Desktop feature review", "Developer"),
        ("RealDesktopFeatureReview", "Real desktop feature review", "Developer"),
        ("Diagnostics", "Diagnostics", "Developer"),
        ("WindowsValidation", "Windows validation", "Developer"),
        ("InstallerReadiness", "Installer readiness", "Developer"),
        ("UxSmokeTest", "UX smoke test", "Developer"),
        ("ReviewCenter", "Review center", "Developer"),
        ("ReviewExport", "Review export", "Developer"),
        ("ScenarioLab", "Scenario lab", "Developer"),
    ];

    /// <summary>
    /// A new array is built on every call, so callers cannot change the static table. Every route
    /// gets the same icon and hero assets.
    /// </summary>
    public UiShellNavigationSnapshot GetSnapshot()
    {
        return new UiShellNavigationSnapshot
        {
            Routes = NavigationRoutes
                .Select(route => new UiShellRoute
                {
                    RouteKey = route.RouteKey,
                    DisplayName = route.DisplayName,
                    PageTypeName = route.RouteKey + "Page",
                    ViewModelTypeName = route.RouteKey + "ViewModel",
                    IconAssetPath = "Assets/Square150x150Logo.png",
                    HeroAssetPath = "Assets/AppLogo256.png",
                    Notes = route.Group
                })
                .ToArray()
        };
    }
}
