/*
 * Carries the inputs for opening a Mailgun setup page in the browser: the target, whether
 * launching is permitted, and a reason and risk note.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record AccountEmailBrowserSetupLaunchRequest
{
    [Display(Name = "Setup URL")]
    public string SetupUrl { get; init; } = string.Empty;
    [Display(Name = "Allowed")]
    public bool Allowed { get; init; }
    [Display(Name = "Requires Operator Approval")]
    public bool RequiresOperatorApproval { get; init; } = true;
    [Display(Name = "Provider")]
    public string Provider { get; init; } = "mailgun";
    [Display(Name = "Reason")]
    public string Reason { get; init; } = string.Empty;
    [Display(Name = "Risk Summary")]
    public string RiskSummary { get; init; } = string.Empty;
}
