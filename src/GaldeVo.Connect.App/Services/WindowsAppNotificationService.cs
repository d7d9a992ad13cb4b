/*
 * Shows Windows app notifications for agent inbox requests and available desktop updates, and
 * writes an audit event after each one shown. It turns clicks on inbox notifications into a
 * RequestOpenRequested event. Register must run before clicks are delivered. The arguments written
 * by ShowAgentInboxRequestAsync are read back by OnNotificationInvoked.
 */
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using Microsoft.Windows.AppNotifications;
using Microsoft.Windows.AppNotifications.Builder;

namespace GaldeVo.Connect.App.Services;

public sealed class WindowsAppNotificationService : IAppNotificationService
{
    private readonly IAuditLog auditLog;
    private readonly IUtcClock clock;
    /// <summary>
    /// Set after the first Register call, even when registration threw, so later calls do nothing.
    /// </summary>
    private bool isRegistered;

    public WindowsAppNotificationService(IAuditLog auditLog, IUtcClock clock)
    {
        this.auditLog = auditLog;
        this.clock = clock;
    }

    public event EventHandler<AgentInboxRequestOpenRequestedEventArgs>? RequestOpenRequested;

    public void Register()
    {
        if (isRegistered)
        {
            return;
        }

        // The invocation handler is attached before Register so that activations delivered during
        // registration reach it.
        AppNotificationManager.Default.NotificationInvoked += OnNotificationInvoked;
        try
        {
            AppNotificationManager.Default.Register();
        }
        catch (InvalidOperationException)
        {
            // Transient local-request display should degrade instead of bricking
            // GaldeVo Connect during desktop launch.
        }

        isRegistered = true;
    }

    public async Task ShowAgentInboxRequestAsync(AgentInboxRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        // The payload factory decides the action, title and body; the arguments added below use
        // the keys that OnNotificationInvoked looks up.
        var payload = AgentInboxNotificationPayloadFactory.Create(request);
        var notification = new AppNotificationBuilder()
            .AddArgument("action", payload.Action)
            .AddArgument("requestId", payload.RequestId)
            .AddArgument("scenario", payload.ScenarioKey)
            .SetAppLogoOverride(new Uri("ms-appx:///Assets/Square150x150Logo.png"), AppNotificationImageCrop.Circle)
            .AddText(payload.Title)
            .AddText(payload.Body)
            .BuildNotification();

        AppNotificationManager.Default.Show(notification);

        // The audit entry is written only after Show returns, and the token affects only this
        // write; if Show throws, no audit record is made.
        await auditLog.AppendAsync(
                AuditEvent.Create(
                    AuditEventType.AgentInboxRequestNotificationDisplayed,
                    "GaldeVo Connect Preview",
                    clock.UtcNow(),
                    request.RequestId,
                    ApprovalDecision.Reviewed,
                    request.ScopeSummary,
                    "Display-safe local notification payload only.",
                    new Dictionary<string, string>
                    {
                        ["scenarioKey"] = request.ScenarioKey,
                        ["notificationAction"] = payload.Action,
                        ["runtimeEffect"] = request.RuntimeEffect
                    }),
                cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task ShowDesktopUpdateAvailableAsync(DesktopUpdateCheckResult result, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(result);
        // No notification and no audit event when no update is available.
        if (!result.UpdateAvailable)
        {
            return;
        }

        var notification = new AppNotificationBuilder()
            .AddArgument("action", "desktop-update-available")
            .SetAppLogoOverride(new Uri("ms-appx:///Assets/Square150x150Logo.png"), AppNotificationImageCrop.Circle)
            .AddText("GaldeVo Connect update available")
            .AddText($"Version {result.PublicVersion} is available from downloads.example.")
            .BuildNotification();

        AppNotificationManager.Default.Show(notification);

        // Audited under its own event type with an empty request id, since no request is involved.
        await auditLog.AppendAsync(
                AuditEvent.Create(
                    AuditEventType.DesktopUpdateNotificationDisplayed,
                    "GaldeVo Connect Update Check",
                    clock.UtcNow(),
                    string.Empty,
                    ApprovalDecision.Reviewed,
                    "Display-safe update notification for public desktop release metadata.",
                    "No prompts, model data, credentials, or local file paths are included.",
                    new Dictionary<string, string>
                    {
                        ["currentVersion"] = result.CurrentVersion,
                        ["publicVersion"] = result.PublicVersion,
                        ["sourceUri"] = result.SourceUri,
                        ["installerArtifactPath"] = result.InstallerArtifactPath
                    }),
                cancellationToken)
            .ConfigureAwait(false);
    }

    private void OnNotificationInvoked(AppNotificationManager sender, AppNotificationActivatedEventArgs args)
    {
        // Missing arguments read as empty strings, so a notification without an action falls
        // through to the second check and is ignored.
        var action = args.Arguments.ContainsKey("action") ? args.Arguments["action"] : string.Empty;
        // Update notifications have no follow-up here, so clicking one is ignored.
        if (string.Equals(action, "desktop-update-available", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // Action matching ignores case; anything other than the inbox-open action is dropped.
        if (!string.Equals(action, "open-agent-inbox-request", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        var requestId = args.Arguments.ContainsKey("requestId") ? args.Arguments["requestId"] : string.Empty;
        var scenario = args.Arguments.ContainsKey("scenario") ? args.Arguments["scenario"] : string.Empty;
        // The request id and scenario may be empty strings when the notification lacked those
        // arguments.
        RequestOpenRequested?.Invoke(this, new AgentInboxRequestOpenRequestedEventArgs(requestId, scenario));
    }
}
