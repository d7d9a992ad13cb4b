/*
 * Describes a Mailgun account email setup plan: the browser target, a credential handoff
 * reference, which settings are present, and display text derived from readiness.
 * ReadyForWebsiteDeployment is stored separately from the three configured flags and MissingItems,
 * so whoever builds the plan must keep them consistent, and StatusLabel and Summary switch on that
 * flag alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record AccountEmailBrowserSetupPlan
{
    [Display(Name = "Provider")]
    public string Provider { get; init; } = "mailgun";
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }
    [Display(Name = "Setup URL")]
    public string SetupUrl { get; init; } = "https://app.mailgun.com/";
    /// <summary>
    /// Only a string reference to where credentials are handed off; nothing in this record opens or
    /// reads it.
    /// </summary>
    [Display(Name = "Credential Handoff Reference")]
    public string CredentialHandoffReference { get; init; } = @"E:\Source\Python\Email.txt";
    [Display(Name = "Mailgun Domain Configured")]
    public bool MailgunDomainConfigured { get; init; }
    [Display(Name = "From Address Configured")]
    public bool FromAddressConfigured { get; init; }
    /// <summary>
    /// A presence flag for a key held outside this record, not the key value.
    /// </summary>
    [Display(Name = "Api Key Configured Externally")]
    public bool ApiKeyConfiguredExternally { get; init; }
    [Display(Name = "Ready For Website Deployment")]
    public bool ReadyForWebsiteDeployment { get; init; }
    [Display(Name = "Missing Items")]
    public IReadOnlyList<string> MissingItems { get; init; } = [];
    [Display(Name = "Checklist")]
    public IReadOnlyList<string> Checklist { get; init; } = [];

    [Display(Name = "Status Label")]
    public string StatusLabel => ReadyForWebsiteDeployment ? "Ready after website validation" : "Open Mailgun setup";
    [Display(Name = "Summary")]
    public string Summary =>
        ReadyForWebsiteDeployment
            ? "Connect can open Mailgun in the browser for review; deployment settings are marked ready."
            : "Connect can open Mailgun so the operator can finish account email setup in the browser.";
    [Display(Name = "Boundary")]
    public string Boundary =>
        "Connect opens an allowlisted Mailgun browser target and records only setup status; it does not collect, persist, upload, or display Mailgun credentials.";
}
