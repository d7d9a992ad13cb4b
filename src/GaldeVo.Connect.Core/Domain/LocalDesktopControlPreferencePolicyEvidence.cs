/*
 * Builds one combined evidence record for the local desktop-control preference policy by running
 * posted settings through three stages in a fixed order: trusted auto-approval policy, then
 * command execution capability evidence, then AI desktop-control evidence. Each stage receives the
 * Settings produced by the stage before it. The record keeps the last stage's settings, merges the
 * findings, acceptance and normalization results of all three, and takes its authority flags from
 * a fixed owner-local policy. The audit helpers flatten this state into string dictionaries whose
 * boolean values are written as "true" or "false".
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Aggregated owner-facing evidence for local AI desktop-control preference policy.
/// </summary>
public sealed record LocalDesktopControlPreferencePolicyEvidence
{
    /// <summary>
    /// Create sets this only when all three stages accept, so one rejecting stage rejects the whole
    /// evidence; a default instance is false.
    /// </summary>
    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }

    /// <summary>
    /// In Create this is the AI stage's output, which is the end of the settings chain rather than
    /// the settings that were posted.
    /// </summary>
    [Display(Name = "Settings")]
    public AppSettings Settings { get; init; } = new();

    /// <summary>
    /// Create always assigns OwnerLocalDefault whatever the settings are, so every derived flag
    /// below reflects that fixed policy and not the owner's choices.
    /// </summary>
    [Display(Name = "Authority Policy")]
    public LocalDesktopControlAuthorityPolicy Policy { get; init; } = LocalDesktopControlAuthorityPolicy.OwnerLocalDefault;

    [Display(Name = "Command Execution Capability Evidence")]
    public CommandExecutionCapabilityPreferenceEvidence CommandExecutionCapabilityEvidence { get; init; } = new();

    [Display(Name = "AI Desktop Control Evidence")]
    public AiDesktopControlPreferenceEvidence AiDesktopControlEvidence { get; init; } = new();

    [Display(Name = "Trusted Auto Approval Policy")]
    public LocalTrustedAutoApprovalPolicy TrustedAutoApprovalPolicy { get; init; } = new();

    /// <summary>
    /// This flag and the AI one below both read the same Policy.EnabledByDefault value, so they
    /// cannot differ.
    /// </summary>
    [Display(Name = "Command Execution Capability Enabled By Default")]
    public bool CommandExecutionCapabilityEnabledByDefault => Policy.EnabledByDefault;

    [Display(Name = "AI Desktop Control Enabled By Default")]
    public bool AiDesktopControlEnabledByDefault => Policy.EnabledByDefault;

    [Display(Name = "Disable Available")]
    public bool DisableAvailable => Policy.DisableAvailable;

    [Display(Name = "Command Dispatch Scope Required")]
    public bool CommandDispatchScopeRequired => Policy.CommandDispatchScopeRequired;

    [Display(Name = "Public Site Dispatch Allowed")]
    public bool PublicSiteDispatchAllowed => Policy.PublicSiteDispatchAllowed;

    [Display(Name = "Provider API Authority Allowed")]
    public bool ProviderApiAuthorityAllowed => Policy.ProviderApiAuthorityAllowed;

    [Display(Name = "SOLVELIA Authority Grants Allowed")]
    public bool SolveliaAuthorityGrantsAllowed => Policy.SolveliaAuthorityGrantsAllowed;

    [Display(Name = "Arbitrary Command Execution Allowed")]
    public bool ArbitraryCommandExecutionAllowed => Policy.ArbitraryCommandExecutionAllowed;

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Local Desktop Control Preference Policy Persistence";

    /// <summary>
    /// Filled in stage order (trusted auto-approval, command, AI); Concat keeps repeated strings,
    /// so the same finding can appear more than once.
    /// </summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// True when any one of the three stages reports that it normalized the settings.
    /// </summary>
    [Display(Name = "Normalization Applied")]
    public bool NormalizationApplied { get; init; }

    /// <summary>
    /// Creates policy evidence from a posted settings model.
    /// </summary>
    public static LocalDesktopControlPreferencePolicyEvidence Create(AppSettings settings)
    {
        // The order of these calls is the order of the settings chain: the command stage reads the
        // trusted policy's Settings and the AI stage reads the command stage's Settings, so
        // reordering them changes which adjustments each stage sees.
        var trustedAutoApprovalPolicy = LocalTrustedAutoApprovalPolicy.Create(settings);
        var commandEvidence = CommandExecutionCapabilityPreferenceEvidence.Create(trustedAutoApprovalPolicy.Settings);
        var aiEvidence = AiDesktopControlPreferenceEvidence.Create(commandEvidence.Settings);
        // ToArray materializes the merged sequence once, so Findings does not re-run the Concat
        // chain on each read.
        var findings = trustedAutoApprovalPolicy.Findings
            .Concat(commandEvidence.Findings)
            .Concat(aiEvidence.Findings)
            .ToArray();

        // The with-expression copies the trusted policy and swaps in the final settings, so the
        // stored policy carries the same Settings as this record and not the ones it was first
        // built from.
        return new LocalDesktopControlPreferencePolicyEvidence
        {
            IsAccepted = trustedAutoApprovalPolicy.IsAccepted
                && commandEvidence.IsAccepted
                && aiEvidence.IsAccepted,
            Settings = aiEvidence.Settings,
            Policy = LocalDesktopControlAuthorityPolicy.OwnerLocalDefault,
            CommandExecutionCapabilityEvidence = commandEvidence,
            AiDesktopControlEvidence = aiEvidence,
            TrustedAutoApprovalPolicy = trustedAutoApprovalPolicy with { Settings = aiEvidence.Settings },
            NormalizationApplied = trustedAutoApprovalPolicy.NormalizationApplied
                || commandEvidence.NormalizationApplied
                || aiEvidence.NormalizationApplied,
            Findings = findings
        };
    }

    /// <summary>
    /// Both loadSessionScopeRequired and wikiRootRequired come from CommandDispatchScopeRequired.
    /// Only commandExecutionCapabilityEnabled is read from Settings; the other flags come from
    /// Policy or the stored trusted policy. For example, a false flag is written as "false",
    /// because bool.ToString gives "False" and ToLowerInvariant lowercases it.
    /// </summary>
    public Dictionary<string, string> CreateCommandExecutionCapabilityAuditDetails()
    {
        return new Dictionary<string, string>
        {
            ["setting"] = "commandExecutionCapability",
            ["commandExecutionCapabilityEnabled"] = Settings.CommandExecutionCapabilityEnabled.ToString().ToLowerInvariant(),
            ["disableAvailable"] = DisableAvailable.ToString().ToLowerInvariant(),
            ["requiredFor"] = CommandExecutionCapabilityEvidence.RequiredFor,
            ["loadSessionScopeRequired"] = CommandDispatchScopeRequired.ToString().ToLowerInvariant(),
            ["wikiRootRequired"] = CommandDispatchScopeRequired.ToString().ToLowerInvariant(),
            ["providerApisAllowed"] = ProviderApiAuthorityAllowed.ToString().ToLowerInvariant(),
            ["networkDispatchAllowed"] = Policy.NetworkDispatchAllowed.ToString().ToLowerInvariant(),
            ["publicSiteDispatchAllowed"] = PublicSiteDispatchAllowed.ToString().ToLowerInvariant(),
            ["solveliaAuthorityGrantsAllowed"] = SolveliaAuthorityGrantsAllowed.ToString().ToLowerInvariant(),
            ["protectedAnchorMutationAllowed"] = Policy.ProtectedAnchorMutationAllowed.ToString().ToLowerInvariant(),
            ["trustedAutoApprovalActive"] = TrustedAutoApprovalPolicy.IsActive.ToString().ToLowerInvariant()
        };
    }

    /// <summary>
    /// Mirrors the command audit details for the AI setting but adds runtime and
    /// arbitrary-execution flags and drops the scope and anchor entries; each call returns a new
    /// dictionary.
    /// </summary>
    public Dictionary<string, string> CreateAiDesktopControlAuditDetails()
    {
        return new Dictionary<string, string>
        {
            ["setting"] = "aiDesktopControl",
            ["aiDesktopControlEnabled"] = Settings.AiDesktopControlEnabled.ToString().ToLowerInvariant(),
            ["disableAvailable"] = DisableAvailable.ToString().ToLowerInvariant(),
            ["requiredFor"] = AiDesktopControlEvidence.RequiredFor,
            ["arbitraryCommandExecutionAllowed"] = ArbitraryCommandExecutionAllowed.ToString().ToLowerInvariant(),
            ["runtimeExecutionAllowed"] = Policy.RuntimeExecutionAllowed.ToString().ToLowerInvariant(),
            ["providerApisAllowed"] = ProviderApiAuthorityAllowed.ToString().ToLowerInvariant(),
            ["networkDispatchAllowed"] = Policy.NetworkDispatchAllowed.ToString().ToLowerInvariant(),
            ["publicSiteDispatchAllowed"] = PublicSiteDispatchAllowed.ToString().ToLowerInvariant(),
            ["solveliaAuthorityGrantsAllowed"] = SolveliaAuthorityGrantsAllowed.ToString().ToLowerInvariant(),
            ["trustedAutoApprovalActive"] = TrustedAutoApprovalPolicy.IsActive.ToString().ToLowerInvariant()
        };
    }

    /// <summary>
    /// Delegates to the stored trusted policy, which after Create holds the final chained settings.
    /// </summary>
    public Dictionary<string, string> CreateTrustedAutoApprovalAuditDetails()
    {
        return TrustedAutoApprovalPolicy.CreateAuditDetails();
    }
}
