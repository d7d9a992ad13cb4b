/*
 * Records the outcome of one browser launch attempt for Mailgun setup, pairing the originating
 * request with attempt and acceptance flags and any findings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record AccountEmailBrowserSetupLaunchResult
{
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }
    [Display(Name = "Request")]
    public AccountEmailBrowserSetupLaunchRequest Request { get; init; } = new();
    [Display(Name = "Browser Launch Attempted")]
    public bool BrowserLaunchAttempted { get; init; }
    [Display(Name = "Browser Launch Accepted")]
    public bool BrowserLaunchAccepted { get; init; }
    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];

    /// <summary>
    /// Depends only on IsAccepted; BrowserLaunchAccepted and BrowserLaunchAttempted do not change
    /// the label.
    /// </summary>
    [Display(Name = "Status Label")]
    public string StatusLabel => IsAccepted ? "Mailgun opened in browser" : "Mailgun browser setup not opened";
}
