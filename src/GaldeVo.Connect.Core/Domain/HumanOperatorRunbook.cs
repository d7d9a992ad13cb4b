/*
 * Two immutable runbook records: a release summary whose phase, versions and name default to fixed
 * literals, and a section describing one titled part and its purpose. Init-only properties let
 * callers override defaults through object initializers or with-expressions.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record HumanOperatorRunbookReleaseSummary
{
    [Display(Name = "Release Phase")]
    public string ReleasePhase { get; init; } = "Phase 2.43";

    [Display(Name = "Desktop Release Version")]
    public string DesktopReleaseVersion { get; init; } = "0.2.39.0";

    [Display(Name = "Website Release Version")]
    public string WebsiteReleaseVersion { get; init; } = "v1.5.62";

    [Display(Name = "Release Name")]
    public string ReleaseName { get; init; } = "Human Pre-Flight Review and Dry-Run Return Console";

    /// <summary>
    /// Has no initializer, so it stays DateTimeOffset.MinValue unless the creator sets it.
    /// </summary>
    [Display(Name = "Generated Utc")]
    public DateTimeOffset GeneratedUtc { get; init; }
}

public sealed record HumanOperatorRunbookSection
{
    [Display(Name = "Section Key")]
    public string SectionKey { get; init; } = string.Empty;

    [Display(Name = "Display Title")]
    public string DisplayTitle { get; init; } = string.Empty;

    [Display(Name = "Plain Language Purpose")]
    public string PlainLanguagePurpose { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to true, so a section counts as advisory unless explicitly initialized to false.
    /// </summary>
    [Display(Name = "Advisory Only")]
    public bool AdvisoryOnly { get; init; } = true;
}
