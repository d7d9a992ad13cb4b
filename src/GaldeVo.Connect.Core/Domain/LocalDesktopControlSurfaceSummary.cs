/*
 * Builds a display record of the local desktop control state from preference policy evidence.
 * Create uses the evidence given, or builds it from a new AppSettings when none is passed, then
 * derives a LocalDesktopControlSurfaceState from the evidence's Settings. Status text and four
 * capability flags are copied from that surface state, while the disable and external-authority
 * flags come straight from the evidence.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalDesktopControlSurfaceSummary
{
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For First-Time Local Desktop Control Clarity";
    /// <summary>
    /// Instances built directly leave StatusHeadline, StatusLabel, FirstRunExplanation and
    /// BoundarySummary empty; Create fills them in.
    /// </summary>
    [Display(Name = "Status Headline")]
    public string StatusHeadline { get; init; } = string.Empty;
    [Display(Name = "Status Label")]
    public string StatusLabel { get; init; } = string.Empty;
    [Display(Name = "First Run Explanation")]
    public string FirstRunExplanation { get; init; } = string.Empty;
    /// <summary>
    /// Create never sets DisableActionLabel or AdvancedSettingsLabel, so these defaults are what
    /// callers see unless they override them with an initializer or with-expression.
    /// </summary>
    [Display(Name = "Disable Action Label")]
    public string DisableActionLabel { get; init; } = "Disable Local Desktop Control";
    [Display(Name = "Advanced Settings Label")]
    public string AdvancedSettingsLabel { get; init; } = "Advanced local-control settings";
    [Display(Name = "Boundary Summary")]
    public string BoundarySummary { get; init; } = string.Empty;
    [Display(Name = "AI Desktop Control Enabled")]
    public bool AiDesktopControlEnabled { get; init; }
    [Display(Name = "Command Execution Capability Enabled")]
    public bool CommandExecutionCapabilityEnabled { get; init; }
    [Display(Name = "Scoped Command Dispatch Enabled")]
    public bool ScopedCommandDispatchEnabled { get; init; }
    [Display(Name = "Trusted Auto Approval Active")]
    public bool TrustedAutoApprovalActive { get; init; }
    [Display(Name = "Disable Action Required")]
    public bool DisableActionRequired { get; init; }
    [Display(Name = "Public Site Control Allowed")]
    public bool PublicSiteControlAllowed { get; init; }
    [Display(Name = "Provider API Control Allowed")]
    public bool ProviderApiControlAllowed { get; init; }
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];

    public static LocalDesktopControlSurfaceSummary Create(LocalDesktopControlPreferencePolicyEvidence? policyEvidence)
    {
        // A null argument is not rejected; the evidence is rebuilt from a fresh AppSettings, so
        // the summary then reflects default settings.
        LocalDesktopControlPreferencePolicyEvidence evidence = policyEvidence ?? LocalDesktopControlPreferencePolicyEvidence.Create(new AppSettings());
        // The surface state comes from evidence.Settings rather than a separate source, which
        // keeps the text, flags and findings tied to the evidence passed in.
        LocalDesktopControlSurfaceState surface = LocalDesktopControlSurfaceState.Create(evidence.Settings);
        // The last three booleans come from the evidence, not the surface state, and
        // DisableActionRequired is copied from DisableAvailable. BoundarySummary is fixed text
        // whatever the input.
        return new LocalDesktopControlSurfaceSummary
        {
            StatusHeadline = surface.StatusHeadline,
            StatusLabel = surface.StatusLabel,
            FirstRunExplanation = surface.FirstRunExplanation,
            BoundarySummary = "Local desktop control stays inside this desktop app; the public website, provider APIs, network dispatch, and .solvelia package content cannot grant control authority.",
            AiDesktopControlEnabled = surface.AiDesktopControlEnabled,
            CommandExecutionCapabilityEnabled = surface.CommandExecutionCapabilityEnabled,
            ScopedCommandDispatchEnabled = surface.ScopedCommandDispatchEnabled,
            TrustedAutoApprovalActive = surface.TrustedAutoApprovalActive,
            DisableActionRequired = evidence.DisableAvailable,
            PublicSiteControlAllowed = evidence.PublicSiteDispatchAllowed,
            ProviderApiControlAllowed = evidence.ProviderApiAuthorityAllowed,
            Findings = surface.CreateFindings(evidence)
        };
    }
}
