/*
 * Runs a one-screen onboarding wizard by swapping which of nine state panels is visible, and sets
 * a matching status on the shared main window at each switch. Click handlers fill panel text,
 * often with a fresh UTC timestamp, and then call TransitionToPanel. That method updates the shell
 * status before ShowOnly collapses every panel and reveals one. A single flag,
 * approvalPanelIsSimulation, is set when the approval panel is configured. The approve, deny and
 * return handlers read it later to choose between preview wording and real wording. Navigating to
 * another route clears the flag first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GaldeVo.Connect.App.Controls;
using GaldeVo.Connect.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace GaldeVo.Connect.App.Pages;

public sealed partial class HumanOnboardingWizardPage : Page
{
    /// <summary>
    /// Starts false, so the real mode applies until a simulated request is shown. It is read after
    /// the approval panel has been left, so the result panels and ReturnToWorkspace follow the mode
    /// chosen when the request was displayed.
    /// </summary>
    private bool approvalPanelIsSimulation;

    public HumanOnboardingWizardPage()
    {
        InitializeComponent();
        // GetRequiredService throws if the view model is not registered in the app container.
        DataContext = App.Services.GetRequiredService<HumanOnboardingWizardViewModel>();
    }

    /// <summary>
    /// Resolved from the container on every access instead of being cached in a field.
    /// </summary>
    private MainWindow Shell => App.Services.GetRequiredService<MainWindow>();

    /// <summary>
    /// Builds a new array on every access. ShowOnly relies on this list naming every state panel. A
    /// panel left out here would never be collapsed and could show alongside the active one.
    /// </summary>
    private IEnumerable<FrameworkElement> StatePanels => new FrameworkElement[]
    {
        WelcomePanel,
        AuthorizingPanel,
        ReadyPanel,
        NoOpPanel,
        ApprovalPanel,
        ToolPendingPanel,
        ActionApprovedPanel,
        ActionDeniedPanel,
        EndpointFailedPanel
    };

    private void AuthorizeLocalWorkspace_Click(object sender, RoutedEventArgs args)
    {
        TransitionToPanel(AuthorizingPanel, shell => shell.ShowWaitingForLocalAuthorizationStatus());
    }

    private void ContinueToWorkspace_Click(object sender, RoutedEventArgs args)
    {
        // The real approve and deny paths also overwrite this text, so the Ready panel shows
        // whichever event came last.
        ReadyEvidenceText.HelpText = $"Workspace ready at {CreateUtcTimestamp()}. No desktop actions executed yet.";
        TransitionToPanel(ReadyPanel, shell => shell.ShowSecureLocalOnlyStatus());
    }

    private void PreviewNoOp_Click(object sender, RoutedEventArgs args)
    {
        // Clearing the mode here makes a later ReturnToWorkspace land on ReadyPanel, unless a
        // simulated request sets the flag again.
        approvalPanelIsSimulation = false;
        NoOpTimestampText.Text = CreateUtcTimestamp();
        TransitionToPanel(NoOpPanel, shell => shell.ShowShadowExecutionStatus());
    }

    private void ShowApprovalRequest_Click(object sender, RoutedEventArgs args)
    {
        // This must run before the transition, because it sets the flag and all the approval
        // labels for the mode.
        ConfigureApprovalPanel(isSimulation: false);
        ApprovalTimestampText.Text = CreateUtcTimestamp();
        TransitionToPanel(ApprovalPanel, shell => shell.ShowWaitingForLocalAuthorizationStatus());
    }

    private void ShowSimulatedApprovalRequest_Click(object sender, RoutedEventArgs args)
    {
        ConfigureApprovalPanel(isSimulation: true);
        ApprovalTimestampText.Text = CreateUtcTimestamp();
        TransitionToPanel(ApprovalPanel, shell => shell.ShowShadowExecutionStatus());
    }

    private void ApproveOnce_Click(object sender, RoutedEventArgs args)
    {
        var timestamp = CreateUtcTimestamp();
        // The simulated path returns early and leaves ReadyEvidenceText untouched. Only a real
        // approval records a decision on the Ready panel.
        if (approvalPanelIsSimulation)
        {
            ApplyApprovedResultStyle(isSimulation: true);
            ActionApprovedModeText.Text = "Simulated approval result";
            ActionApprovedHeadlineText.Text = "Preview complete. No local action was approved.";
            ActionApprovedBodyText.HelpText = "This was the safe-preview approval path only. It showed the decision result without granting permission or executing a desktop action.";
            ActionApprovedTimestampText.Text = $"Preview timestamp: {timestamp}";
            ActionApprovedReturnButton.Content = "Back to Safe Preview";
            TransitionToPanel(ActionApprovedPanel, shell => shell.ShowShadowExecutionStatus());
            return;
        }

        // Every text and label on the result panel is rewritten on both paths, so no preview
        // wording carries over into a real result.
        ApplyApprovedResultStyle(isSimulation: false);
        ActionApprovedModeText.Text = "Action approved once";
        ActionApprovedHeadlineText.Text = "A single owner-scoped action was approved.";
        ActionApprovedBodyText.HelpText = "This approval applies to the exact reviewed request only. Future local actions return to the approval queue.";
        ActionApprovedTimestampText.Text = $"UTC timestamp: {timestamp}";
        ActionApprovedReturnButton.Content = "Return to Workspace";
        ReadyEvidenceText.HelpText = $"Action approved once at {timestamp}. Execution remains owner-scoped.";
        TransitionToPanel(ActionApprovedPanel, shell => shell.ShowSecureLocalOnlyStatus());
    }

    private void DenyApproval_Click(object sender, RoutedEventArgs args)
    {
        var timestamp = CreateUtcTimestamp();
        // This mirrors ApproveOnce_Click. The flag set when the approval panel was configured
        // decides between preview text and real text.
        if (approvalPanelIsSimulation)
        {
            ApplyDeniedResultStyle(isSimulation: true);
            ActionDeniedModeText.Text = "Simulated denial result";
            ActionDeniedHeadlineText.Text = "Preview discarded. No desktop changes were applied.";
            ActionDeniedBodyText.HelpText = "This was the safe-preview denial path only. It recorded no approval and did not create a real action.";
            ActionDeniedTimestampText.Text = $"Preview timestamp: {timestamp}";
            ActionDeniedReturnButton.Content = "Back to Safe Preview";
            TransitionToPanel(ActionDeniedPanel, shell => shell.ShowShadowExecutionStatus());
            return;
        }

        ApplyDeniedResultStyle(isSimulation: false);
        ActionDeniedModeText.Text = "Action denied";
        ActionDeniedHeadlineText.Text = "No desktop changes were applied.";
        ActionDeniedBodyText.HelpText = "The denied request stays in evidence as an operator decision, not as an executed action.";
        ActionDeniedTimestampText.Text = $"UTC timestamp: {timestamp}";
        ActionDeniedReturnButton.Content = "Return to Workspace";
        ReadyEvidenceText.HelpText = $"Action denied at {timestamp}. No desktop changes applied.";
        TransitionToPanel(ActionDeniedPanel, shell => shell.ShowSecureLocalOnlyStatus());
    }

    private void ReturnToWelcome_Click(object sender, RoutedEventArgs args)
    {
        // Resets to real mode so the wizard starts fresh from the welcome panel.
        approvalPanelIsSimulation = false;
        TransitionToPanel(WelcomePanel, shell => shell.ShowSecureLocalOnlyStatus());
    }

    private void ReturnToWorkspace_Click(object sender, RoutedEventArgs args)
    {
        // After a simulated decision the user goes back to the NoOp panel, which matches the "Back
        // to Safe Preview" button label. The flag is not cleared here, so it stays true until
        // another handler resets it.
        if (approvalPanelIsSimulation)
        {
            TransitionToPanel(NoOpPanel, shell => shell.ShowShadowExecutionStatus());
            return;
        }

        TransitionToPanel(ReadyPanel, shell => shell.ShowSecureLocalOnlyStatus());
    }

    private void ShowToolPending_Click(object sender, RoutedEventArgs args)
    {
        ToolPendingTimestampText.Text = CreateUtcTimestamp();
        TransitionToPanel(ToolPendingPanel, shell => shell.ShowWaitingForLocalAuthorizationStatus());
    }

    private void ShowEndpointFailed_Click(object sender, RoutedEventArgs args)
    {
        EndpointFailureTimestampText.Text = CreateUtcTimestamp();
        TransitionToPanel(EndpointFailedPanel, shell => shell.ShowEndpointBindingFailedStatus());
    }

    /// <summary>
    /// Opens diagnostics through the shell without changing the visible panel or the mode flag.
    /// </summary>
    private void ViewDeveloperDiagnostics_Click(object sender, RoutedEventArgs args)
        => Shell.OpenDeveloperDiagnostics();

    private void OpenLocalCapabilities_Click(object sender, RoutedEventArgs args)
        => NavigateWithStatus("Models", shell => shell.ShowDiscoveringLocalCapabilitiesStatus());

    private void OpenApprovalQueue_Click(object sender, RoutedEventArgs args)
        => NavigateWithStatus("ApprovalQueue", shell => shell.ShowSecureLocalOnlyStatus());

    /// <summary>
    /// The "O" format gives an ISO 8601 round-trip string with seven fractional-second digits and a
    /// +00:00 offset. The invariant culture keeps it the same whatever the user's locale.
    /// </summary>
    private static string CreateUtcTimestamp()
        => DateTimeOffset.UtcNow.ToString("O", CultureInfo.InvariantCulture);

    private void NavigateWithStatus(string routeKey, Action<MainWindow> updateShellStatus)
    {
        // Clears the mode before leaving the page, so a stale simulated flag cannot steer a later
        // return.
        approvalPanelIsSimulation = false;
        var shell = Shell;
        // The status is set before navigation, so the shell shows it while the new route loads.
        updateShellStatus(shell);
        shell.NavigateToRoute(routeKey);
    }

    private void ConfigureApprovalPanel(bool isSimulation)
    {
        // The flag is stored before the labels change. Both branches set all eight labels, so
        // switching modes never leaves text from the other mode behind.
        approvalPanelIsSimulation = isSimulation;

        if (isSimulation)
        {
            // In simulation the buttons keep their click handlers and only their captions change.
            // Approve and deny then take the preview branches because the flag is true.
            ApprovalModeText.Text = "Simulated approval screen";
            ApprovalHeadlineText.Text = "Preview only. This is what a real approval request would look like.";
            ApprovalSummaryText.HelpText = "Simulation only: the local agent would ask to inspect display-safe window metadata, but this preview does not grant permission or run the action.";
            ApprovalEvidencePreviewText.HelpText = "Preview evidence only. Prompt text, generated text, raw window titles, process paths, and desktop actions are not persisted or executed.";
            ApprovalDenyButton.Content = "Simulate Deny";
            ApprovalPrimaryButton.Content = "Preview Approve Result";
            ApprovalNoOpButton.Content = "Back to Safe Preview";
            ApprovalOpenQueueButton.Content = "Open Real Approval Queue";
            return;
        }

        ApprovalModeText.Text = "Approval requested";
        ApprovalHeadlineText.Text = "Review the exact local action before approving it once.";
        ApprovalSummaryText.HelpText = "The local agent wants to inspect window metadata so it can explain what is currently open.";
        ApprovalEvidencePreviewText.HelpText = "Display-safe metadata only. Prompt text and generated text are not persisted.";
        ApprovalDenyButton.Content = "Deny";
        ApprovalPrimaryButton.Content = "Approve Once";
        ApprovalNoOpButton.Content = "Run NoOp First";
        ApprovalOpenQueueButton.Content = "Open Requests";
    }

    /// <summary>
    /// The simulated colour set is identical to the one in ApplyDeniedResultStyle, so simulated
    /// approvals and denials look alike. Only the real results get separate colours.
    /// </summary>
    private void ApplyApprovedResultStyle(bool isSimulation)
    {
        if (isSimulation)
        {
            ActionApprovedPanel.Background = CreateBrush(255, 251, 240);
            ActionApprovedPanel.BorderBrush = CreateBrush(230, 204, 115);
            ActionApprovedModeText.Foreground = CreateBrush(128, 96, 0);
            return;
        }

        ActionApprovedPanel.Background = CreateBrush(244, 251, 247);
        ActionApprovedPanel.BorderBrush = CreateBrush(201, 232, 216);
        ActionApprovedModeText.Foreground = CreateBrush(19, 138, 84);
    }

    /// <summary>
    /// Called before the denied panel is shown, so its colours match the mode of the text written
    /// next.
    /// </summary>
    private void ApplyDeniedResultStyle(bool isSimulation)
    {
        if (isSimulation)
        {
            ActionDeniedPanel.Background = CreateBrush(255, 251, 240);
            ActionDeniedPanel.BorderBrush = CreateBrush(230, 204, 115);
            ActionDeniedModeText.Foreground = CreateBrush(128, 96, 0);
            return;
        }

        ActionDeniedPanel.Background = CreateBrush(255, 248, 248);
        ActionDeniedPanel.BorderBrush = CreateBrush(240, 196, 196);
        ActionDeniedModeText.Foreground = CreateBrush(164, 59, 59);
    }

    /// <summary>
    /// Alpha is fixed at 255, so each brush is fully opaque. A new brush is created on every call.
    /// </summary>
    private static SolidColorBrush CreateBrush(byte red, byte green, byte blue)
        => new(ColorHelper.FromArgb(255, red, green, blue));

    private void TransitionToPanel(FrameworkElement activePanel, Action<MainWindow> updateShellStatus)
    {
        // The shell status is updated first, then panel visibility. Each handler passes a lambda
        // so it can choose which status method to call.
        updateShellStatus(Shell);
        ShowOnly(activePanel);
    }

    private void ShowOnly(FrameworkElement activePanel)
    {
        // Every listed panel is collapsed, the active one included, and then the active one is
        // made visible. Exactly one panel shows, provided activePanel is in StatePanels.
        foreach (var panel in StatePanels)
        {
            panel.Visibility = Visibility.Collapsed;
        }

        activePanel.Visibility = Visibility.Visible;
    }
}
