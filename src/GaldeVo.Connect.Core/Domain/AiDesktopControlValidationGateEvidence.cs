/*
 * Builds a snapshot of whether local AI desktop-control action-plan validation may run, derived
 * from app settings. Create passes the settings through AiDesktopControlPreferenceEvidence, then
 * copies that evidence's normalized settings and authority policy into the record. The enable flag
 * alone decides ValidationAllowed, the summary text and whether the two disabled messages appear.
 * The five capability flags are read-only views of the policy's fields.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;

namespace GaldeVo.Connect.Core.Domain;

public sealed record AiDesktopControlValidationGateEvidence
{
    public const string EnabledSummary = "AI desktop control validation is enabled for local allowlisted, operator-reviewable action plans.";
    public const string DisabledSummary = "AI desktop control is disabled in Settings. Local action-plan validation is blocked until it is enabled in this desktop app.";
    public const string DisabledErrorMessage = "ERROR: AI desktop control is disabled by local settings.";
    public const string DisabledBoundaryMessage = "INFO: Command execution, provider APIs, network dispatch, .solvelia authority grants, and public-site control remain disabled.";

    [Display(Name = "Validation Allowed")]
    public bool ValidationAllowed { get; init; }

    /// <summary>
    /// Always the inverse of ValidationAllowed, so the two values can never disagree.
    /// </summary>
    [Display(Name = "Validation Blocked")]
    public bool ValidationBlocked => !ValidationAllowed;

    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Settings")]
    public AppSettings Settings { get; init; } = new();

    [Display(Name = "Preference Evidence")]
    public AiDesktopControlPreferenceEvidence PreferenceEvidence { get; init; } = new();

    [Display(Name = "Authority Policy")]
    public LocalDesktopControlAuthorityPolicy Policy { get; init; } = LocalDesktopControlAuthorityPolicy.OwnerLocalDefault;

    [Display(Name = "Summary")]
    public string Summary { get; init; } = EnabledSummary;

    [Display(Name = "Messages")]
    public IReadOnlyList<string> Messages { get; init; } = [];

    /// <summary>
    /// These five flags are not stored; each forwards to Policy, so they change with whichever
    /// policy the record holds.
    /// </summary>
    [Display(Name = "Arbitrary Command Execution Allowed")]
    public bool ArbitraryCommandExecutionAllowed => Policy.ArbitraryCommandExecutionAllowed;

    [Display(Name = "Provider APIs Allowed")]
    public bool ProviderApisAllowed => Policy.ProviderApiAuthorityAllowed;

    [Display(Name = "Network Dispatch Allowed")]
    public bool NetworkDispatchAllowed => Policy.NetworkDispatchAllowed;

    [Display(Name = "SOLVELIA Authority Grants Allowed")]
    public bool SolveliaAuthorityGrantsAllowed => Policy.SolveliaAuthorityGrantsAllowed;

    [Display(Name = "Public Site Control Allowed")]
    public bool PublicSiteControlAllowed => Policy.PublicSiteDispatchAllowed;

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Local AI Desktop Control Validation Gate";

    public static AiDesktopControlValidationGateEvidence Create(
        AppSettings settings,
        DateTimeOffset generatedUtc)
    {
        // The preference evidence is built first because its normalized settings, not the raw
        // argument, drive every later field.
        var preference = AiDesktopControlPreferenceEvidence.Create(settings);
        var normalizedSettings = preference.Settings;
        // Only this flag gates validation; the policy flags are reported but do not affect
        // ValidationAllowed.
        var enabled = normalizedSettings.AiDesktopControlEnabled;

        return new AiDesktopControlValidationGateEvidence
        {
            ValidationAllowed = enabled,
            GeneratedUtc = generatedUtc,
            Settings = normalizedSettings,
            PreferenceEvidence = preference,
            Policy = preference.Policy,
            Summary = enabled ? EnabledSummary : DisabledSummary,
            Messages = enabled
                ? []
                :
                [
                    DisabledErrorMessage,
                    DisabledBoundaryMessage
                ]
        };
    }
}
