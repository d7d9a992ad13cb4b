/*
 * Summarizes whether the Mailgun domain, from address and externally held API key are set, along
 * with a readiness flag and a list of missing items, and derives display text from that flag.
 * Readiness is not computed from the three configured flags here, so the creator must set
 * IsReadyForWebsiteDeployment and MissingItems to agree with them. Under nullable reference
 * checking, the strings and the list start non-null through their initializers.
 */
#nullable enable
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Non-sensitive Mailgun account-email readiness summary for operator review.
/// This model intentionally stores configuration presence, not credential values.
/// </summary>
public sealed record AccountEmailConfigurationReadiness
{
    [Display(Name = "Provider")]
    public string Provider { get; init; } = "mailgun";
    [Display(Name = "Mailgun Domain Configured")]
    public bool MailgunDomainConfigured { get; init; }
    [Display(Name = "From Address Configured")]
    public bool FromAddressConfigured { get; init; }
    [Display(Name = "Api Key Configured Externally")]
    public bool ApiKeyConfiguredExternally { get; init; }
    /// <summary>
    /// Its property name differs from its display name and from ReadyForWebsiteDeployment on the
    /// plan record, so copying values between the two records must map it by hand.
    /// </summary>
    [Display(Name = "Ready For Website Deployment")]
    public bool IsReadyForWebsiteDeployment { get; init; }

    /// <summary>
    /// Empty by default, so an unready instance built without listing items shows nothing missing.
    /// </summary>
    [Display(Name = "Missing Items")]
    public IReadOnlyList<string> MissingItems { get; init; } = [];

    [Display(Name = "Status Label")]
    public string StatusLabel =>
        IsReadyForWebsiteDeployment
            ? "Ready for website validation"
            : "Needs email deployment inputs";

    [Display(Name = "Status Headline")]
    public string StatusHeadline =>
        IsReadyForWebsiteDeployment
            ? "Mailgun account email settings are ready to validate on the websites."
            : "Mailgun account email settings are not ready yet.";

    /// <summary>
    /// Constant text that does not vary with readiness or any other property.
    /// </summary>
    [Display(Name = "Boundary Summary")]
    public string BoundarySummary =>
        "GaldeVo Connect stores only non-sensitive Mailgun readiness fields. Secrets stay in the operator credential handoff and website environment; the app does not read credential files, upload credentials, or bypass protected DorteRio plugin-gated command dispatch.";
}
