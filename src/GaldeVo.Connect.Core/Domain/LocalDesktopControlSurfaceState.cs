/*
 * Projects local settings onto one of six fixed state keys and derives the owner-facing label,
 * headline, first-run explanation and findings from that key. Create reads the AI and command
 * flags, checks the scoped command gate status, and builds a trusted auto-approval policy from the
 * same settings, then picks the key in DetermineStateKey by fixed precedence. The text properties
 * depend only on StateKey. CreateFindings combines this record's flags with the authority flags of
 * a separate policy evidence record.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Describes the local AI desktop-control feature state without expanding
/// provider/public-site authority or runtime command execution.
/// </summary>
public sealed record LocalDesktopControlSurfaceState
{
    /// <summary>
    /// These keys are the only values the text switches recognize; ai-control-only and
    /// command-capability-only share the label "Partly Enabled" and differ only in headline and
    /// explanation.
    /// </summary>
    private const string DisabledState = "disabled";
    private const string ScopedGateState = "enabled-scoped-gate";
    private const string ScopeRequiredState = "enabled-scope-required";
    private const string TrustedAutoApprovalState = "trusted-auto-approval";
    private const string AiOnlyState = "ai-control-only";
    private const string CommandOnlyState = "command-capability-only";

    /// <summary>
    /// The defaults make a bare instance report "disabled"; Create's object initializer runs after
    /// this constructor and overwrites StateKey.
    /// </summary>
    public LocalDesktopControlSurfaceState()
    {
        RequiredFor = "Required For Local Desktop Control Surface State Projection";
        StateKey = DisabledState;
    }

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; }

    /// <summary>
    /// A value outside the six constants, which init lets a caller set, sends all three text
    /// properties to their "Unknown"/could-not-be-projected branches.
    /// </summary>
    [Display(Name = "State Key")]
    public string StateKey { get; init; }

    [Display(Name = "AI Desktop Control Enabled")]
    public bool AiDesktopControlEnabled { get; init; }

    [Display(Name = "Command Execution Capability Enabled")]
    public bool CommandExecutionCapabilityEnabled { get; init; }

    [Display(Name = "Scoped Command Dispatch Enabled")]
    public bool ScopedCommandDispatchEnabled { get; init; }

    [Display(Name = "Trusted Auto Approval Active")]
    public bool TrustedAutoApprovalActive { get; init; }

    [Display(Name = "Status Label")]
    public string StatusLabel => StateKey switch
    {
        DisabledState => "Disabled",
        ScopedGateState => "Enabled With Scoped Command Gate",
        TrustedAutoApprovalState => "Trusted Auto-Approval Active",
        ScopeRequiredState => "Enabled, Command Scope Required",
        AiOnlyState => "Partly Enabled",
        CommandOnlyState => "Partly Enabled",
        _ => "Unknown"
    };

    [Display(Name = "Status Headline")]
    public string StatusHeadline => StateKey switch
    {
        DisabledState => "Local AI desktop control is off.",
        ScopedGateState => "Local AI desktop control is on with a scoped command gate.",
        TrustedAutoApprovalState => "Local AI desktop control is on with trusted-machine auto approval.",
        ScopeRequiredState => "Local AI desktop control is on; command dispatch still needs owner scope.",
        AiOnlyState => "Local AI desktop control review is on; command capability is off.",
        CommandOnlyState => "Command capability is on; AI desktop-control review is off.",
        _ => "Local desktop-control state is unknown."
    };

    [Display(Name = "First Run Explanation")]
    public string FirstRunExplanation => StateKey switch
    {
        DisabledState
            => "The local desktop-control surface is disabled for this app. You can turn it back on from Settings when you want local review and action planning.",
        ScopedGateState
            => "The app can validate local allowlisted AI desktop-control plans, and command dispatch is limited to the saved .solvelia load session, selected wiki memory root, owner approval, and app-local audit evidence.",
        TrustedAutoApprovalState
            => "Trusted-machine auto approval is active for this non-sensitive computer. Selected apps and categories can proceed without repeated prompts, while public-site, provider API, network, credential, and package-granted authority remain blocked.",
        ScopeRequiredState
            => "The app can validate local allowlisted AI desktop-control plans by default. Command dispatch remains closed until you save a named .solvelia load session, selected wiki memory root, owner approval, and app-local audit evidence.",
        AiOnlyState
            => "The app can validate local allowlisted AI desktop-control plans, but command execution capability is disabled in Settings.",
        CommandOnlyState
            => "Command execution capability is enabled for owner-scoped local sessions, but AI desktop-control plan validation is disabled in Settings.",
        _ => "The local desktop-control surface could not be projected from current settings."
    };

    /// <summary>
    /// Projects the owner-facing surface state from current local settings.
    /// </summary>
    public static LocalDesktopControlSurfaceState Create(AppSettings settings)
    {
        // A null settings object throws ArgumentNullException before any flag is read.
        ArgumentNullException.ThrowIfNull(settings);

        // Both conditions must hold: the gate flag, and a status string that matches exactly under
        // ordinal comparison, so a value that differs only in case or spacing leaves scoped
        // dispatch off.
        var scopedCommandDispatchEnabled = settings.CommandExecutionGateEnabled
            && string.Equals(settings.CommandExecutionGateStatus, "Enabled For Scoped Local Session", StringComparison.Ordinal);
        // The trusted policy is built here straight from the passed settings, separately from the
        // chained stages in the preference policy evidence; only its IsActive result is kept.
        var trustedAutoApprovalActive = LocalTrustedAutoApprovalPolicy.Create(settings).IsActive;

        return new LocalDesktopControlSurfaceState
        {
            AiDesktopControlEnabled = settings.AiDesktopControlEnabled,
            CommandExecutionCapabilityEnabled = settings.CommandExecutionCapabilityEnabled,
            ScopedCommandDispatchEnabled = scopedCommandDispatchEnabled,
            TrustedAutoApprovalActive = trustedAutoApprovalActive,
            StateKey = DetermineStateKey(
                settings.AiDesktopControlEnabled,
                settings.CommandExecutionCapabilityEnabled,
                scopedCommandDispatchEnabled,
                trustedAutoApprovalActive)
        };
    }

    /// <summary>
    /// Builds local-only findings for review or audit evidence.
    /// </summary>
    public IReadOnlyList<string> CreateFindings(LocalDesktopControlPreferencePolicyEvidence policyEvidence)
    {
        ArgumentNullException.ThrowIfNull(policyEvidence);

        // Always returns seven findings in fixed order; the first four come from this state's
        // flags and the last three from the passed policy evidence, with each slot worded for its
        // true or false case.
        return
        [
            AiDesktopControlEnabled
                ? "AI desktop-control plan validation is enabled for local allowlisted review."
                : "AI desktop-control plan validation is disabled by local settings.",
            CommandExecutionCapabilityEnabled
                ? "Command execution capability is enabled for owner-scoped local sessions."
                : "Command execution capability is disabled by local settings.",
            ScopedCommandDispatchEnabled
                ? "Scoped command gate evidence is saved for the active local session boundary."
                : "Command dispatch remains closed until scope evidence is saved.",
            TrustedAutoApprovalActive
                ? "Trusted-machine auto approval is active with owner-visible category and app risk warnings."
                : "Trusted-machine auto approval is inactive.",
            policyEvidence.DisableAvailable
                ? "The local desktop-control surface includes a visible disable action."
                : "The local desktop-control surface is missing a visible disable action.",
            policyEvidence.PublicSiteDispatchAllowed
                ? "Public-site desktop dispatch is allowed by policy."
                : "Public-site desktop dispatch is blocked by policy.",
            policyEvidence.ProviderApiAuthorityAllowed
                ? "Provider API desktop-control authority is allowed by policy."
                : "Provider API desktop-control authority is blocked by policy."
        ];
    }

    /// <summary>
    /// Checks run in precedence order and the first match wins. Example: AI on, command on, scoped
    /// on, trusted on gives trusted-auto-approval; AI on, command on, scoped off, trusted off gives
    /// enabled-scope-required.
    /// </summary>
    private static string DetermineStateKey(
        bool aiEnabled,
        bool commandEnabled,
        bool scopedCommandDispatchEnabled,
        bool trustedAutoApprovalActive)
    {
        if (!aiEnabled && !commandEnabled)
        {
            return DisabledState;
        }

        // Trusted auto-approval is checked before the scoped gate, so it wins even when scope
        // evidence is also saved.
        if (aiEnabled && commandEnabled && trustedAutoApprovalActive)
        {
            return TrustedAutoApprovalState;
        }

        if (aiEnabled && commandEnabled && scopedCommandDispatchEnabled)
        {
            return ScopedGateState;
        }

        if (aiEnabled && commandEnabled)
        {
            return ScopeRequiredState;
        }

        // Reached only when exactly one of the two flags is on; scoped and trusted values are
        // ignored here. Example: AI off, command on, trusted on gives command-capability-only.
        return aiEnabled ? AiOnlyState : CommandOnlyState;
    }
}
